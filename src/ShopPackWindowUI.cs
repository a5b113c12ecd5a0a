/*
 * Shows a purchase window for one shop entry, in one of two layouts picked by the entry's id.
 * Setup stores the ShopData and owning ShopUI; the "costViolet" entry fills layouts[1] at once as
 * a chest that costs violet, while any other id waits for IAPManager to initialize, looks up its
 * store product and fills layouts[0] with price, SP, violet and an optional partner. The buy
 * button either opens the chest window or starts a store purchase whose callback grants the
 * rewards, saves player data and closes. CloseWindow clears tmpShopData and fades the window out,
 * and isClick blocks repeat taps until each path finishes.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using MovementEffects;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

public class ShopPackWindowUI : MonoBehaviour
{
	private const string SOUNDFX_BTN_SOUND_CLICK = "btn_click";

	private const string BANNER_PATH = "Banner/";

	private const string SHOP_CHEST_MESSAGE_LINE0 = "SHOP_CHEST_MESSAGE_LINE0";

	private const string SHOP_CHEST_MESSAGE_LINE1 = "SHOP_CHEST_MESSAGE_LINE1";

	private const string SHOP_CHEST_MESSAGE_LINE2 = "SHOP_CHEST_MESSAGE_LINE2";

	private const string SHOP_CHEST_VIOLET_NOT_ENOUGH = "SHOP_CHEST_VIOLET_NOT_ENOUGH";

	private const string SHOP_CHEST_IS_BATTLE_BOSS = "SHOP_CHEST_IS_BATTLE_BOSS";

	public Transform bannerPos;

	public CanvasGroup canvasGroup;

	public Transform imageIconglow;

	public Text textName;

	public Text textSP;

	public GameObject[] layouts;

	public Button btn_buy;

	public Text textViolet;

	public Text textPrice;

	public Text textLine1;

	public Text textLine2;

	public Image ImgViolet;

	/// <summary>
	/// Entry being shown; set by Setup and cleared by CloseWindow or the not-enough-violet confirm,
	/// so buy taps after that do nothing.
	/// </summary>
	private ShopData tmpShopData;

	private GameObject tmpIcon;

	private GameObject bannerObj;

	private ShopUI shopUI;

	/// <summary>
	/// Set on a buy tap and reset only when the opened UI, the info dialog's buttons or
	/// PurchaseCallback finish, so a second tap meanwhile is ignored.
	/// </summary>
	private bool isClick;

	public void Setup(ShopData data, ShopUI p_shopUI)
	{
		// Removes the icon and banner loaded for the previous entry, since each Setup loads fresh
		// ones under the same parents.
		UnityEngine.Object.Destroy(tmpIcon);
		UnityEngine.Object.Destroy(bannerObj);
		tmpShopData = data;
		shopUI = p_shopUI;
		EventManager.instance.SendEvent(EventManager.EventID.UpdateVioletAmountWindow, true);
		if (tmpShopData.id == "costViolet")
		{
			SetupVioletPackLayout();
		}
		else
		{
			// Store prices are only readable once IAPManager is initialized, so this layout is
			// built in a coroutine that can wait for it.
			Timing.RunCoroutine(StartSetupPackLayout());
		}
	}

	private void SetupVioletPackLayout()
	{
		// Loading is asynchronous: the banner is attached whenever it arrives, possibly after the
		// fade-in below has started.
		ResourceManager.instance.LoadGameObject<Transform>(BANNER_PATH + tmpShopData.banner, delegate(Transform banner)
		{
			if (null != banner)
			{
				bannerObj = banner.gameObject;
				banner.SetParent(bannerPos, false);
			}
		});
		layouts[0].SetActive(false);
		layouts[1].SetActive(true);
		ImgViolet.gameObject.SetActive(true);
		textName.text = LocalizationManager.instance.GetString(SHOP_CHEST_MESSAGE_LINE0);
		textLine1.text = LocalizationManager.instance.GetString(SHOP_CHEST_MESSAGE_LINE1);
		textLine2.text = LocalizationManager.instance.GetString(SHOP_CHEST_MESSAGE_LINE2);
		textPrice.text = string.Empty;
		base.gameObject.SetActive(true);
		// The chest's cost badge shows gachaCost, the same value the buy handler compares against
		// the player's violet.
		ImgViolet.GetComponentInChildren<Text>().text = ZalvanoDefineScriptableObject.instance.gachaCost.ToString();
		canvasGroup.alpha = 0f;
		LeanTween.alphaCanvas(canvasGroup, 1f, 0.2f);
	}

	private IEnumerator<float> StartSetupPackLayout()
	{
		while (!IAPManager.instance.IsInitialized)
		{
			// Polls once per frame; if IAP never initializes the window stays hidden.
			yield return Timing.WaitForOneFrame;
		}
		ResourceManager.instance.LoadGameObject<Transform>(BANNER_PATH + tmpShopData.banner, delegate(Transform banner)
		{
			if (null != banner)
			{
				bannerObj = banner.gameObject;
				banner.SetParent(bannerPos, false);
			}
		});
		layouts[0].SetActive(true);
		layouts[1].SetActive(false);
		ImgViolet.gameObject.SetActive(false);
		btn_buy.interactable = true;
		List<Product> productList = IAPManager.instance.GetProductList();
		Product product = productList.Find((Product x) => x.definition.id == tmpShopData.id);
		// Without a matching store product the coroutine ends before the window is activated, so
		// nothing is shown.
		if (product == null)
		{
			Debug.LogError("ShopPackWindowUI.Setup(): 找不到商品id=" + tmpShopData.id);
			yield break;
		}
		textPrice.text = product.metadata.localizedPriceString;
		textSP.text = tmpShopData.sp.ToString();
		textViolet.text = tmpShopData.violet.ToString();
		string strPartner_0 = (string)tmpShopData.partner_0;
		// "0" marks a pack without a partner; a value that isn't an integer also skips the name
		// and icon.
		if (strPartner_0 != "0")
		{
			int partnerId = 0;
			if (int.TryParse(strPartner_0, out partnerId))
			{
				PartnerData partnerData = TableManager.instance.GetLoadedTable<PartnerTable>("partner").dicTableData[partnerId];
				textName.text = partnerData.name;
				ResourceManager.instance.LoadGameObject<Transform>("PartnerIcon/" + partnerData.icon, delegate(Transform icon)
				{
					tmpIcon = icon.gameObject;
					icon.SetParent(imageIconglow, false);
				});
			}
		}
		base.gameObject.SetActive(true);
		canvasGroup.alpha = 0f;
		LeanTween.alphaCanvas(canvasGroup, 1f, 0.2f);
	}

	public void OnClickPackWindowBtnBuy()
	{
		if (isClick)
		{
			return;
		}
		if (tmpShopData != null)
		{
			isClick = true;
			switch (tmpShopData.id)
			{
			case "costViolet":
				// During these two tutorial steps the chest opens with true as its first argument,
				// skipping the battle and violet checks below.
				if (TutorialManager.instance.tutorialStep == TutorialManager.TUTORIAL_STEP.STEP_FREE_CHEST_2 || TutorialManager.instance.tutorialStep == TutorialManager.TUTORIAL_STEP.STEP_FREE_CHEST_3)
				{
					// Back is disabled and layouts[1] hidden while the chest window is open;
					// UiChestCloseCb undoes both when it closes.
					UIManager.instance.StopUseBackBtn = true;
					EventManager.instance.SendEvent(EventManager.EventID.BattlePauseEvent, false);
					layouts[1].SetActive(false);
					UIManager.instance.OpenUI<ShopChestUI>("UI/ui_chest", delegate(ShopChestUI ui)
					{
						EventManager.instance.SendEvent(EventManager.EventID.UpdateVioletAmountWindow, false);
						ui.Setup(true, 1, UiChestCloseCb);
						isClick = false;
					});
					break;
				}
				// The chest can't be opened during a boss battle or while a realm or god realm is
				// selected, where -1 means none.
				if (shopUI.IsBattleBoss || ZalvanoPlayerData.instance.SelectRealmIdx != -1 || ZalvanoPlayerData.instance.SelectGodRealmIdx != -1)
				{
					UIManager.instance.OpenUI<CommonInfoUI>("UI/ui_commonInfo", delegate(CommonInfoUI ui)
					{
						ui.Setup(string.Empty, LocalizationManager.instance.GetString(SHOP_CHEST_IS_BATTLE_BOSS));
						isClick = false;
					});
				}
				else if ((long)ZalvanoPlayerData.instance.Violet < ZalvanoDefineScriptableObject.instance.gachaCost)
				{
					// Too little violet: confirming switches the shop to its violet layout and
					// fades this window out, while cancelling just keeps it open.
					UIManager.instance.OpenUI<CommonInfoUI>("UI/ui_commonInfo", delegate(CommonInfoUI ui)
					{
						ui.Setup(string.Empty, LocalizationManager.instance.GetString(SHOP_CHEST_VIOLET_NOT_ENOUGH, true), delegate
						{
							shopUI.SetupVioletLayout();
							tmpShopData = null;
							LeanTween.alphaCanvas(canvasGroup, 0f, 0.2f).setOnComplete((Action)delegate
							{
								base.gameObject.SetActive(false);
								isClick = false;
							});
						}, delegate
						{
							UnityEngine.Debug.Log("OnClickBtnCancel: cancel");
							isClick = false;
						});
					});
				}
				else
				{
					UIManager.instance.StopUseBackBtn = true;
					EventManager.instance.SendEvent(EventManager.EventID.BattlePauseEvent, false);
					layouts[1].SetActive(false);
					UIManager.instance.OpenUI<ShopChestUI>("UI/ui_chest", delegate(ShopChestUI ui)
					{
						EventManager.instance.SendEvent(EventManager.EventID.UpdateVioletAmountWindow, false);
						ui.Setup(false, 1, UiChestCloseCb);
						isClick = false;
					});
				}
				break;
			default:
				// Any other id is a store product; the purchasing flag and isClick both stay set
				// until PurchaseCallback clears them.
				EventManager.instance.SendEvent(EventManager.EventID.ShopUiPurchasing, true);
				IAPManager.instance.InitiatePurchase(tmpShopData.id, PurchaseCallback);
				break;
			}
		}
	}

	public void OnClickPackWindowBtnClose()
	{
		SoundManager.instance.PlaySound(SOUNDFX_BTN_SOUND_CLICK);
		layouts[0].SetActive(false);
		layouts[1].SetActive(false);
		CloseWindow();
	}

	private void PurchaseCallback(string id, Product product, ResultCode resultCode)
	{
		// Clears the tap lock and purchasing flag first, for success and failure alike.
		isClick = false;
		EventManager.instance.SendEvent(EventManager.EventID.ShopUiPurchasing, false);
		if (resultCode == ResultCode.Success)
		{
			ZalvanoPlayerData instance = ZalvanoPlayerData.instance;
			// SP is added through long arithmetic and stored back as an obscured value; for
			// example 1200 SP plus a pack's 500 gives 1700.
			instance.SP = (ObscuredLong)((long)instance.SP + (int)tmpShopData.sp);
			TipManager.instance.CheckCharacterLvTip();
			IAPManager.instance.AddItem(tmpShopData.item_0);
			IAPManager.instance.AddPartner(tmpShopData.partner_0);
			IAPManager.instance.AddWeapon(tmpShopData.weapon_0);
			int partnerId = 0;
			// A partner_0 that parses and exists in the partner table leads to the skill-unlock
			// window; only the three bundle ids below also make it the current partner.
			if (int.TryParse(tmpShopData.partner_0, out partnerId))
			{
				PartnerData partnerData = null;
				if (TableManager.instance.GetLoadedTable<PartnerTable>("partner").dicTableData.TryGetValue(partnerId, out partnerData))
				{
					switch (tmpShopData.id)
					{
					case "com.pridefen.eternalsenia2.moonmoonbundle_2":
						ZalvanoPlayerData.instance.MoonMoon = true;
						ZalvanoPlayerData.instance.CurrentPartnerID = partnerId;
						// Besides the MoonMoon flag, this bundle writes a settings key and saves
						// three tutorial states.
						PlayerPrefs.SetInt("zalvano_settings_moonmoon", 1);
						EventManager.instance.SendEvent(EventManager.EventID.SetCurrentPartner);
						EventManager.instance.SendEvent(EventManager.EventID.UpdatePartnerSkillBuff);
						EventManager.instance.SendEvent(EventManager.EventID.SettingsEnableMoonMoon, true, false);
						TutorialManager.instance.SaveTutorial(TutorialManager.TUTORIAL_STATE.SUMMON_PARTNER);
						TutorialManager.instance.SaveTutorial(TutorialManager.TUTORIAL_STATE.FREE_MOON_MOON);
						TutorialManager.instance.SaveTutorial(TutorialManager.TUTORIAL_STATE.FREE_MOON_MOON2);
						break;
					case "com.pridefen.eternalsenia2.fairymajicatbundle":
						ZalvanoPlayerData.instance.FairyMajicat = true;
						ZalvanoPlayerData.instance.CurrentPartnerID = partnerId;
						EventManager.instance.SendEvent(EventManager.EventID.SetCurrentPartner);
						EventManager.instance.SendEvent(EventManager.EventID.UpdatePartnerSkillBuff);
						// The BP maximum is recomputed here only when the HomeTop scene is
						// current.
						if (SceneManager.instance.CurrentSceneName == "HomeTop")
						{
							ZalvanoPlayerData.instance.UpdateBpMax();
						}
						break;
					case "com.pridefen.eternalsenia2.modeabundle":
						ZalvanoPlayerData.instance.Modea = true;
						ZalvanoPlayerData.instance.CurrentPartnerID = partnerId;
						EventManager.instance.SendEvent(EventManager.EventID.SetCurrentPartner);
						EventManager.instance.SendEvent(EventManager.EventID.UpdatePartnerSkillBuff);
						break;
					default:
						Debug.LogError("沒有特殊功能: id=" + tmpShopData.id);
						break;
					}
					UIManager.instance.OpenUI<SkillUnlockUI>("UI/ui_skillunlock", delegate(SkillUnlockUI ui)
					{
						ui.Setup(partnerData, true);
					}, UIManager.TransferEffect.NONE);
				}
				else
				{
					Debug.LogError("PartnerTable找不到partner_0資料");
				}
			}
			// Violet isn't added to player data here; it is handed to listeners of
			// UpdateVioletAmount as a long.
			EventManager.instance.SendEvent(EventManager.EventID.UpdateVioletAmount, (long)(int)tmpShopData.violet);
			// Saves locally every time, and to the cloud only when the login manager reports a
			// signed-in user.
			string jsonData = ZalvanoPlayerData.SaveToPlayerPrefs();
			if (ZalvanoLoginManager.instance.IsLogined)
			{
				ZalvanoLoginManager.instance.SaveData(jsonData);
			}
			EventManager.instance.SendEvent(EventManager.EventID.MenuUiUpdateSp);
			// CloseWindow nulls tmpShopData, so every read of it has to come before this call.
			CloseWindow();
			// The thank-you window opens only when IsFirstPurchase is false.
			if (!ZalvanoPlayerData.instance.IsFirstPurchase)
			{
				UIManager.instance.OpenUI<ThankYouUI>("UI/ui_thankyou");
			}
		}
		else
		{
			UIManager.instance.OpenUI<CommonInfoUI>("UI/ui_commonInfo", delegate(CommonInfoUI ui)
			{
				// Unknown gets localized text; any other code is shown by its enum name.
				if (resultCode == ResultCode.Unknown)
				{
					ui.Setup("Purchase Failed", LocalizationManager.instance.GetString("SHOP_RETURNCODE_UNKNOWN"));
				}
				else
				{
					ui.Setup("Purchase Failed", resultCode.ToString());
				}
				CloseWindow();
			});
		}
	}

	/// <summary>
	/// Shared close path: hides the violet amount window, returns ShopUI to its shop layout, then
	/// deactivates this object after a 0.2 second fade.
	/// </summary>
	private void CloseWindow()
	{
		EventManager.instance.SendEvent(EventManager.EventID.UpdateVioletAmountWindow, false);
		tmpShopData = null;
		shopUI.SetupShopLayout();
		LeanTween.alphaCanvas(canvasGroup, 0f, 0.2f).setOnComplete((Action)delegate
		{
			base.gameObject.SetActive(false);
		});
	}

	/// <summary>
	/// Runs when the chest window closes: restores the back button, layouts[1] and the violet
	/// amount window that were turned off when the chest opened.
	/// </summary>
	private void UiChestCloseCb()
	{
		UIManager.instance.StopUseBackBtn = false;
		layouts[1].SetActive(true);
		EventManager.instance.SendEvent(EventManager.EventID.UpdateVioletAmountWindow, true);
	}
}
