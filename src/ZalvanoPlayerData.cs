/*
 * Holds the whole player save as one lazily created singleton. It is serialized to JSON with
 * Json.NET, encrypted with ObscuredPrefs and written to a file in persistentDataPath, with an
 * optional backup copy in PlayerPrefs. Values kept as Obscured types are copied into plain prefs*
 * mirror fields just before serialization and copied back after loading, and the mirrors are then
 * zeroed. Besides saving and loading, it keeps counters and lists for items, weapons, partners,
 * stories and cleared maps. It also computes offline rewards: SetLastOfflineRewardTime stamps the
 * leave time, CalculateOfflineReward accrues SP and GetOfflineRewardSp hands it out.
 */
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;
using CodeStage.AntiCheat.ObscuredTypes;
using Assets.SimpleAndroidNotifications;


public class ZalvanoPlayerData {

	public const int SAVEDATA_VERSION = 1;
	public static readonly string PATH_SAVEFILE = Application.persistentDataPath + "/game.sav";
	private const string ZALVANO_PLAYERDATA_KEY = "ZalvanoPlayerDataKey";

	private static ZalvanoPlayerData m_instance = null;
	public static ZalvanoPlayerData instance {
		get {
			if (m_instance == null) {
				// Loading assigns m_instance and falls back to a fresh player when the save is
				// missing or cannot be parsed.
				LoadFromPlayerPrefs();
			}
			return m_instance;
		}
	}
	public int version;
	public string PlayerID = string.Empty;
	public ObscuredLong SP = 0;
	/// <summary>
	/// Carries SP's value into the saved JSON and back; outside SaveToPlayerPrefs and
	/// LoadFromPlayerPrefs it stays 0.
	/// </summary>
	public long prefsSP;
	/// <summary>
	/// Holds Unix seconds compared with GetUnixTimeNow, while LastOfflineRewardTime and
	/// LastAdsRewardTime hold DateTime ticks.
	/// </summary>
	public long BpRecoverTime = 0;
	public int BP = 5;
	public int BP_MAX = 5;

	public ObscuredLong Violet = 100100100;
	public long prefsViolet;

	public Dictionary<CharacterID, ZalvanoCharacterData> DicCharacterData = new Dictionary<CharacterID, ZalvanoCharacterData>();
	public List<string> ListReadedStoryID = new List<string>();

	public bool IsCheater;
	public bool isClearPrologue;
	public CharacterID CurrentCharacterID;

	public int LastAreaProgress;
	public int CurrentAreaID = 1;
	public int LastAreaID = 1;
	public int SelectRealmIdx = -1;
	public List<ZalvanoEquipData> ListEquipData = new List<ZalvanoEquipData>();
	public Dictionary<int, int> DicItemData = new Dictionary<int, int>();
	/// <summary>
	/// SaveClearGodRealm uses this as a bit index into ClearGodRealm and then resets it to -1.
	/// </summary>
	public int SelectGodRealmIdx = -1;
	public bool CanJumpToBossArea;

	/// <summary>
	/// Bit set: bit n is set once map n is cleared, via SaveClearMap.
	/// </summary>
	public long ClearMap = 0;
	public long ClearGodRealm = 0;
	public int ClearAreaMaxId = 0;

	/// <summary>
	/// DateTime.UtcNow ticks taken when the leave time was stamped; 0 means no pending offline
	/// period.
	/// </summary>
	public long LastOfflineRewardTime = 0;
	public int TotalOfflineRewardSP = 0;
	public ObscuredLong LastAdsRewardTime = 0;
	public long prefsLastAdsRewardTime;

	public ObscuredBool IsRewardFBLike = false;
	public ObscuredBool IsRewardFBLogin = false;
	public bool prefsIsRewardFBLike = false;
	public bool prefsIsRewardFBLogin = false;

	public bool CanSkipAd = false;
	public bool IsFirstPurchase = false;
	public bool MoonMoon = false;
	public bool FairyMajicat = false;
	public bool Modea = false;

	public List<ZalvanoPartnerData> ListPartnerData = new List<ZalvanoPartnerData>();
	public List<int> ListNoFirstDropMobID = new List<int>();

	public List<int> ListRealmId = new List<int>();
	public List<long> ListRealmRemainTime = new List<long>();

	public int CurrentPartnerID;
	public int CurrentPartnerCollectID = 1;
	public List<string> ListRestoration = new List<string>();
	public int characterAutoRevertTp;

	public int chestCount = 0;

