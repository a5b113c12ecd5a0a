/*
 * Decides which badges the menu buttons should show and sends each result through EventManager as
 * a location, a badge type (none, green or red) and an on/off flag. Init caches the game tables
 * once and then runs every check, waiting for the character and partner coroutines before it
 * starts the rest. The public Check methods can be called later to refresh a single badge. Most
 * checks compare the player's resources in ZalvanoPlayerData against table requirements. The rune
 * and home-setting badges instead read per-id PlayerPrefs flags that hold TipStatus.New.
 */
using System.Collections;
using System.Collections.Generic;
using MovementEffects;
using UnityEngine;

public class TipManager : MonoBehaviour
{
	public enum TipLocation
	{
		BTN_CHARACTER,
		CHARACTER_UI_RUNE,
		BTN_PARTNER,
		BTN_WEAPON,
		BTN_SETTING,
		BTN_REALM,
		BTN_INDEX,
	}

	public enum TipType
	{
		none,
		green,
		red,
	}

	/// <summary>
	/// Format strings with the id at {0}, used to build one PlayerPrefs key per rune or per
	/// home-setting entry.
	/// </summary>
	public string KEY_TIP_RUNE_NEW = "zalvano_tips_rune_new_{0}";
	public string KEY_TIP_HOME_TOP_SETTTING = "zalvano_tips_home_top_setting{0}";

	static TipManager m_instance;

	public static TipManager instance
	{
		get
		{
			if (m_instance == null)
			{
				m_instance = new GameObject("TipManager").AddComponent<TipManager>();
			}

			return m_instance;
		}
	}

	void Awake()
	{
		if (m_instance != null && m_instance != this)
		{
			Debug.LogWarning("TipManager has been instantiated.");
			Destroy(gameObject);
			return;
		}

		DontDestroyOnLoad(gameObject);
		m_instance = this;
		gameObject.name = "TipManager";
	}

	#region Init

	/// <summary>
	/// Once this is set, Init skips the table lookups, so partnerlist keeps the visible partners
	/// read the first time. Checks that use these fields need Init to have run first.
	/// </summary>
	bool isInit = false;
	CharacterTable characterTable;
	ZalvanoCharacterData zalvanoCharacterData;
	SkillTable skillTable;
	PartnerTable partnerTable;
	PartnerRankupTable partnerRankupTable;
	List<PartnerData> partnerlist;
	Dictionary<int, WeaponData> weaponTable;
	Dictionary<int, WeaponStatData> weaponStatTable;
	IndexSetTable indexSetTable;

	/// <summary>
	/// Meant to be awaited with Timing.WaitUntilDone. The home-setting check inside it is started
	/// as a coroutine without waiting.
	/// </summary>
	public IEnumerator<float> Init()
	{
		if (!isInit)
		{
			characterTable = TableManager.instance.GetLoadedTable<CharacterTable>("character");
			zalvanoCharacterData = ZalvanoPlayerData.instance.GetCurrentCharacterData();
			skillTable = TableManager.instance.GetLoadedTable<SkillTable>("skill");
			partnerTable = TableManager.instance.GetLoadedTable<PartnerTable>("partner");
			partnerRankupTable = TableManager.instance.GetLoadedTable<PartnerRankupTable>("partner_rankup");
			partnerlist = partnerTable.GetVisablePartnerData();
			weaponTable = TableManager.instance.GetLoadedTable<WeaponTable>("weapon").dicTableData;
			weaponStatTable = TableManager.instance.GetLoadedTable<WeaponStatTable>("weapon_stat").dicTableData;
			indexSetTable = TableManager.instance.GetLoadedTable<IndexSetTable>("indexSet");
			isInit = true;
		}

		yield return Timing.WaitUntilDone(Timing.RunCoroutine(StartCheckCharacterTip())); //扣掉已經使用的sp之後是否還能升級
		yield return Timing.WaitUntilDone(Timing.RunCoroutine(StartCheckAllPartnerCardState()));
		// Passing true makes the rune check send its events, and it falls back to the level check
		// when no rune is new.
		CheckAllRuneTip(true);
		CheckPartnerReward();
		CheckWeaponTipState();
		CheckAdsRewardTime();
		CheckHomeTopSetting();

		yield return Timing.WaitForOneFrame;
	}

