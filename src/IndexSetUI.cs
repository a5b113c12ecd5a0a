/*
 * Builds a picker for characters or backgrounds. Setup records the list type, the current ids and
 * a close callback, then runs a coroutine that rebuilds one unit per table entry and locks each
 * one based on cleared maps or owned partners. A unit click highlights it and stores its id. Tag
 * buttons switch type and keep both ids, and save closes the UI and fires the callback.
 */
using System;
using System.Collections.Generic;
using MovementEffects;
using UnityEngine;
using UnityEngine.UI;

public class IndexSetUI : ZalvanoUIBase 
{
	public IndexSetUiUnit unitChara;
	public Transform contentChara;
	public GameObject scrollViewChara;
	public IndexSetUiUnit unitBg;
	public Transform contentBg;
	public GameObject scrollViewBg;
	public Button[] tags_active;
	public Text[] tags_name;


	public delegate void OnClickUnitCallback(int idx);

	private IndexSetTable.IndexSetType indexSetType = IndexSetTable.IndexSetType.chara;
	private HomeTopUI.OnCloseHomeUICallback m_cb;

	/// <summary>
	/// Holds the units built by the last StartSetUI run; a unit's position here matches the idx
	/// that is passed back to OnClickUnitCB.
	/// </summary>
	private List<IndexSetUiUnit> units = new List<IndexSetUiUnit>();

	/// <summary>
	/// The current selection, which survives tab switches because OnClickTagBtn passes both ids
	/// back into Setup.
	/// </summary>
	private int nowBgId;
	private int nowCharaId;

	Color fontColor_SelectOutline = new Color(0, 31f/255, 83f/255);
	Color fontColor_Unselect = new Color(183f/255, 189f/255, 199f/255);
	Color fontColor_UnselectOutline = new Color(9f/255, 30f/255, 64f/255);

	public void Setup(IndexSetTable.IndexSetType p_indexSetType, int p_nowBgId, int p_nowCharaId, HomeTopUI.OnCloseHomeUICallback p_cb)
	{
		indexSetType = p_indexSetType;
		nowBgId = p_nowBgId;
		nowCharaId = p_nowCharaId;
		m_cb = p_cb;
		Timing.RunCoroutine(StartSetUI());
	}

	private IEnumerator<float> StartSetUI()
	{
		//reset
		int i = 0;
		// Old units are destroyed and the list cleared before rebuilding, so switching tabs does
		// not stack two lists.
		if (units.Count > 0) {
			for (i = 0; i < units.Count; ++i) {
				Destroy (units [i].gameObject);
			}
			units.Clear ();
		}


		//tabel
		IndexSetTable indexSetTable 				= TableManager.instance.GetLoadedTable<IndexSetTable>(IndexSetTable.TABLE_NAME);
		List<IndexSetData> tempIndexSetTableDataList 	= indexSetTable.GetDataList (indexSetType);
		
		// Owned partner ids, used to unlock character entries whose requirement is not a map.
		List<int> listPartnerID = new List<int> ();
		for (i = 0; i < ZalvanoPlayerData.instance.ListPartnerData.Count; i++) {
			listPartnerID.Add (ZalvanoPlayerData.instance.ListPartnerData [i].id);
		}

		long clearMap = ZalvanoPlayerData.instance.ClearMap;

		switch (indexSetType) {
		case IndexSetTable.IndexSetType.defaultChara:
		case IndexSetTable.IndexSetType.chara:

			scrollViewChara.SetActive (true);
			scrollViewBg.SetActive (false);

			for (i = 0; i < tempIndexSetTableDataList.Count; i++) {


				IndexSetUiUnit newUnit = Instantiate (unitChara);
				newUnit.gameObject.SetActive (true);
				newUnit.transform.SetParent (contentChara, false);
				units.Add (newUnit);

				IndexSetData data = tempIndexSetTableDataList [i];


				bool isLock = true;
				// A map requirement is met when bit reqId of ClearMap is set, so reqId 3 checks
				// mapBit 8. A reqId of -1 means no requirement and unlocks the entry.
				if (data.reqType == IndexSetTable.ReqType.mapId) {
					long mapBit = 1;	
					mapBit <<= data.reqId;		
				
					if (data.reqId == -1) {
						isLock = false;
					} else if ((clearMap & mapBit) == mapBit) {
						isLock = false;
					}
				} else {
					// For any other requirement type, the character unlocks once a partner with id
					// reqId is owned.
					if (data.reqId == -1) {
						isLock = false;
					} else if (listPartnerID.Contains (data.reqId)) {
						isLock = false;
					}
				}

				// The unit is marked selected when its id equals the current character id, and i
				// is the index it reports back when clicked.
				newUnit.setup (data, isLock, i, (nowCharaId == data.id)? true : false, OnClickUnitCB);
			}

			break; 


		case IndexSetTable.IndexSetType.defaultBg:
		case IndexSetTable.IndexSetType.background:


			scrollViewChara.SetActive (false);
			scrollViewBg.SetActive (true);
			for (i = 0; i < tempIndexSetTableDataList.Count; i++) {


				IndexSetUiUnit newUnit = Instantiate (unitBg);
				newUnit.gameObject.SetActive (true);
				newUnit.transform.SetParent (contentBg, false);
				units.Add (newUnit);

				IndexSetData data = tempIndexSetTableDataList [i];
				bool isLock = true;
				if (data.reqType == IndexSetTable.ReqType.mapId) {
					long mapBit = 1;	
					mapBit <<= data.reqId;		

					if (data.reqId == -1) {
						isLock = false;
					} else if ((clearMap & mapBit) == mapBit) {
						isLock = false;
					}
				} else {					
					// Background entries without a map requirement are always unlocked.
					isLock = false;
				}

				newUnit.setup (data, isLock, i, (nowBgId == data.id)? true : false, OnClickUnitCB);
			}

			break;
		}
		yield return Timing.WaitForOneFrame;
	}