	public int[] CurrentIntervalInfo = new int[3] { -1, -1, -1 };
	public float fairyHideTimeFactor = 1f;
	public float fairySkillCriMultiplier = 1f;
	public long tutorialMoonMoonEndingTime = 0;
	public List<int> ListTutorialFlag = new List<int>();

	public int bagSpace = 20;
	public long leaveUnixTime;
	public long LastLoadTime;

	public ZalvanoPlayerData() {
		// Adds an entry for each CharacterID value from 0 to 5, so GetCharacterData finds data for
		// those IDs on a new player.
		for (int i = 0; i < 6; ++i) { 
			DicCharacterData.Add((CharacterID)i, new ZalvanoCharacterData());
		}

		version = SAVEDATA_VERSION;
	}

	public DateTime GetLastLoadTime () {
		// LastLoadTime holds DateTime ticks, read here as UTC.
		return new DateTime(LastLoadTime, DateTimeKind.Utc);
	}

	public void UnlockPartner (int cardid) {
		// A partner already in the list is logged and ignored, and its existing data is left
		// untouched.
		if (ListPartnerData.Exists(x => x.id == cardid)) {
			Debug.LogError("不可重複召喚相同夥伴");
			return;
		}
		Debug.Log("UnlockPartner: cardid=" + cardid);
		ListPartnerData.Add(new ZalvanoPartnerData(cardid, 1));
	}

	public ZalvanoPartnerData GetUnlockPartnerData (int cardid) {
		return ListPartnerData.Find(x => x.id == cardid);
	}

	public bool IsNoFirstDrop (int mobid) {
		// Records the mob on first query: returns false the first time an ID is seen and true on
		// every later call.
		bool hasExist = ListNoFirstDropMobID.Exists(x => x == mobid);
		if (!hasExist) {
			ListNoFirstDropMobID.Add(mobid);
		}
		return hasExist;
	}

	public ZalvanoCharacterData GetCharacterData (CharacterID id) {
		ZalvanoCharacterData _data = null;
		DicCharacterData.TryGetValue(id, out _data);

		return _data;
	}

	public ZalvanoCharacterData GetCurrentCharacterData () {
		ZalvanoCharacterData _data = null;
		DicCharacterData.TryGetValue(CurrentCharacterID, out _data);

		return _data;
	}

	public List<string> GetReadedMainStoryID () {
		// IDs starting with "main" count as main story; all others count as sub story.
		return ListReadedStoryID.FindAll(x => x.StartsWith("main"));
	}

	public List<string> GetReadedSubStoryID () {
		return ListReadedStoryID.FindAll(x => !x.StartsWith("main"));
	}

	public bool AddListReadedStoryID(string storyID) {
		string _storyID = ListReadedStoryID.Find(x => x == storyID);
		// Only a newly added ID triggers a save; a repeated ID returns false without writing.
		if (_storyID == null) { 
			ListReadedStoryID.Add(storyID);
			SaveToPlayerPrefs();
			return true;
		}
		return false;
	}

	public void AddWeapon(int weaponID) {
		// Adds an entry even for a weapon already owned; nothing is saved here.
		ListEquipData.Add(new ZalvanoEquipData(weaponID, 1));
	}

	public void SaveClearMap(int mapId) {
		long mapBit = 1;
		// Example: mapId 3 gives 1 << 3 = 8, which sets bit 3 of ClearMap.
		mapBit <<= mapId;
		ClearMap |= mapBit;
	}

	public void SaveClearGodRealm() {
		int idx = SelectGodRealmIdx;
		long realmBit = 1;
		realmBit <<= idx;
		ClearGodRealm |= realmBit;
		SelectGodRealmIdx = -1;
	}

	public void AddItemCount(int itemID, int count) {
		if (itemID == -1) {
			return;
		}
		int _count = 0;
		if (DicItemData.TryGetValue(itemID, out _count)) {
			// A negative count subtracts: with 3 held, count -3 gives 0 and the entry is removed
			// rather than stored as zero.
			_count += count;
			if (_count > 0) {
				DicItemData[itemID] = _count;
			} else {
				DicItemData.Remove(itemID);
			}
		} else {
			// An unknown item with a zero or negative count adds nothing.
			if (count > 0) {
				DicItemData.Add(itemID, count);
			}
		}
	}

	public int GetItemCount(int itemID) {
		int count = 0;
		// Missing items read as 0.
		DicItemData.TryGetValue(itemID, out count);
		return count;
	}