	#endregion

	#region Check Character

	public void CheckCharacterLvTip()
	{
		Timing.RunCoroutine(StartCheckCharacterTip());
	}

	IEnumerator<float> StartCheckCharacterTip()
	{
		// Read again on every check, so a change of the current character is followed.
		zalvanoCharacterData = ZalvanoPlayerData.instance.GetCurrentCharacterData();
		CharacterData currentCharaterData = characterTable.GetCharacterData(ZalvanoPlayerData.instance.CurrentCharacterID, zalvanoCharacterData.Level);
		// When there is no row for this id and level, or the row has lvupsp 0, no event is sent
		// and the badge keeps its last state.
		if (currentCharaterData == null || currentCharaterData.lvupsp == 0)
		{
			yield break;
		}
			
		// For example, lvupsp 500 and Exp 120 need 380 more; SP 400 turns the green badge on,
		// while SP 300 turns it off.
		int needExp = currentCharaterData.lvupsp - zalvanoCharacterData.Exp;

		if (ZalvanoPlayerData.instance.SP >= needExp)
		{
			EventManager.instance.SendEvent(EventManager.EventID.TipCharacter, TipManager.TipLocation.BTN_CHARACTER, TipManager.TipType.green, true);
		}
		else
		{
			EventManager.instance.SendEvent(EventManager.EventID.TipCharacter, TipManager.TipLocation.BTN_CHARACTER, TipManager.TipType.green, false);
		}

		yield return Timing.WaitForOneFrame;
	}

	#endregion


	#region Check Rune

	public void ForceOpenRuneTip()
	{
		EventManager.instance.SendEvent(EventManager.EventID.TipCharacter, TipManager.TipLocation.BTN_CHARACTER, TipManager.TipType.red, true);
	}

	public bool CheckSingleRuneTip(int p_id)
	{
		string key = string.Format(KEY_TIP_RUNE_NEW, p_id);
		// A missing key counts as not new.
		if (PlayerPrefs.HasKey(key) && PlayerPrefs.GetInt(key) == (int)TipStatus.New)
		{
			return true;
		}

		return false;
	}

	public bool CheckAllRuneTip(bool SendEvent = false)
	{
		int tempDataCount = skillTable.listTableData.Count;
		bool result = false;
		// The keys are written per skill id (SkillUnlockUI, SkillInfoUIRuneButton).
		for (int i = 0; i < tempDataCount; i++)
		{
			if (CheckSingleRuneTip(skillTable.listTableData[i].id))
			{
				result = true;
				break;
			}
		}

		if (SendEvent)
		{
			EventManager.instance.SendEvent(EventManager.EventID.TipCharacter, TipManager.TipLocation.BTN_CHARACTER, TipManager.TipType.red, result);
			EventManager.instance.SendEvent(EventManager.EventID.TipCharacter, TipManager.TipLocation.CHARACTER_UI_RUNE, TipManager.TipType.red, result);	
		}

		// With no new rune the red badge goes off, and the level check then decides whether the
		// same button shows green.
		if (!result && SendEvent)
		{
			CheckCharacterLvTip();
		}

		return result;
	}

	#endregion

	#region Check Partner

	public void CheckPartnerCardState()
	{
		Timing.RunCoroutine(StartCheckAllPartnerCardState());
	}