	public void OnClickUnitCB(int idx)
	{
		for (int i = 0; i < units.Count; i++) {
			units [i].UpdateBg (idx == i);
		}

		//current
		if (indexSetType == IndexSetTable.IndexSetType.chara) {
			// Only the chara type writes the character id; every other type, defaultChara
			// included, writes the background id.
			nowCharaId = units [idx].m_IndexSetData.id;
		} else {
			nowBgId = units [idx].m_IndexSetData.id;
		}

		TipManager.instance.CheckHomeTopSetting ();
	}

	public void OnClickTagBtn(int p_indexSetType)
	{
		SoundManager.instance.PlaySound(SOUNDFX_BTN_SOUND_CLICK);
		// Only the chara and background values restyle the tags; any value still rebuilds the list
		// through Setup.
		switch ((IndexSetTable.IndexSetType)p_indexSetType) {
		case IndexSetTable.IndexSetType.chara:
			UpdateBtn (false);
			break;
		case IndexSetTable.IndexSetType.background:
			UpdateBtn (true);
			break;
		}

		Setup((IndexSetTable.IndexSetType)p_indexSetType, nowBgId, nowCharaId, m_cb);
	}


	/// <summary>
	/// The flag alternates per tab. With false, tab 0 is styled as selected and non-interactive
	/// while tab 1 becomes a clickable unselected tab; true reverses this.
	/// </summary>
	private void UpdateBtn(bool p_active)
	{
		bool isActive = p_active;
		for (int i = 0; i < tags_active.Length; i++) {
			tags_active [i].interactable = isActive;
			tags_active [i].image.color =  (isActive)?  Color.clear : Color.white;
			tags_name [i].color =  (isActive)? fontColor_Unselect : Color.white;
			tags_name [i].GetComponent<Outline> ().effectColor =  (isActive)? fontColor_UnselectOutline : fontColor_SelectOutline;
			isActive = !isActive;
		}
	}

	public void OnClickSaveSettingBtn()
	{
		// The revert-setting event is sent with false before closing, and the stored callback runs
		// afterwards if one was given.
		EventManager.instance.SendEvent (EventManager.EventID.HomeTopRevertSetting, false);
		SoundManager.instance.PlaySound(SOUNDFX_BTN_SOUND_OPEN);
		OnClickCloseBtn ();
		if (m_cb != null) {
			m_cb.Invoke ();
		}
	}
}
