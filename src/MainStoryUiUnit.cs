/*
 * Renders one map banner. setup stores the map, its prerequisite, the in-progress map, a click
 * callback and a realm flag. A coroutine then derives the lock state and progress from the
 * ClearMap bits, loads the banner and reward icons, and shows the progress badge or the lock
 * overlay. Clicks reach the owning list through the callback, either directly or after a confirm
 * dialog.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using MovementEffects;

public class MainStoryUiUnit : MonoBehaviour 
{
	/// <summary>
	/// Indexes objProgress, so COUNT sizes that array. NEW stays as the default when a map is
	/// neither current nor cleared.
	/// </summary>
	public enum ClearProgress
	{
		NEW,
		ING,
		CLEAR,

		COUNT,
	};

	public Transform bannerPos;
	public Transform itemCardPos;
	public Text textMapName;
	public Text textLevel;
	public Text textLocker;
	public GameObject[] objLock;
	public GameObject[] objunLock;
	public GameObject[] objProgress = new GameObject[(int)ClearProgress.COUNT];
	public Image imgTop;
	public Image imgTag;
	public Material greyMaterial;

	private const string UI_ITEMICON = "ItemIcon/ui_itemicon";
	private const string BANNER_PATH = "MainStoryBanner/";

	private const string L10N_UI_MAIN_STORY_TEXT_LEVEL 		= "UI_MAIN_STORY_TEXT_LEVEL";
	private const string L10N_UI_MAIN_STORY_TEXT_UNLOCK 	= "UI_MAIN_STORY_TEXT_UNLOCK";
	private const string L10N_UI_MAIN_STORY_GO_TO_BATTLE 	= "UI_MAIN_STORY_GO_TO_BATTLE";

	private const string SOUNDFX_BTN_SOUND_CLICK 		= "btn_click";

	private MapData mapData;
	private MapData reqMapData;
	private ClearProgress progress;

	private int currentMap;
	private OnClickBannerCallback m_cb;

	Color fontColor_grey = new Color(25f/255f, 25f/255f, 25f/255f);
	
	bool inRealm;

	/// <summary>
	/// Blocks repeat clicks; it is also set while the map is locked, so a locked banner does not
	/// react.
	/// </summary>
	bool isClick;
	public void setup(MapData p_mapData, MapData p_reqMapData, int p_currentMap, OnClickBannerCallback p_cb, bool p_inRealm)
	{
		mapData = p_mapData;
		reqMapData = p_reqMapData;
		currentMap = p_currentMap;
		m_cb = p_cb;
		inRealm = p_inRealm;
		Timing.RunCoroutine(StartSetUnit());
	}

	private IEnumerator<float> StartSetUnit()
	{
		bool isLock = true;
		int i = 0;
		long clearMap = ZalvanoPlayerData.instance.ClearMap;
		// The map unlocks when bit reqMapId of ClearMap is set, so reqMapId 2 checks value 4; -1
		// means no prerequisite.
		if (mapData.reqMapId != -1) {
			long mapBit = 1;	
			mapBit <<= mapData.reqMapId;		

			if ((clearMap & mapBit) == mapBit) {
				isLock = false;
			}
		} else {
			isLock = false;
		}

		// Being the in-progress map takes priority over the map's cleared bit; otherwise progress
		// stays NEW unless the map's own bit is set.
		if (currentMap == mapData.mapid) {
			progress = ClearProgress.ING;
		} else {
			long mapBit = 1;	
			mapBit <<= mapData.mapid;			

			if ((clearMap & mapBit) == mapBit) {
				progress = ClearProgress.CLEAR;
			}
		}


		textMapName.text = mapData.name;
		textLevel.text = string.Format(LocalizationManager.instance.GetString(L10N_UI_MAIN_STORY_TEXT_LEVEL), mapData.levelMin, mapData.levelMax);

		// The banner loads asynchronously, and the greying applies only if it arrives, using the
		// isLock value computed above.
		ResourceManager.instance.LoadGameObject<Transform>(BANNER_PATH + mapData.banner, (banner) => {
			if(null != banner)
			{
				banner.SetParent(bannerPos, false);
				if (isLock) {
					imgTop.enabled = false;
					imgTag.material = greyMaterial;

					banner.GetComponent<Image>().material = greyMaterial;
					textMapName.GetComponent<Outline>().effectColor = fontColor_grey;
				}
			}
		});

		if (!isLock) {

			Dictionary<int, ItemData> itemTable = TableManager.instance.GetLoadedTable<ItemTable>(ItemTable.TABLE_NAME).dicTableData;

			for (i = 0; i < mapData.itemids.Length; ++i) {
				int itemId = mapData.itemids [i];
				// An item id of -1 is an empty reward slot, and each icon looks up its item data
				// only once it has loaded.
				if (itemId != -1) {
					ResourceManager.instance.LoadGameObject<ItemIconUI> (UI_ITEMICON, (icon) => {
						icon.transform.SetParent (itemCardPos, false);

						ItemData tItemData = itemTable [itemId];
						icon.Setup (tItemData, -1, false, true);
					});	
				}
			}
	
			for (i = 0; i < objProgress.Length; i++) {
				objProgress [i].SetActive ((int)progress == i ? true : false);	
			}

		} else {


			//lock
			isClick = true;
			// A locked map always has a reqMapId other than -1, so the caller supplied reqMapData.
			textLocker.text = string.Format (LocalizationManager.instance.GetString (L10N_UI_MAIN_STORY_TEXT_UNLOCK), reqMapData.name);

			for (i = 0; i < objLock.Length; ++i) {
				objLock [i].SetActive (isLock);
			}

			for (i = 0; i < objunLock.Length; ++i) {
				objunLock [i].SetActive (!isLock);
			}

		}

		yield return Timing.WaitForOneFrame;
	}

	public void OnClickBanner()
	{
		if (isClick) {
			return;
		}

		isClick = true;
		SoundManager.instance.PlaySound(SOUNDFX_BTN_SOUND_CLICK);
		// With no current area the callback fires at once. Otherwise an in-progress map reopens
		// the last or current area depending on the realm flag, and any other map asks for
		// confirmation first.
		if (ZalvanoPlayerData.instance.CurrentAreaID == -1) {
			m_cb.Invoke (mapData.areaid);
		} else {
			switch (progress) {
			default:
				UIManager.instance.OpenUI<CommonInfoUI>("UI/ui_commonInfo", (ui)=>{
					ui.Setup(string.Empty, LocalizationManager.instance.GetString(L10N_UI_MAIN_STORY_GO_TO_BATTLE), ()=>
						{
							if(m_cb != null)
							{
								m_cb.Invoke(mapData.areaid);
							}
							else
							{
								Debug.LogError("callback is null!");
								isClick = false;
							}
						}, ()=> 
						{ 
							// Cancelling, like a missing callback, clears isClick so the banner
							// can be tapped again.
							Debug.Log("OnClickBtnCancel: cancel"); 
							isClick = false;
						});
				}, (UIManager.TransferEffect.FADE));
				break;
			case ClearProgress.ING:
				if (inRealm) {
					m_cb.Invoke (ZalvanoPlayerData.instance.LastAreaID);
				} else {
					m_cb.Invoke (ZalvanoPlayerData.instance.CurrentAreaID);
				}
				break;
			}
		}
	}

	public delegate void OnClickBannerCallback(int areaId);
}
