/*
 * Shows one partner card in a list, with its icon, its card-count progress and its tip markers.
 * The PartnerData overload finds the player's unlocked record for the card. If there is none, it
 * shows the locked state with the count needed at rank 0. Otherwise it hands off to the
 * ZalvanoPartnerData overload, which shows progress toward the next rank. The tables are cached in
 * Awake. The card listens for SetCurrentPartner from Start until OnDestroy to toggle its
 * current-partner badge. A single highlight image owned by PartnerUI is moved between cards.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
public class PartnerItemUI : MonoBehaviour
{
	public Button button;

	public Slider slider;

	public Text textCardCount;

	public bool isCurrentPartner;

	public GameObject imageCurrentPartner;

	public GameObject imageTip_red;

	public GameObject imageTip_green;

	public Transform pt_parent;

	private PartnerData tmpPartnerData;

	private ZalvanoPartnerData tmpZalvanoPartnerData;

	private GameObject tmpPartnerIcon;

	private const string SOUNDFX_BTN_SOUND_CLICK = "btn_click";

	private const string PARTNERICON_UI = "PartnerIcon/pt_icon_ui";

	/// <summary>
	/// Partner rows keyed by card id. Both Setup overloads index it directly, so an id missing from
	/// the table throws KeyNotFoundException.
	/// </summary>
	private Dictionary<int, PartnerData> partnerTable;

	private PartnerRankupTable partnerRankupTable;

	private void Awake()
	{
		// Setup(ZalvanoPartnerData) checks these tables and calls Awake again if Setup runs first.
		partnerTable = TableManager.instance.GetLoadedTable<PartnerTable>("partner").dicTableData;
		partnerRankupTable = TableManager.instance.GetLoadedTable<PartnerRankupTable>("partner_rankup");
	}

	private void Start()
	{
		EventManager.instance.RegisterEvent(EventManager.EventID.SetCurrentPartner, OnSetCurrentPartner);
	}

	private void OnDestroy()
	{
		EventManager.instance.UnRegisterEvent(EventManager.EventID.SetCurrentPartner, OnSetCurrentPartner);
	}

	public void Setup(PartnerData data, bool needReloadObj)
	{
		tmpPartnerData = data;
		// A null result means the player has not unlocked this card yet.
		ZalvanoPartnerData unlockPartnerData = ZalvanoPlayerData.instance.GetUnlockPartnerData(data.cardid);
		if (unlockPartnerData == null)
		{
			PartnerData partnerData = partnerTable[data.cardid];
			SetHighlightFrame(enable: false);
			imageTip_green.SetActive(false);
			if (needReloadObj)
			{
				Object.Destroy(tmpPartnerIcon);
				// This callback does not check whether a newer Setup has run. The locked icon gets
				// true as its third argument, and the unlocked path passes false.
				ResourceManager.instance.LoadGameObject("PartnerIcon/pt_icon_ui", delegate(PartnerIconUI icon)
				{
					icon.transform.SetParent(pt_parent, worldPositionStays: false);
					icon.Setup(partnerData, button, true);
					tmpPartnerIcon = icon.gameObject;
				});
			}
			// The rank-0 requirement for the partner's star count is used. For example, 7 owned
			// cards against 10 needed shows "7/10", sets the slider to 0.7, and turns on the red
			// tip once the count reaches 10.
			int rankupCardCount = partnerRankupTable.GetRankupCardCount(0, partnerData.star);
			int itemCount = ZalvanoPlayerData.instance.GetItemCount(data.cardid);
			textCardCount.text = $"{itemCount}/{rankupCardCount}";
			slider.value = (float)itemCount / rankupCardCount;
			imageTip_red.SetActive(itemCount >= rankupCardCount);
		}
		else
		{
			// Unlocked partners take the other overload, so tmpZalvanoPartnerData is only set on
			// that path.
			Setup(unlockPartnerData, needReloadObj);
		}
	}

	public void Setup(ZalvanoPartnerData data, bool needReloadObj)
	{
		// With no partner, the icon, counts and stored record are cleared. The tip markers keep
		// their previous state.
		if (data == null)
		{
			Debug.Log("current partner is empty");
			SetHighlightFrame(enable: false);
			Object.Destroy(tmpPartnerIcon);
			tmpPartnerIcon = null;
			slider.value = 0f;
			textCardCount.text = string.Empty;
			tmpZalvanoPartnerData = null;
			return;
		}
		tmpZalvanoPartnerData = data;
		if (partnerTable == null)
		{
			Debug.LogWarning("table unset");
			Awake();
		}
		int id = tmpZalvanoPartnerData.id;
		tmpPartnerData = partnerTable[id];
		SetHighlightFrame(enable: false);
		imageTip_red.SetActive(false);
		if (needReloadObj)
		{
			Object.Destroy(tmpPartnerIcon);
			ResourceManager.instance.LoadGameObject("PartnerIcon/pt_icon_ui", delegate(PartnerIconUI icon)
			{
				icon.transform.SetParent(pt_parent, worldPositionStays: false);
				icon.Setup(tmpPartnerData, button, false);
				tmpPartnerIcon = icon.gameObject;
				// The badge is refreshed only after the icon exists, because OnSetCurrentPartner
				// reads tmpPartnerData, which was set above.
				OnSetCurrentPartner();
			});
		}
		int rankupCardCount = partnerRankupTable.GetRankupCardCount(tmpZalvanoPartnerData.rank, tmpPartnerData.star);
		// A result of -1 from the rank-up table marks the top rank: a full slider, the "Max Rank"
		// text, and no green tip.
		if (rankupCardCount == -1)
		{
			textCardCount.text = "Max Rank";
			slider.value = 1f;
			imageTip_green.SetActive(false);
			return;
		}
		int itemCount = ZalvanoPlayerData.instance.GetItemCount(id);
		textCardCount.text = $"{itemCount}/{rankupCardCount}";
		slider.value = (float)itemCount / rankupCardCount;
		// The green tip needs strictly more cards than required. For example, 10/10 shows no tip
		// and 11/10 shows it.
		imageTip_green.SetActive(itemCount > rankupCardCount);
	}

	/// <summary>
	/// Enabling moves the shared highlight under this card's icon at sibling index 2, so
	/// tmpPartnerIcon must already be loaded. Disabling hides it and parents it back to PartnerUI.
	/// </summary>
	public void SetHighlightFrame(bool enable)
	{
		if (enable)
		{
			PartnerUI.instance.imageHighlight.SetActive(true);
			PartnerUI.instance.imageHighlight.transform.SetParent(tmpPartnerIcon.transform, worldPositionStays: false);
			PartnerUI.instance.imageHighlight.transform.SetSiblingIndex(2);
		}
		else
		{
			PartnerUI.instance.imageHighlight.SetActive(false);
			PartnerUI.instance.imageHighlight.transform.SetParent(PartnerUI.instance.transform, worldPositionStays: false);
		}
	}

	private void OnPartnerRankup(params object[] args)
	{
		if (tmpPartnerData != null && tmpPartnerData.cardid == (int)args[0])
		{
			Setup(tmpPartnerData, needReloadObj: true);
		}
	}

	private void OnSetCurrentPartner(params object[] args)
	{
		// Needs a prior Setup to have set tmpPartnerData. The badge is shown only when its card id
		// equals the player's current partner id.
		if (tmpPartnerData.cardid == ZalvanoPlayerData.instance.CurrentPartnerID)
		{
			imageCurrentPartner.SetActive(true);
			imageCurrentPartner.transform.SetAsLastSibling();
		}
		else
		{
			imageCurrentPartner.SetActive(false);
		}
	}

	public void OnClickIcon()
	{
		// The sound, the highlight and the info setup all run inside the callback, after the info
		// UI has been opened.
		UIManager.instance.OpenUI("UI/ui_partner_info", delegate(PartnerInfoUI ui)
		{
			SoundManager.instance.PlaySound("btn_click");
			SetHighlightFrame(enable: true);
			ui.Setup(tmpPartnerData, this);
		});
	}
}