	/// <summary>
	/// An unowned partner with enough cards to unlock sends red at once and ends the scan.
	/// Otherwise, one owned partner that can rank up makes the result green. A needed count of -1
	/// never qualifies.
	/// </summary>
	IEnumerator<float> StartCheckAllPartnerCardState()
	{
		int i = 0;
		bool canRankup = false;
		for (; i < partnerlist.Count; i++)
		{
			PartnerData ptData = partnerlist[i];
			int cardCount = ZalvanoPlayerData.instance.GetItemCount(ptData.cardid);
			// Owned partners are matched by id against the partner's cardid.
			ZalvanoPartnerData ptZalvanoData = ZalvanoPlayerData.instance.ListPartnerData.Find((ZalvanoPartnerData x) =>
				{
					return x.id == ptData.cardid;
				});

			bool isPartnerBeHas = ptZalvanoData != null;
			if (!isPartnerBeHas)
			{
				// Unowned partners are checked at rank 0 for their star level.
				int needCardCount = partnerRankupTable.GetRankupCardCount(0, ptData.star);
				if (needCardCount != -1 && cardCount >= needCardCount)
				{
					EventManager.instance.SendEvent(EventManager.EventID.TipPartner, TipManager.TipLocation.BTN_PARTNER, TipManager.TipType.red, true);
					yield break;	
				}
			}
			else
			{
				if (canRankup)
				{
					// Once a rank-up is found, further owned partners are skipped, but unowned
					// partners are still checked because an unlock sends red.
					continue;
				}

				int needCardCount = partnerRankupTable.GetRankupCardCount(ptZalvanoData.rank, ptData.star);
				if (needCardCount != -1 && cardCount >= needCardCount)
				{
					canRankup = true;
				}
			}


		}

		if (canRankup)
		{
			EventManager.instance.SendEvent(EventManager.EventID.TipPartner, TipManager.TipLocation.BTN_PARTNER, TipManager.TipType.green, true);
		}
		else
		{
			// When nothing is found the badge is cleared, and the collection reward check may turn
			// red on again.
			EventManager.instance.SendEvent(EventManager.EventID.TipPartner, TipManager.TipLocation.BTN_PARTNER, TipManager.TipType.none, false);
			CheckPartnerReward();
		}

		yield return Timing.WaitForOneFrame;
	}


	public void ForceUpdatePartnerReward(bool active)
	{
		EventManager.instance.SendEvent(EventManager.EventID.TipPartner, TipManager.TipLocation.BTN_PARTNER, TipManager.TipType.red, active);
	}

	/// <summary>
	/// Counts owned partners whose rank reaches the current collection goal's rank; a goal of rank
	/// 3 and value 5 with six such partners turns red on. This check never sends false.
	/// </summary>
	void CheckPartnerReward()
	{
		PartnerCollectTable partnerCollectTable = TableManager.instance.GetLoadedTable<PartnerCollectTable>("partner_collect");
		PartnerCollectData currentCollectData = partnerCollectTable.GetPartnerCollectData(ZalvanoPlayerData.instance.CurrentPartnerCollectID);
		if (currentCollectData != null)
		{
			List<ZalvanoPartnerData> dataList = ZalvanoPlayerData.instance.ListPartnerData.FindAll((ZalvanoPartnerData x) =>
				{
					return x.rank >= currentCollectData.rank;
				});

			int count = dataList.Count;

			if (count >= currentCollectData.value)
			{
				EventManager.instance.SendEvent(EventManager.EventID.TipPartner, TipManager.TipLocation.BTN_PARTNER, TipManager.TipType.red, true);
			}
		}
	}

	#endregion

	#region Check Weapon

	/// <summary>
	/// Reads the first five equip slots of the current character, so the list must hold at least
	/// five entries; an id of 0 marks an empty slot.
	/// </summary>
	public void CheckWeaponTipState()
	{
		TipType finalTipType = TipType.none;
		zalvanoCharacterData = ZalvanoPlayerData.instance.GetCurrentCharacterData();
		List<ZalvanoEquipData> slotDataList = zalvanoCharacterData.GetEquipDataList();
		bool hasBlankSlot = false;
		int equipedCount = 0;

		for (int i = 0; i < 5; i++)
		{
			ZalvanoEquipData zalvanoData = slotDataList[i];
			if (zalvanoData.id == 0)
			{
				hasBlankSlot = true;
			}
			else
			{
				equipedCount++;
				// The weapon id and level must be keys in the cached tables, since the Dictionary
				// indexer throws on a missing key.
				WeaponData staticData = weaponTable[zalvanoData.id];
				if (zalvanoData.level < staticData.maxlevel)
				{
					WeaponStatData expStatic = weaponStatTable[zalvanoData.level];
					// The sum is taken as long so that large SP plus exp cannot overflow an int.
					// Green means some equipped weapon below its max level has SP plus stored exp
					// reaching the sp cost for its current level.
					if ((long)ZalvanoPlayerData.instance.SP + zalvanoData.exp >= expStatic.sp)
						finalTipType = TipType.green;
				}
			}
		}

		// Red replaces green when a slot is empty and the owned count exceeds the equipped count;
		// for example, 5 owned and 3 equipped leave 2 spare.
		if (finalTipType != TipType.red && hasBlankSlot && ZalvanoPlayerData.instance.ListEquipData.Count - equipedCount > 0)
			finalTipType = TipType.red;

		// The badge is cleared first, then the second event sends the final type with the flag
		// true, even when that type is none.
		EventManager.instance.SendEvent(EventManager.EventID.TipWeapon, TipManager.TipLocation.BTN_WEAPON, TipManager.TipType.none, false);
		EventManager.instance.SendEvent(EventManager.EventID.TipWeapon, TipManager.TipLocation.BTN_WEAPON, finalTipType, true);
	}