	public void ResetCurrentAreaID() {
		Debug.Log("ResetCurrentAreaID: CurrentAreaID=" + CurrentAreaID);
		CurrentAreaID = 1;
	}

	/// <summary>
	/// Stamps LastOfflineRewardTime only when partners add attack and the player is not flagged,
	/// then schedules up to three reminders.
	/// </summary>
	public void SetLastOfflineRewardTime(int partnerTotalAtk) {
		string appName = LocalizationManager.instance.GetString("NOTIFICATION_TITLE");
		if (partnerTotalAtk != 0 && !IsCheater) {
			OfflineRewardTable _table = TableManager.instance.GetLoadedTable<OfflineRewardTable>("offline_reward");
			OfflineRewardData _offlineRewardData = _table.GetOfflineRewardDataByPartnerTotalAtk(partnerTotalAtk);
			if (_offlineRewardData != null) {
				LastOfflineRewardTime = DateTime.UtcNow.Ticks;
				// Minutes until the stored SP reaches getSpCap at getSpMin per minute; a full
				// store gives no reminder.
				double remainMinutes = (_offlineRewardData.getSpCap - TotalOfflineRewardSP) / _offlineRewardData.getSpMin;
				if (remainMinutes > 0) {
					//提示離線獎勵存滿的時間
					TimeSpan minuteToCap = TimeSpan.FromMinutes(remainMinutes);
					Debug.Log("SetLastOfflineRewardTime: minuteToCap=" + minuteToCap);
					string appContent = LocalizationManager.instance.GetString("NOTIFICATION_OFFLINEREWARD");
					SetLocalNotification(1, minuteToCap, appName, appContent);
				}
			}
		}

		//紫力恢復時間
		TimeSpan nextAdsTime = new TimeSpan(AdsManager.ADS_COOLDOWN_HOUR, 0, 0) - new TimeSpan(DateTime.UtcNow.Ticks - LastAdsRewardTime);
		if (nextAdsTime.Ticks > 0) {
			string appContent = LocalizationManager.instance.GetString("NOTIFICATION_VIOLET");
			SetLocalNotification(2, nextAdsTime, appName, appContent);
		}

		//BP恢復時間
		if (BpRecoverTime > 0 && (BpRecoverTime - GetUnixTimeNow) > 0) {
			//提示恢復時間
			TimeSpan minuteToBPRecover = new TimeSpan((BpRecoverTime - GetUnixTimeNow) * TimeSpan.TicksPerSecond);
			string appContent = LocalizationManager.instance.GetString("NOTIFICATION_BP");
			SetLocalNotification(3, minuteToBPRecover, appName, appContent);
		}
	}

	/// <summary>
	/// The id argument is not passed on, so the three reminders are not distinguished by id. The
	/// "zalvano_settings_notification" pref set to 0 disables all of them.
	/// </summary>
	private void SetLocalNotification(int id, TimeSpan ts, string title, string content) {
		int notice = PlayerPrefs.GetInt("zalvano_settings_notification", 1);
		if (notice == 0)
			return;

		NotificationManager.SendWithAppIcon(ts, title, content, new Color(1f, 1f, 1f), NotificationIcon.Message);
	}

	/// <summary>
	/// Tells whether enough offline SP is already stored to offer a claim, without accruing more.
	/// </summary>
	public bool CheckOfflineReward(int partnerTotalAtk) {
		if (IsCheater) {
			return false;
		}

		OfflineRewardTable _table = TableManager.instance.GetLoadedTable<OfflineRewardTable>("offline_reward");
		OfflineRewardData _offlineRewardData = _table.GetOfflineRewardDataByPartnerTotalAtk(partnerTotalAtk);
		if (_offlineRewardData != null && TotalOfflineRewardSP >= _offlineRewardData.getSpMin * 10) {
			return true;
		}
		return false;
	}

