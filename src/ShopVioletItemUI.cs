/*
 * Shows one violet offer with the store's localized price. On click it starts an in-app purchase,
 * and the callback applies the result. ShopUiPurchasing is sent as true before the purchase and as
 * false when the callback arrives.
 */
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
public class ShopVioletItemUI : MonoBehaviour
{
	public Text textName;

	public Text textDes;

	public Text textPrice;

	public GameObject tagHot;

	public GameObject tagSale;

	private ShopVioletData _ShopVioletData;

	private Product _product;

	private const string SOUNDFX_BTN_SOUND_CLICK = "btn_click";

	private const string SOUNDFX_BTN_SOUND_BUY_OK = "lvup_general";

	public void Setup(ShopVioletData data, Product product)
	{
		_ShopVioletData = data;
		_product = product;
		textName.text = data.name;
		// Literal backslash-n sequences in the table text become real line breaks.
		textDes.text = data.description.ToString().Replace("\\n", "\n");
		textPrice.text = product.metadata.localizedPriceString;
		// Other tags turn on neither marker, and this method never turns a marker off.
		switch (data.tag)
		{
		case ShopVioletDataTag.hot:
			tagHot.SetActive(true);
			break;
		case ShopVioletDataTag.sale:
			tagSale.SetActive(true);
			break;
		}
	}

	public void OnCLickItemBtn()
	{
		SoundManager.instance.PlaySound(SOUNDFX_BTN_SOUND_CLICK);
		EventManager.instance.SendEvent(EventManager.EventID.ShopUiPurchasing, true);
		IAPManager.instance.InitiatePurchase(_product.definition.id, PurchaseCallback);
	}

	private void PurchaseCallback(string id, Product product, ResultCode resultCode)
	{
		EventManager.instance.SendEvent(EventManager.EventID.ShopUiPurchasing, false);
		if (resultCode == ResultCode.Success)
		{
			SoundManager.instance.PlaySound(SOUNDFX_BTN_SOUND_BUY_OK);
			// The obscured violet amount is read as an int and widened to long for the event.
			EventManager.instance.SendEvent(EventManager.EventID.UpdateVioletAmount, (long)(int)_ShopVioletData.violet);
			if (_ShopVioletData.skipAds)
			{
				ZalvanoPlayerData.instance.CanSkipAd = true;
			}
			// The same save text written to PlayerPrefs is uploaded when the player is logged in.
			string saveText = ZalvanoPlayerData.SaveToPlayerPrefs(true);
			if (ZalvanoLoginManager.instance.IsLogined)
			{
				ZalvanoLoginManager.instance.SaveData(saveText, null);
			}
			// The thank-you window opens only when IsFirstPurchase is false at this point.
			if (!ZalvanoPlayerData.instance.IsFirstPurchase)
			{
				UIManager.instance.OpenUI<ThankYouUI>("UI/ui_thankyou");
			}
		}
		else
		{
			UIManager.instance.OpenUI("UI/ui_commonInfo", delegate(CommonInfoUI ui)
			{
				// Unknown gets localized text. Any other failure code shows its enum name.
				if (resultCode == ResultCode.Unknown)
				{
					ui.Setup("Purchase Failed", LocalizationManager.instance.GetString("SHOP_RETURNCODE_UNKNOWN"));
				}
				else
				{
					ui.Setup("Purchase Failed", resultCode.ToString());
				}
			});
		}
	}
}