	#endregion

	#region Check Ads

	public bool CheckAdsRewardTime()
	{
		bool isReady = false;
		// Below level 10 no event is sent and false is returned.
		if (ZalvanoPlayerData.instance.GetCurrentCharacterData().Level >= 10)
		{
			System.TimeSpan resetTime = new System.TimeSpan(6, 0, 0);
			//當下utc時間扣除最後上次廣告的時間
			System.TimeSpan timeLeft = resetTime - new System.TimeSpan((System.DateTime.UtcNow.Ticks - (long)ZalvanoPlayerData.instance.LastAdsRewardTime));

			// An ad 7 hours ago leaves -1 hour, so red turns on; one 2 hours ago leaves 4 hours,
			// so red turns off.
			if (timeLeft.Ticks <= 0)
			{
				isReady = true;
				EventManager.instance.SendEvent(EventManager.EventID.TipAds, TipManager.TipLocation.BTN_SETTING, TipManager.TipType.red, true);
				return isReady;
			}
			else
			{
				isReady = false;
				EventManager.instance.SendEvent(EventManager.EventID.TipAds, TipManager.TipLocation.BTN_SETTING, TipManager.TipType.red, false);
				return isReady;
			}
		}

		return isReady;
	}

	#endregion

	#region Check Home Top Setting

	public void CheckHomeTopSetting()
	{
		Timing.RunCoroutine(OnStartCheckHomeTopSetting());
	}

	IEnumerator<float> OnStartCheckHomeTopSetting()
	{
		// Only chara entries are scanned; any reqId flagged New turns the index button's red badge
		// on, otherwise it goes off.
		List<IndexSetData> tempIndexSetTableDataList = indexSetTable.GetDataList(IndexSetTable.IndexSetType.chara);
		int sizeCount = tempIndexSetTableDataList.Count;
		bool showTips = false;
		for (int i = 0; i < sizeCount; i++)
		{
			if (CheckSingleHomeTopSettingTip(tempIndexSetTableDataList[i].reqId))
			{
				showTips = true;
				break;
			}
		}

		EventManager.instance.SendEvent(EventManager.EventID.TipHomeSetting, TipManager.TipLocation.BTN_INDEX, TipManager.TipType.red, showTips);
		yield return Timing.WaitForOneFrame;
	}

	public bool CheckSingleHomeTopSettingTip(int p_id)
	{
		string key = string.Format(KEY_TIP_HOME_TOP_SETTTING, p_id);
		if (PlayerPrefs.HasKey(key) && PlayerPrefs.GetInt(key) == (int)TipStatus.New)
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// Flags the entry New only when its reqId is in the chara list, then turns the badge on
	/// directly; unknown ids change nothing.
	/// </summary>
	public void SaveHomeSettingTarget(int p_id)
	{
		List<IndexSetData> tempIndexSetTableDataList = indexSetTable.GetDataList(IndexSetTable.IndexSetType.chara);
		IndexSetData tempIndexSetData = tempIndexSetTableDataList.Find(x => x.reqId == p_id);
		if (tempIndexSetData != null)
		{
			string key = string.Format(KEY_TIP_HOME_TOP_SETTTING, p_id);
			PlayerPrefs.SetInt(key, (int)TipStatus.New);
			EventManager.instance.SendEvent(EventManager.EventID.TipHomeSetting, TipManager.TipLocation.BTN_INDEX, TipManager.TipType.red, true);
		}
	}
	#endregion
}