	/// <summary>
	/// Accrues SP for the time since LastOfflineRewardTime and reports whether at least ten
	/// minutes' worth is now stored.
	/// </summary>
	public bool CalculateOfflineReward(int partnerTotalAtk) {
		if (IsCheater) {
			this.TotalOfflineRewardSP = 0;
			return false;
		}

		// Runs before the zero-attack check, so pending notifications are cleared even when no
		// reward accrues.
		NotificationManager.CancelAll();

		if (partnerTotalAtk == 0) {
			return false;
		}

		if (LastOfflineRewardTime != 0) {
			TimeSpan currentOfflineTime = new TimeSpan(DateTime.UtcNow.Ticks - LastOfflineRewardTime);
			// Zeroed before any use so the same offline period cannot be counted twice;
			// SetLastOfflineRewardTime stamps it again.
			LastOfflineRewardTime = 0;
			
			// A clock moved back by more than 2 hours (in total, days included) flags a cheater.
			if (currentOfflineTime.TotalHours < -2) {
				Debug.LogError("齁齁");
				IsCheater = true;
				// Also writes the PlayerPrefs backup, so the cheater flag survives the save file
				// being unreadable (a missing file still starts a new player).
				SaveToPlayerPrefs(true);
				return false;
			}
			
			OfflineRewardTable _table = TableManager.instance.GetLoadedTable<OfflineRewardTable>("offline_reward");
			OfflineRewardData _offlineRewardData = _table.GetOfflineRewardDataByPartnerTotalAtk(partnerTotalAtk);
			if (_offlineRewardData != null) {
				// Example: 120 offline minutes at getSpMin 5 adds 600 SP, and the total is then
				// capped at getSpCap.
				int _sp = (int)(currentOfflineTime.TotalMinutes * _offlineRewardData.getSpMin);
				TotalOfflineRewardSP += _sp;
				TotalOfflineRewardSP = TotalOfflineRewardSP > _offlineRewardData.getSpCap ? _offlineRewardData.getSpCap : TotalOfflineRewardSP;
				Debug.LogFormat("上次離線分鐘={0}, partnerTotalAtk={1}, sp={2}, TotalOfflineRewardSP={3}", currentOfflineTime.TotalMinutes, partnerTotalAtk, _sp, TotalOfflineRewardSP);
				// The threshold is ten minutes' worth of SP, the same test CheckOfflineReward
				// uses.
				if (TotalOfflineRewardSP >= _offlineRewardData.getSpMin * 10) {
					return true;
				}
				return false;
			} else {
				Debug.LogError("partnerTotalAtk=" + partnerTotalAtk);
			}
		} else {
			Debug.Log("LastOfflineRewardTime = 0");
		}
		return false;
	}

	public int GetOfflineRewardSp() {
		if (IsCheater) {
			Debug.LogError("齁齁齁");
			// A cheater collects 0, and either way the stored total is cleared and saved.
			TotalOfflineRewardSP = 0;
		}

		int sp = TotalOfflineRewardSP;
		TotalOfflineRewardSP = 0;
		SaveToPlayerPrefs();
		Debug.LogError("GetOfflineRewardSp: totalSp=" + sp);
		return sp;
	}

	public bool IsNeedAddBagSpace () {
		List<ZalvanoEquipData> bagEquipList = new List<ZalvanoEquipData>(ListEquipData);
		// Weapons equipped by the current character are removed from the copy, so only unequipped
		// bag weapons count.
		List<ZalvanoEquipData> setEquipList = GetCurrentCharacterData().GetAllSetEquipDataList();
		for (int i = 0; i < setEquipList.Count; i++) {
			long uid = setEquipList[i].uid;
			ZalvanoEquipData setEquip = bagEquipList.Find(x => {
				if (x.uid == uid)
					return true;

				return false;
			});

			if (setEquip != null)
				bagEquipList.Remove(setEquip);
		}

		// Example: bagSpace 20 with 22 unequipped weapons and a max of 200 gives true; with 19
		// unequipped it gives false.
		if (bagSpace >= ZalvanoDefineScriptableObject.instance.bagSpaceMAX || bagSpace > bagEquipList.Count)
			return false;

		return true;
	}

	public void UpdateBpMax () {
		if (this.BP_MAX != ZalvanoDefineScriptableObject.instance.bpMax) {
			this.BP_MAX = ZalvanoDefineScriptableObject.instance.bpMax;
		}
	}

	public static void SaveDataAndQuit(string jsonText) {
		// jsonText is written as given, so its prefs* fields must already hold the values; the
		// reload then restores them into the Obscured fields before quitting.
		File.WriteAllText(PATH_SAVEFILE, ObscuredPrefs.EncryptStringValue(ZALVANO_PLAYERDATA_KEY, jsonText));
		LoadFromPlayerPrefs();
		Application.Quit();
	}

