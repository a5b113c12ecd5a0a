/*
 * Base behaviour for a shop entry: Setup hides entries whose row is not visible. A banner click
 * opens the violet layout for the "violet" row and a pack window for every other row.
 */
using UnityEngine;

public class ShopItemUIBase : MonoBehaviour
{
	protected ShopUI tmpShopUI;

	protected ShopData tmpData;

	private const string SOUNDFX_BTN_SOUND_CLICK = "btn_click";

	public virtual void Setup(ShopUI shopUI, ShopData data)
	{
		// A hidden entry does not store the new shop UI or row.
		if (data.visable)
		{
			base.gameObject.SetActive(true);
			tmpShopUI = shopUI;
			tmpData = data;
		}
		else
		{
			base.gameObject.SetActive(false);
		}
	}

	public virtual void OnClickBanner()
	{
		SoundManager.instance.PlaySound(SOUNDFX_BTN_SOUND_CLICK);
		if (tmpData.id == "violet")
		{
			tmpShopUI.SetupVioletLayout();
		}
		else
		{
			tmpShopUI.SetupPackWindowLayout(tmpData);
		}
	}
}
