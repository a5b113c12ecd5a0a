/*
 * Hides this shop entry when MoonMoon is owned or the ListRestoration lookup for data.id returns
 * non-null. Otherwise the entry shows only when the data row is visible.
 */
using UnityEngine;

public class ShopItemUI_1 : ShopItemUIBase {
	public override void Setup(ShopUI shopUI, ShopData data)
	{
		if(ZalvanoPlayerData.instance.MoonMoon || ZalvanoPlayerData.instance.ListRestoration.Find(x => x == data.id) != null)
		{
			Debug.LogError("ZalvanoPlayerData.instance.MoonMoon=" + ZalvanoPlayerData.instance.MoonMoon);
			this.gameObject.SetActive (false);
		}
		else if(data.visable == true)
		{
			this.tmpShopUI = shopUI;
			this.tmpData = data;

			this.gameObject.SetActive (true);

			// The shop's one-shot request flag is cleared before the banner opens, so the banner
			// opens only once.
			if (shopUI.OpenMoonMoonPackLayout) 
			{
				shopUI.OpenMoonMoonPackLayout = false;
				OnClickBanner ();
			}
		}
		else
		{
			this.gameObject.SetActive (false);
		}
	}
}