	/// <summary>
	/// Writes the file on every call; PlayerPrefs gets the same encrypted text only when backupSave
	/// is true. Returns null when no instance exists, otherwise the unencrypted JSON.
	/// </summary>
	public static string SaveToPlayerPrefs (bool backupSave = false) {
		if (m_instance == null) {
			return null;
		}

		// These plain public mirrors put the Obscured values into the JSON; they are zeroed again
		// after writing.
		m_instance.prefsSP = m_instance.SP;
		m_instance.prefsViolet = m_instance.Violet;
		m_instance.prefsLastAdsRewardTime = m_instance.LastAdsRewardTime;
		m_instance.prefsIsRewardFBLike = m_instance.IsRewardFBLike;
		m_instance.prefsIsRewardFBLogin = m_instance.IsRewardFBLogin;
		string json = JsonConvert.SerializeObject(m_instance);
		string obscuredJson = ObscuredPrefs.EncryptStringValue(ZALVANO_PLAYERDATA_KEY, json);
		File.WriteAllText(PATH_SAVEFILE, obscuredJson);
		if (backupSave) {
			PlayerPrefs.SetString(ZALVANO_PLAYERDATA_KEY, obscuredJson);
			PlayerPrefs.Save();
		}

		m_instance.prefsSP = 0;
		m_instance.prefsViolet = 0;
		m_instance.prefsLastAdsRewardTime = 0;
		m_instance.prefsIsRewardFBLike = false;
		m_instance.prefsIsRewardFBLogin = false;

		return json;
	}

	public static void LoadFromPlayerPrefs () {
		if (!File.Exists(PATH_SAVEFILE)) {
			//new player
			m_instance = new ZalvanoPlayerData();
			// Writes the new player's file at once, so the next load finds it.
			SaveToPlayerPrefs();
			return;
		}
		string saveObsJson = File.ReadAllText(PATH_SAVEFILE);
		string saveDecJson = ObscuredPrefs.DecryptStringValue(ZALVANO_PLAYERDATA_KEY, saveObsJson);
		// A file that fails to decrypt falls back to the PlayerPrefs backup written by
		// SaveToPlayerPrefs(true).
		if (saveDecJson == null) {
			saveDecJson = RevertBackupSave();
		}
		try {
			m_instance = JsonConvert.DeserializeObject<ZalvanoPlayerData>(saveDecJson);
		} catch (Exception) {
			Debug.LogError("Parse save text failed");
			m_instance = new ZalvanoPlayerData();
			SaveToPlayerPrefs();
			return;
		}

		if (m_instance.version != SAVEDATA_VERSION) {
			Debug.LogError("m_instance.version=" + m_instance.version + "; SAVEDATA_VERSION=" + SAVEDATA_VERSION);
			// A version mismatch discards all progress, deletes the file and creates a new
			// instance, which keeps its own starting values (the prefs* restore below is skipped).
			ZalvanoPlayerData.ResetPlayerPrefs();
			return;
		}

		// Restores the Obscured values from their mirrors, then returns the mirrors to their zero
		// state.
		m_instance.SP = m_instance.prefsSP;
		m_instance.prefsSP = 0;
		m_instance.Violet = m_instance.prefsViolet;
		m_instance.prefsViolet = 0;
		m_instance.LastAdsRewardTime = m_instance.prefsLastAdsRewardTime;
		m_instance.prefsLastAdsRewardTime = 0;
		m_instance.IsRewardFBLike = m_instance.prefsIsRewardFBLike;
		m_instance.prefsIsRewardFBLike = false;
		m_instance.IsRewardFBLogin = m_instance.prefsIsRewardFBLogin;
		m_instance.prefsIsRewardFBLogin = false;
	}

	private static string RevertBackupSave () {
		// The default of null is what GetString returns when no backup was ever saved.
		string saveObsJson = PlayerPrefs.GetString(ZALVANO_PLAYERDATA_KEY, null);
		return ObscuredPrefs.DecryptStringValue(ZALVANO_PLAYERDATA_KEY, saveObsJson);
	}

	public static bool IsloadTableComplete = false;

    public static long GetUnixTimeNow {
        get { return ToUnixTime(DateTime.UtcNow); }
    }

    public static long ToUnixTime(DateTime date) {
        DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        // Seconds since the Unix epoch, rounded to the nearest whole second; DateTime subtraction
        // ignores Kind, so callers pass UTC values.
        return Convert.ToInt64((date - epoch).TotalSeconds);
    }

	public static void ResetPlayerPrefs() {
		// Clears every ObscuredPrefs entry and the save file; the new instance is not written
		// until the next save.
		ObscuredPrefs.DeleteAll();
		File.Delete(PATH_SAVEFILE);
		m_instance = new ZalvanoPlayerData();
	}
}
