/*
 * Shows the main story maps for one difficulty. A coroutine rebuilds a banner unit per map,
 * passing the map the player is progressing, then opens difficulty tabs from cleared maps and
 * restyles them. A locked tab shows a tip, while an open one stores its index in PlayerPrefs and
 * rebuilds. A banner click updates the player's area fields as needed, loads the Battle scene and
 * closes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using MovementEffects;

public class MainStoryUI : ZalvanoUIBase 
{
	/// <summary>
	/// PlayerPrefs key that stores the last opened difficulty tab index.
	/// </summary>
	private const string KEY_MAIN_STORY_UI_TAG				= "zalvano_main_story_ui_tag";

	private const string L10N_UI_MAIN_STORY_LOCK_MSG		= "UI_MAIN_STORY_LOCK_MSG";
	private const string L10N_UI_MAIN_STORY_TEXT_NORMAL 	= "UI_MAIN_STORY_TEXT_NORMAL";
	private const string L10N_UI_MAIN_STORY_TEXT_HARD 		= "UI_MAIN_STORY_TEXT_HARD";

	public MainStoryUiUnit unit;
	public Transform content;
	public GameObject[] tags_active;
	public Text[] tags_name;

	private List<MainStoryUiUnit> units = new List<MainStoryUiUnit>();

	private GameDifficulty difficulty;

	/// <summary>
	/// One unlock flag per difficulty tab. Flags are only ever set to true, so a tab that opens
	/// stays open for this instance.
	/// </summary>
	private bool[] isUnLock = new bool[3];

	const int fontSize_big = 32;
	const int fontSize_small = 30;
	Color fontColor_big_outline = new Color(8f/255, 16f/255, 94f/255);
	Color fontColor_small = new Color(159f/255, 175f/255, 192f/255);
	Color fontColor_small_outline = new Color(10f/255, 34f/255, 85f/255);

	public void Setup(GameDifficulty p_difficulty = GameDifficulty.normal)
	{
		difficulty = p_difficulty;
		Timing.RunCoroutine(StartSetMapUI());
	}

	private IEnumerator<float> StartSetMapUI()
	{
		//reset	
		int i = 0;
		if (units.Count > 0) {
			for (i = 0; i < units.Count; ++i) {
				Destroy (units [i].gameObject);
			}
			units.Clear ();
		}


		//tabel
		MapTable mapTable = TableManager.instance.GetLoadedTable<MapTable>(MapTable.TABLE_NAME);
		AreaTable areaTable = TableManager.instance.GetLoadedTable<AreaTable>(AreaTable.TABLE_NAME);
		var areaDicTable = areaTable.dicTableData;

		List<MapData> tempMapDataList = mapTable.GetMapDataList (difficulty);

		for (i = 0; i < tempMapDataList.Count; i++) {


			MainStoryUiUnit newUnit = Instantiate (unit);
			// Clones are numbered with two digits, so index 7 becomes the prefab name followed by
			// 07.
			newUnit.gameObject.name = unit.name + i.ToString("00");
			newUnit.gameObject.SetActive (true);
			newUnit.transform.SetParent (content, false);
			units.Add (newUnit);

			MapData tMapData = tempMapDataList [i];
			MapData tReqMapData = null;
			// A reqMapId of -1 means no prerequisite and leaves tReqMapData null; any other id
			// must exist in the map table or the lookup throws.
			if (tMapData.reqMapId != -1) {
				tReqMapData = mapTable.dicTableData [tMapData.reqMapId];
			}

			int mapId = 0;
			bool inRealm = false;
			// While a realm or god realm is selected, progress is judged from the last main area
			// instead of the current one.
			if (ZalvanoPlayerData.instance.SelectRealmIdx != -1 || ZalvanoPlayerData.instance.SelectGodRealmIdx != -1) {
				mapId = ZalvanoPlayerData.instance.LastAreaID;
				inRealm = true;
			} else {
				mapId = ZalvanoPlayerData.instance.CurrentAreaID;
				inRealm = false;
			}

			// Stays -1 when the area id is missing from the area table, so no map is marked in
			// progress.
			int progressMapId = -1;
			if (areaDicTable.ContainsKey (mapId)) {
				progressMapId = areaDicTable [mapId].mapid;
			}
				
			newUnit.setup (tMapData, tReqMapData, progressMapId, OnClickBannerCb, inRealm);
		}

		// Tab 0 is always open. Tab i opens when the last map of difficulty i - 1 is cleared, so
		// tab 1 checks the last map of difficulty 0.
		for (i = 0; i < isUnLock.Length; ++i) {
			if (i == 0) {
				isUnLock [i] = true;
			} else {
				long tClearMap = ZalvanoPlayerData.instance.ClearMap;
				MapData tMapData = mapTable.GetLastMapDataByDifficulty ((GameDifficulty)(i - 1));
				int tMapId = tMapData.mapid;

				long mapBit = 1;	
				mapBit <<= tMapId;	

				if ((tClearMap & mapBit) == mapBit) {
					isUnLock [i] = true;
				}
			}
		}

		UpdateTag ((int)difficulty);
		yield return Timing.WaitForOneFrame;
		TutorialManager.instance.TargetUIloadingComplete = true;
	}


	public void OnClickTagBtn(int p_difficulty)
	{
		// A locked tab opens a tip naming the difficulty to clear first; for any difficulty other
		// than hard or nightmare the tip stays empty.
		if (!isUnLock [p_difficulty]) {
			UIManager.instance.OpenUI<CommonInfoUI>("UI/ui_commonInfo", (ui)=>{
				
				string tips = string.Empty;
				switch((GameDifficulty)p_difficulty){
				case GameDifficulty.hard:
					tips = string.Format(LocalizationManager.instance.GetString(L10N_UI_MAIN_STORY_LOCK_MSG), LocalizationManager.instance.GetString(L10N_UI_MAIN_STORY_TEXT_NORMAL));
					break;
				case GameDifficulty.nightmare:
					tips = string.Format(LocalizationManager.instance.GetString(L10N_UI_MAIN_STORY_LOCK_MSG), LocalizationManager.instance.GetString(L10N_UI_MAIN_STORY_TEXT_HARD));
					break;
				default:
					break;
				}

				ui.Setup(string.Empty, tips, null, null);
			}, (UIManager.TransferEffect.FADE));
			return;
		}
		PlayerPrefs.SetInt (KEY_MAIN_STORY_UI_TAG, p_difficulty);

		UpdateTag (p_difficulty);
		Setup((GameDifficulty)p_difficulty);
	}

	/// <summary>
	/// The active tab gets the big font. Unlocked tabs stay white with the strong outline, while
	/// locked ones are dimmed unless active.
	/// </summary>
	private void UpdateTag(int p_difficulty){
		for (int i = 0; i < tags_active.Length; i++) {
			bool isActive = (p_difficulty == i) ? true : false;
			tags_active[i].SetActive(isActive);
			tags_name [i].fontSize = (isActive)? fontSize_big : fontSize_small;

			if (isUnLock [i]) {
				tags_name [i].color = Color.white;
				tags_name [i].GetComponent<Outline> ().effectColor = fontColor_big_outline;
			} else {				
				tags_name [i].color = (isActive)? Color.white : fontColor_small;
				tags_name [i].GetComponent<Outline> ().effectColor =  (isActive)? fontColor_big_outline : fontColor_small_outline;
			}
		}
	}

	public override void OnClickCloseBtn()
	{
		base.OnClickCloseBtn();
	}

	public void OnClickBannerCb(int areaId)
	{
		// There are three cases. The current area reloads as is. The last main area resumes and
		// clears the realm selection. Any other area becomes both current and last, with progress
		// reset to 0 and the boss jump disabled.
		if (areaId == ZalvanoPlayerData.instance.CurrentAreaID) {
			Timing.RunCoroutine (StartChangeScene ());
		} else if (areaId == ZalvanoPlayerData.instance.LastAreaID) {
			ZalvanoPlayerData.instance.CurrentAreaID = ZalvanoPlayerData.instance.LastAreaID;
			ZalvanoPlayerData.instance.SelectRealmIdx = -1;
			ZalvanoPlayerData.instance.SelectGodRealmIdx = -1;
			Timing.RunCoroutine (StartChangeScene ());
		}else {
			ZalvanoPlayerData.instance.CurrentAreaID = areaId;
			ZalvanoPlayerData.instance.LastAreaID = areaId;	
			ZalvanoPlayerData.instance.LastAreaProgress = 0;

			ZalvanoPlayerData.instance.SelectRealmIdx = -1;
			ZalvanoPlayerData.instance.SelectGodRealmIdx = -1;
			ZalvanoPlayerData.instance.CanJumpToBossArea = false;

			Timing.RunCoroutine (StartChangeScene ());
		}
	}

	private IEnumerator<float> StartChangeScene()
	{
		// Waits for the loading UI coroutine to finish, then changes scene and closes this UI.
		yield return Timing.WaitUntilDone( Timing.RunCoroutine ( SceneManager.instance.StartOpenLoadingUI( false ) ) );
		SceneManager.instance.ChangeScene("Battle", null);
		OnClickCloseBtn();
	}
}
