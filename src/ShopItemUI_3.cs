/*
 * Shows this shop entry only when Modea isn't owned, the data row is visible and the current
 * character is at level 40 or higher.
 */
using UnityEngine;

public class ShopItemUI_3 : ShopItemUIBase {
	public override void Setup(ShopUI shopUI, ShopData data)
	{
		if(ZalvanoPlayerData.instance.Modea)
		{
			Debug.LogError("已購買過 莫迪亞組合包");

			this.gameObject.SetActive (false);

		}
		else if(data.visable == true 
			&& ZalvanoPlayerData.instance.GetCurrentCharacterData().Level >= 40)
		{
			this.tmpShopUI = shopUI;
			this.tmpData = data;

			this.gameObject.SetActive (true);
		}
		else
		{
			this.gameObject.SetActive (false);
		}
	}
}
