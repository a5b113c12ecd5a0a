/*
 * Shows this shop entry only when FairyMajicat isn't owned, the data row is visible and the
 * current character is at level 20 or higher.
 */
using UnityEngine;

public class ShopItemUI_2 : ShopItemUIBase {
	public override void Setup(ShopUI shopUI, ShopData data)
	{
		if(ZalvanoPlayerData.instance.FairyMajicat)
		{
			Debug.LogError("已購買過 精靈麻糬貓組合包");

			this.gameObject.SetActive (false);

		}
		else if(data.visable == true 
			&& ZalvanoPlayerData.instance.GetCurrentCharacterData().Level >= 20)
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
