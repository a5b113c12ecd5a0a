/*
 * Holds a character's battle stats (attack, crit, HP, TP), derives them from loaded data tables,
 * equipped weapons and owned partners, and drives the character's Animator. Start loads five
 * tables one after another and then runs UpdateCharacterData, which rebuilds weapon attack,
 * element buffs, weapon skill bonuses and partner bonuses, then attack and crit; the registered
 * events re-enter the same path. MEC coroutines heal HP every 5 seconds and add TP every second,
 * while timed buffs (fairy defense, fairy crit, dodge window, defense rune) set fields that
 * CalculateDamage and UpdateCri read. The weapon element must be set before partner bonuses are
 * summed, because partner element attack skills only count when they match it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using MovementEffects;

public class CharacterControllerBase : MonoBehaviour
{
	#region parameter
	/// <summary>
	/// Starting TP cap, used to initialise _maxTp; MaxTp can change it later.
	/// </summary>
	public static readonly int DEFAULT_MAX_TP = 20;

	/// <summary>
	/// Hashes are computed once; every Play call passes layer 0 and normalized time 0, so the clip
	/// restarts from its first frame even if it is already playing.
	/// </summary>
	private static readonly int HASH_IDLE = Animator.StringToHash("anim_idle");
	private static readonly int HASH_RUN = Animator.StringToHash("anim_run");
	private static readonly int HASH_ATK_1 = Animator.StringToHash("anim_atk_1");
	private static readonly int HASH_ATK_3 = Animator.StringToHash("anim_atk_3");
	/// <summary>
	/// Tap attack clips come in three steps per element; PlayTapAtk_1..3 choose among them by
	/// element, and the ice element uses the water clips.
	/// </summary>
	private static readonly int HASH_TAPATK_DARK_1 = Animator.StringToHash("anim_zalvano_dark_tapatk_1");
	private static readonly int HASH_TAPATK_DARK_2 = Animator.StringToHash("anim_zalvano_dark_tapatk_2");
	private static readonly int HASH_TAPATK_DARK_3 = Animator.StringToHash("anim_zalvano_dark_tapatk_3");
	private static readonly int HASH_TAPATK_FIRE_1 = Animator.StringToHash("anim_zalvano_fire_tapatk_1");
	private static readonly int HASH_TAPATK_FIRE_2 = Animator.StringToHash("anim_zalvano_fire_tapatk_2");
	private static readonly int HASH_TAPATK_FIRE_3 = Animator.StringToHash("anim_zalvano_fire_tapatk_3");
	private static readonly int HASH_TAPATK_HOLY_1 = Animator.StringToHash("anim_zalvano_holy_tapatk_1");
	private static readonly int HASH_TAPATK_HOLY_2 = Animator.StringToHash("anim_zalvano_holy_tapatk_2");
	private static readonly int HASH_TAPATK_HOLY_3 = Animator.StringToHash("anim_zalvano_holy_tapatk_3");
	private static readonly int HASH_TAPATK_NONE_1 = Animator.StringToHash("anim_zalvano_none_tapatk_1");
	private static readonly int HASH_TAPATK_NONE_2 = Animator.StringToHash("anim_zalvano_none_tapatk_2");
	private static readonly int HASH_TAPATK_NONE_3 = Animator.StringToHash("anim_zalvano_none_tapatk_3");
	private static readonly int HASH_TAPATK_WATER_1 = Animator.StringToHash("anim_zalvano_water_tapatk_1");
	private static readonly int HASH_TAPATK_WATER_2 = Animator.StringToHash("anim_zalvano_water_tapatk_2");
	private static readonly int HASH_TAPATK_WATER_3 = Animator.StringToHash("anim_zalvano_water_tapatk_3");
	private static readonly int HASH_TAPATK_WIND_1 = Animator.StringToHash("anim_zalvano_wind_tapatk_1");
	private static readonly int HASH_TAPATK_WIND_2 = Animator.StringToHash("anim_zalvano_wind_tapatk_2");
	private static readonly int HASH_TAPATK_WIND_3 = Animator.StringToHash("anim_zalvano_wind_tapatk_3");

	private static readonly int HASH_SKILL01 = Animator.StringToHash("anim_skill01");
	/// <summary>
	/// Variant of skill 1 played once after an add_damage_add_cooldown rune sets skill0Effect.
	/// </summary>
	private static readonly int HASH_SKILL01_1 = Animator.StringToHash("anim_zalvano_skill01_1");
	private static readonly int HASH_SKILL02 = Animator.StringToHash("anim_skill02");
	private static readonly int HASH_SKILL03 = Animator.StringToHash("anim_skill03");
	private static readonly int HASH_SKILL04 = Animator.StringToHash("anim_skill04");

	private static readonly int HASH_SKILL01_CHAIN = Animator.StringToHash("anim_zalvano_skill01_chain");
	private static readonly int HASH_SKILL01_SHADOW = Animator.StringToHash("anim_zalvano_skill01_shadow");
	private static readonly int HASH_SKILL02_CHAIN = Animator.StringToHash("anim_zalvano_skill02_chain");

	public Animator animator;
	public GameObject swordLight2;

	/// <summary>
	/// battleAtk is level attack plus weapon attack; battleCri starts from a base of 5; battleHPMax
	/// is recomputed by every RevertHP call.
	/// </summary>
	public int battleAtk;
	public int battleCri;
	public int battleHP;
	public int battleHPMax;
	/// <summary>
	/// Backing field for battleTP; only an upper bound (MaxTp) is applied, so negative values pass
	/// through unchanged.
	/// </summary>
	int _battleTP;
	/// <summary>
	/// Multiplier from the main weapon's element skills; it is 1 when the main weapon has no
	/// element.
	/// </summary>
	public float battleWeaponElementBuff;
	public float battleWeaponElementDoubleAtkBuff;
	public float battlePartnerElementBuff;
	/// <summary>
	/// True only during the dodge window started by StartDodgeAddDamage; the next CalculateDamage
	/// call consumes it.
	/// </summary>
	public bool isDodgeAddDamage = false;

	[HideInInspector]
	public CharacterData characterData;
	/// <summary>
	/// Refreshed from the player data on every UpdateCharacterData call, so weapon and rune slots
	/// always come from the current character.
	/// </summary>
	ZalvanoCharacterData zalvanoCharacterData;
	/// <summary>
	/// The tables stay null until StartCharacterController has loaded all five, so
	/// UpdateCharacterData cannot run before then.
	/// </summary>
	Dictionary<int, CharacterData> characterTable;
	Dictionary<int, WeaponData> weaponTable;
	Dictionary<int, WeaponStatData> weaponStatTable;
	Dictionary<int, PartnerData> partnerTable;
	Dictionary<int, SkillData> skillTable;

	/// <summary>
	/// Handles let OnDisable stop these coroutines; coroutineStartRemoveDefense also acts as a flag
	/// for a pending defense removal through IsValid.
	/// </summary>
	CoroutineHandle coroutineStartAutoRevertHp;
	CoroutineHandle coroutineStartAutoRevertTp;
	CoroutineHandle coroutineStartAutoRevertTpFairy;
	CoroutineHandle coroutineStartRemoveDefense;

	/// <summary>
	/// Weapon totals, reset to 0 and summed again on each update.
	/// </summary>
	int currentWeaponTotalAtk = 0;
	float currentWeaponSkillCri = 0;
	float currentWeaponSkillHP = 0;
	float currentWeaponSkillHitBreak = 0;
	float currentWeaponSkillHPReg = 0;
	float currentWeaponSkillHitTP = 0;

	/// <summary>
	/// SP, card drop and fairy SP are reset to 1 as multipliers, while the other partner values are
	/// reset to 0 and summed as bonuses.
	/// </summary>
	float currentPartnerCri = 0;
	float currentPartnerHP = 0;
	float currentPartnerSP = 0;
	float currentPartnerAutoRevertHp = 0;
	float currentPartnerCardDrop = 0;

	/// <summary>
	/// Cooldown reductions for the four rune slots, passed to SkillData by UpdatePartnerSkillCD.
	/// </summary>
	float currentPartnerSkill01CD = 0;
	float currentPartnerSkill02CD = 0;
	float currentPartnerSkill03CD = 0;
	float currentPartnerSkill04CD = 0;

	float currentPartnerFairySP = 0;

	/// <summary>
	/// One-shot flag: PlaySkill_01 plays the variant clip once and then clears it.
	/// </summary>
	bool skill0Effect = false;
	/// <summary>
	/// Holds defense rune SkillData entries until StartRemoveDefense removes them.
	/// </summary>
	List<SkillData> characterBuffList = new List<SkillData>();
	/// <summary>
	/// Damage multiplier for every hit; 1 means no reduction.
	/// </summary>
	float fairyDefPercent = 1f;
	int fairyCri = 0;

	int _maxTp = DEFAULT_MAX_TP;
	/// <summary>
	/// Setting MaxTp also re-clamps the current TP: lowering the cap from 20 to 15 while TP is 18
	/// leaves TP at 15.
	/// </summary>
	public int MaxTp
	{
		set
		{
			_maxTp = value;
			_battleTP = _battleTP > _maxTp ? _maxTp : _battleTP;
		}
		get { return _maxTp; }
	}
	/// <summary>
	/// Writes are capped at MaxTp: with the default cap, TP 19 plus 3 gives 20.
	/// </summary>
	public int battleTP
	{
		set { _battleTP = value > _maxTp ? _maxTp : value; }
		get { return _battleTP; }
	}

	/// <summary>
	/// Taken from the main weapon in slot 0; it selects the tap attack clips and the element buffs.
	/// </summary>
	public ZalvanoElement element = ZalvanoElement.none;
	#endregion

	#region MONOBEHAVIOUR API
	void Start()
	{
		// The coroutine runs on MEC's Timing scheduler rather than on Unity's StartCoroutine.
		Timing.RunCoroutine(StartCharacterController());
	}

	IEnumerator<float> StartCharacterController()
	{
		// Each table finishes loading before the next one starts, and the dictionaries are cached
		// only after all five are ready.
		yield return Timing.WaitUntilDone(Timing.RunCoroutine(TableManager.instance.StartLoadTable<CharacterTable>("character")));
		yield return Timing.WaitUntilDone(Timing.RunCoroutine(TableManager.instance.StartLoadTable<WeaponTable>("weapon")));
		yield return Timing.WaitUntilDone(Timing.RunCoroutine(TableManager.instance.StartLoadTable<WeaponStatTable>("weapon_stat")));
		yield return Timing.WaitUntilDone(Timing.RunCoroutine(TableManager.instance.StartLoadTable<PartnerTable>("partner")));
		yield return Timing.WaitUntilDone(Timing.RunCoroutine(TableManager.instance.StartLoadTable<SkillTable>("skill")));

		characterTable = TableManager.instance.GetLoadedTable<CharacterTable>("character").dicTableData;
		weaponTable = TableManager.instance.GetLoadedTable<WeaponTable>("weapon").dicTableData;
		weaponStatTable = TableManager.instance.GetLoadedTable<WeaponStatTable>("weapon_stat").dicTableData;
		partnerTable = TableManager.instance.GetLoadedTable<PartnerTable>("partner").dicTableData;
		skillTable = TableManager.instance.GetLoadedTable<SkillTable>("skill").dicTableData;

		// Runs only after every table lookup it needs is in place.
		UpdateCharacterData();
	}

	void OnEnable()
	{
		// Event Register
		EventManager.instance.RegisterEvent(EventManager.EventID.CharacterLevelup, OnCharacterLevelup);
		// Handlers are registered on enable and removed in OnDisable, so a disabled controller
		// ignores these events.
		EventManager.instance.RegisterEvent(EventManager.EventID.UpdateCharacterData, OnUpdateCharacterData);
		EventManager.instance.RegisterEvent(EventManager.EventID.UpdatePartnerSkillBuff, OnUpdatePartnerSkillBuff);

		// Event Coruntine
		coroutineStartAutoRevertHp = Timing.RunCoroutine(StartAutoRevertHp());
		// The regeneration loops live only while the object is enabled.
		coroutineStartAutoRevertTp = Timing.RunCoroutine(StartAutoRevertTp());
	}

	void OnDisable()
	{
		// Event Unregister
		EventManager.instance.UnRegisterEvent(EventManager.EventID.CharacterLevelup, OnCharacterLevelup);
		EventManager.instance.UnRegisterEvent(EventManager.EventID.UpdateCharacterData, OnUpdateCharacterData);
		EventManager.instance.UnRegisterEvent(EventManager.EventID.UpdatePartnerSkillBuff, OnUpdatePartnerSkillBuff);

		// Event Coruntine Unregister
		Timing.KillCoroutines(coroutineStartAutoRevertHp);
		// Also stops the fairy TP and defense removal coroutines, so their effects end when the
		// object is disabled.
		Timing.KillCoroutines(coroutineStartAutoRevertTp);
		Timing.KillCoroutines(coroutineStartAutoRevertTpFairy);
		Timing.KillCoroutines(coroutineStartRemoveDefense);
	}

	#endregion

	#region public API
	public void EnableSwordLight2(bool enable)
	{
		swordLight2.SetActive(enable);
	}

	/**
	 * 更新角色資料
	 * */
	public void UpdateCharacterData()
	{
		// The order matters: weapon totals and the element come first, then partner bonuses, which
		// check the element, and finally attack and crit, which read those totals.
		zalvanoCharacterData = ZalvanoPlayerData.instance.GetCurrentCharacterData();
		// The character table is keyed by level.
		characterData = characterTable[zalvanoCharacterData.Level];

		UpdateWeaponTotalAtk();
		UpdateWeaponElementBuff();
		UpdateWeaponSkillBuff();
		UpdatePartnerSkillBuff();
		UpdateAtk();
		UpdateCri();
	}

	/**
	 * 恢復角色血量
	 * */
	public void RevertHP(int value = -1)
	{
		// The maximum is recomputed on every call, so HP bonus changes take effect here; adding
		// 0.5 before truncation rounds: hp 333 with a total bonus of 0.5 gives 499.5 + 0.5 = 500.
		battleHPMax = (int)(characterData.hp * (1f + currentWeaponSkillHP + currentPartnerHP) + 0.5f);

		// 完全恢復
		if (value == -1)
		{
			battleHP = battleHPMax;
		}
		else
		{
			battleHP += value;
			battleHP = battleHP > battleHPMax ? battleHPMax : battleHP;
		}
	
		// Update Hp Slider
		EventManager.instance.SendEvent(EventManager.EventID.UpdateHpSlider, battleHP, battleHPMax);
	}

	/// <summary>
	/// Read-only access to the partner multipliers, each 1 when no partner skill adds to it.
	/// </summary>
	public float PartnerSP
	{
		get { return currentPartnerSP; }
	}
	public float PartnerCardDrop
	{
		get { return currentPartnerCardDrop; }
	}
	public float PartnerFairySP
	{
		get { return currentPartnerFairySP; }
	}

	/**
	* 取得傷害數值並扣除角色血量
	*/
	public int CalculateDamage(int damage)
	{
		// The first hit inside the dodge window deals 0 damage and closes the window at once; the
		// coroutine still resets the flag and sends its event when the window ends.
		if (isDodgeAddDamage)
		{
			Debug.LogWarning("技能發動中有一瞬間可閃避普攻，閃避成功時傷害變為雙倍");
			isDodgeAddDamage = false;
			return 0;
		}

		// Find returns the first defense rune; damage shrinks by its rune_value fraction, so 100
		// with 0.3 becomes 70. Only one removal is scheduled at a time, and it clears every
		// defense entry.
		SkillData defenseData = characterBuffList.Find(x => x.rune_effect_type == RuneEffectType.defense);

		if (defenseData != null)
		{
			damage = (int)(damage * (1 - defenseData.rune_value));

			if (!coroutineStartRemoveDefense.IsValid)
			{
				coroutineStartRemoveDefense = Timing.RunCoroutine(StartRemoveDefense());
			}
		}
		// 妖精免傷
		damage = (int)(damage * fairyDefPercent);

		// HP is not clamped at zero here; the returned value is the amount subtracted.
		battleHP -= damage;

		return damage;
	}

	IEnumerator<float> StartRemoveDefense()
	{
		yield return Timing.WaitForSeconds(2f);
		Debug.LogError("StartRemoveDefense");

		// Resets the handle to its default so IsValid turns false and a later hit can schedule a
		// new removal.
		coroutineStartRemoveDefense = new CoroutineHandle();
		characterBuffList.RemoveAll(x => x.rune_effect_type == RuneEffectType.defense);
	}
	#endregion

	#region private API
	/**
	 * 更新角色攻擊力
	 * */
	void UpdateAtk()
	{
		battleAtk = characterData.atk + currentWeaponTotalAtk;
	}

	void UpdateCri()
	{
		// The float sum is truncated: 5 + 2.5 + 3 + 0 gives 10.5, stored as 10.
		battleCri = (int)(5 + currentWeaponSkillCri + currentPartnerCri + fairyCri);
	}

	/**
	 * 計算目前裝備的所有武器的攻擊力
	 * */
	void UpdateWeaponTotalAtk()
	{
		currentWeaponTotalAtk = 0;

		// Only the first five equip slots count; uid 0 marks an empty slot.
		for (int i = 0; i < 5; i++)
		{
			long uid = zalvanoCharacterData.CurrentEquipList[i];
			if (uid == 0)
				continue;
			
			ZalvanoEquipData data = ZalvanoPlayerData.instance.ListEquipData.Find(x => x.uid == uid);
			WeaponData weaponData = weaponTable[data.id];

			// Per weapon, (level stat atk + bonusAtk) * atkMod is truncated before being added:
			// (100 + 20) * 1.5 = 180.
			currentWeaponTotalAtk += (int)((weaponStatTable[data.level].atk + weaponData.bonusAtk) * weaponData.atkMod);
		}

		Debug.Log("UpdateWeaponTotalAtk: currentWeaponTotalAtk=" + currentWeaponTotalAtk);
	}

	/**
	 * 計算目前裝備的武器屬性加成倍率，此處只取出以第一把武器(主武)屬性與裝備中的其他武器比較，並累積加成數值
	 * */
	void UpdateWeaponElementBuff()
	{
		battleWeaponElementBuff = 0;
		battleWeaponElementDoubleAtkBuff = 0;
		element = ZalvanoElement.none;

		// The element comes from slot 0 only.
		long mainUID = (ZalvanoPlayerData.instance.GetCurrentCharacterData()).CurrentEquipList[0];
		if (mainUID != 0)
		{
			ZalvanoEquipData data = ZalvanoPlayerData.instance.ListEquipData.Find(x => x.uid == mainUID);
			WeaponData weaponData = weaponTable[data.id];
			element = weaponData.element;
		}

		Debug.Log("UpdateWeaponElementBuff: element=" + element);

		// With no element, the multiplier stays 1, the double attack value stays 0, and
		// accumulation is skipped.
		if (element == ZalvanoElement.none)
		{
			battleWeaponElementBuff = 1f;
			return;
		}

		// Index 0 sums element damage and index 1 sums might; the two are combined
		// multiplicatively, so fire 0.2 and 0.1 give 1.2 * 1.1 = 1.32.
		float[] fire = new float[2]{ 0, 0 };
		float[] ice = new float[2]{ 0, 0 };
		float[] wind = new float[2]{ 0, 0 };
		float[] holy = new float[2]{ 0, 0 };
		float[] dark = new float[2]{ 0, 0 };

		float fireDouble = 0;
		float iceDouble = 0;
		float windDouble = 0;
		float holyDouble = 0;
		float darkDouble = 0;

		// Only skill1type is read here; bonuses for every element are summed across all slots, but
		// only the main element's totals are used below.
		for (int i = 0; i < zalvanoCharacterData.CurrentEquipList.Length; i++)
		{
			long uid = zalvanoCharacterData.CurrentEquipList[i];
			if (uid == 0)
				continue;

			ZalvanoEquipData data = ZalvanoPlayerData.instance.ListEquipData.Find(x => x.uid == uid);
			WeaponData weaponData = weaponTable[data.id];

			switch (weaponData.skill1type)
			{
				case WeaponSkillType.WpnFireAtkElement:		// 火属性伤害增加[值1]
					fire[0] += weaponData.skill1value;
					break;
				case WeaponSkillType.WpnFireAtkMight:		// 火属性伤害(威力)[值1]
					fire[1] += weaponData.skill1value;
					break;
				case WeaponSkillType.WpnIceAtkElement:		// 水属性伤害增加[值1]
					ice[0] += weaponData.skill1value;
					break;
				case WeaponSkillType.WpnIceAtkMight:		// 水属性伤害(威力)[值1]
					ice[1] += weaponData.skill1value;
					break;
				case WeaponSkillType.WpnWindAtkElement:		// 风属性伤害增加[值1]
					wind[0] += weaponData.skill1value;
					break;
				case WeaponSkillType.WpnWindAtkMight:		// 风属性伤害(威力)[值1]
					wind[1] += weaponData.skill1value;
					break;
				case WeaponSkillType.WpnHolyAtkElement:		// 光属性伤害增加[值1]
					holy[0] += weaponData.skill1value;
					break;
				case WeaponSkillType.WpnHolyAtkMight:		// 光属性伤害(威力)[值1]
					holy[1] += weaponData.skill1value;
					break;
				case WeaponSkillType.WpnDarkAtkElement:		// 闇属性伤害增加[值1]
					dark[0] += weaponData.skill1value;
					break;
				case WeaponSkillType.WpnDarkAtkMight:		// 闇属性伤害(威力)[值1]
					dark[1] += weaponData.skill1value;
					break;
				case WeaponSkillType.WpnFireDouble:			// 火属性双击率增加[值1]
					fireDouble += weaponData.skill1value;
					break;
				case WeaponSkillType.WpnIceDouble:			// 水属性双击率增加[值1]
					iceDouble += weaponData.skill1value;
					break;
				case WeaponSkillType.WpnWindDouble:			// 风属性双击率增加[值1]
					windDouble += weaponData.skill1value;
					break;
				case WeaponSkillType.WpnHolyDouble:			// 光属性双击率增加[值1]
					holyDouble += weaponData.skill1value;
					break;
				case WeaponSkillType.WpnDarkDouble:			// 闇属性双击率增加[值1]
					darkDouble += weaponData.skill1value;
					break;
			}
		}

		switch (element)
		{
			case ZalvanoElement.fire:
				battleWeaponElementBuff = (1f + fire[0]) * (1f + fire[1]);
				battleWeaponElementDoubleAtkBuff = fireDouble;
				break;
			case ZalvanoElement.ice:
				battleWeaponElementBuff = (1f + ice[0]) * (1f + ice[1]);
				battleWeaponElementDoubleAtkBuff = iceDouble;
				break;
			case ZalvanoElement.wind:
				battleWeaponElementBuff = (1f + wind[0]) * (1f + wind[1]);
				battleWeaponElementDoubleAtkBuff = windDouble;
				break;
			case ZalvanoElement.holy:
				battleWeaponElementBuff = (1f + holy[0]) * (1f + holy[1]);
				battleWeaponElementDoubleAtkBuff = holyDouble;
				break;
			case ZalvanoElement.dark:
				battleWeaponElementBuff = (1f + dark[0]) * (1f + dark[1]);
				battleWeaponElementDoubleAtkBuff = darkDouble;
				break;
			default:
				battleWeaponElementBuff = 1f;
				break;
		}
	}

	/**
	 * 計算目前裝備的武器技能加成
	 * */
	void UpdateWeaponSkillBuff()
	{
		currentWeaponSkillCri = 0;
		currentWeaponSkillHP = 0;
		currentWeaponSkillHitBreak = 0;
		currentWeaponSkillHPReg = 0;
		currentWeaponSkillHitTP = 0;

		// Only these five skill2 types are summed across all equip slots; other types leave the
		// totals unchanged.
		for (int i = 0; i < zalvanoCharacterData.CurrentEquipList.Length; i++)
		{
			long uid = zalvanoCharacterData.CurrentEquipList[i];
			if (uid == 0)
				continue;

			ZalvanoEquipData data = ZalvanoPlayerData.instance.ListEquipData.Find(x => x.uid == uid);
			WeaponData weaponData = weaponTable[data.id];

			switch (weaponData.skill2type)
			{
				case WeaponSkillType.Cri1:				// 暴击率(1)[值2]
					currentWeaponSkillCri += weaponData.skill2value;
					break;
				case WeaponSkillType.HP:				// HP[值2]
					currentWeaponSkillHP += weaponData.skill2value;
					break;
				case WeaponSkillType.hit_break:			// 受伤后有x％机率免除硬直，遭遇伤害免伤率增加[值2]
					currentWeaponSkillHitBreak += weaponData.skill2value;
					break;
				case WeaponSkillType.skill_Hpreg:		// 在战斗中每秒恢復HP(恢復量[值2])
					currentWeaponSkillHPReg += weaponData.skill2value;
					break;
				case WeaponSkillType.hit_tp:			// 战斗中一击会增加x Tp(x=值2)
					currentWeaponSkillHitTP += weaponData.skill2value;
					break;
			}
		}
	}

	/**
	 * 計算目前裝備的妖精技能加成
	 * */
	void UpdatePartnerSkillBuff()
	{
		currentPartnerCri = 0f;
		currentPartnerHP = 0f;
		currentPartnerSP = 1f;
		currentPartnerAutoRevertHp = 0f;
		currentPartnerCardDrop = 1f;
		currentPartnerSkill01CD = 0f;
		currentPartnerSkill02CD = 0f;
		currentPartnerSkill03CD = 0f;
		currentPartnerSkill04CD = 0f;

		currentPartnerFairySP = 1f;
		battlePartnerElementBuff = 1f;

		// A partner skill counts once the owned rank reaches the skill's unlock rank; each partner
		// in the list can add up to two skills.
		for (int i = 0; i < ZalvanoPlayerData.instance.ListPartnerData.Count; i++)
		{
			ZalvanoPartnerData ownedPartner = ZalvanoPlayerData.instance.ListPartnerData[i];
			PartnerData partnerData = partnerTable[ownedPartner.id];

			if (ownedPartner.rank >= partnerData.skill1getrank)
			{
				UpdateSkillValue(partnerData.skill1type, partnerData.skill1value);
			}

			if (ownedPartner.rank >= partnerData.skill2getrank)
			{
				UpdateSkillValue(partnerData.skill2type, partnerData.skill2value);
			}
		}

		// Runs after all cooldown bonuses are summed, so every rune slot gets the final values.
		UpdatePartnerSkillCD();
	}

	/// <summary>
	/// Element attack skills add to battlePartnerElementBuff only when they match the current
	/// element; PartnerBP calls UpdateBpMax once for each time the skill is found.
	/// </summary>
	void UpdateSkillValue(PartnerSkillType partnerSkillType, float skillValue)
	{
		switch (partnerSkillType)
		{
			case PartnerSkillType.PartnerHP:		// HP+1上升
				currentPartnerHP += skillValue;
				break;
			case PartnerSkillType.PartnerSP:		// SP+2
				currentPartnerSP += skillValue;
				break;
			case PartnerSkillType.PartnerCri:		// 會心+3
				currentPartnerCri += skillValue;
				break;
			case PartnerSkillType.PartnerReg:		// HP再生/5秒+4/10秒+5
				currentPartnerAutoRevertHp += skillValue;
				break;
			case PartnerSkillType.PartnerCardDrop:		// 掉落量+6
				currentPartnerCardDrop += skillValue;
				break;
			case PartnerSkillType.PartnerFireAtk:		// 火攻擊+7%
				// 此技能為攻擊力倍率，與武器攻擊有關
				// 主角武器屬性為火，則將值累積
				if (element == ZalvanoElement.fire)
				{
					battlePartnerElementBuff += skillValue;
				}
				break;
			case PartnerSkillType.PartnerIceAtk:		// 水攻擊+8%
				// 此技能為攻擊力倍率，與武器攻擊有關
				// 主角武器屬性為水，則將值累積
				if (element == ZalvanoElement.ice)
				{
					battlePartnerElementBuff += skillValue;
				}
				break;
			case PartnerSkillType.PartnerWindAtk:		// 風攻擊+9%
				// 此技能為攻擊力倍率，與武器攻擊有關
				// 主角武器屬性為風，則將值累積
				if (element == ZalvanoElement.wind)
				{
					battlePartnerElementBuff += skillValue;
				}
				break;
			case PartnerSkillType.PartnerHolyAtk:		// 光攻擊+10%
				// 此技能為攻擊力倍率，與武器攻擊有關
				// 主角武器屬性為光，則將值累積
				if (element == ZalvanoElement.holy)
				{
					battlePartnerElementBuff += skillValue;
				}
				break;
			case PartnerSkillType.PartnerDarkAtk:		// 闇攻擊+11%
				// 此技能為攻擊力倍率，與武器攻擊有關
				// 主角武器屬性為闇，則將值累積
				if (element == ZalvanoElement.dark)
				{
					battlePartnerElementBuff += skillValue;
				}
				break;
			case PartnerSkillType.PartnerSkill01CD:		// 技能1冷卻-12%
				currentPartnerSkill01CD += skillValue;
				break;
			case PartnerSkillType.PartnerSkill02CD:		// 技能2冷卻-13%
				currentPartnerSkill02CD += skillValue;
				break;
			case PartnerSkillType.PartnerSkill03CD:		// 技能3冷卻-14%
				currentPartnerSkill03CD += skillValue;
				break;
			case PartnerSkillType.PartnerSkill04CD:		// 技能4冷卻-15%
				currentPartnerSkill04CD += skillValue;
				break;
			case PartnerSkillType.PartnerFairySP:		// 妖精攻撃時間+16%
				currentPartnerFairySP += skillValue;
				break;
			case PartnerSkillType.PartnerBP:			// 戦闘開始時BP+17
				ZalvanoPlayerData.instance.UpdateBpMax();
				break;
		}
	}

	/**
	 * 依裝備的技能卡冷卻時間，與妖精技能的冷卻時間比對，若是有妖精技能加成則使用妖精技能加成的冷卻時間
	 * */
	void UpdatePartnerSkillCD()
	{
		// Rune slot i is paired with the cooldown bonus for skill i+1; id 0 marks an empty slot.
		for (int i = 0; i < 4; i++)
		{
			int id = zalvanoCharacterData.CurrentSkillRuneList[i];
			if (id == 0)
				continue;
			
			SkillData data = skillTable[id];

			switch (i)
			{
				case 0:
					data.SetPartnerSkillCD(currentPartnerSkill01CD);
					break;
				case 1:
					data.SetPartnerSkillCD(currentPartnerSkill02CD);
					break;
				case 2:
					data.SetPartnerSkillCD(currentPartnerSkill03CD);
					break;
				case 3:
					data.SetPartnerSkillCD(currentPartnerSkill04CD);
					break;
			}
		}
	}

	/// <summary>
	/// Only three rune effect types are handled, and defense runes are appended even if one is
	/// already in the list.
	/// </summary>
	public void AddSkillData(SkillData data)
	{
		switch (data.rune_effect_type)
		{
			case RuneEffectType.add_damage_add_cooldown:
				Debug.LogWarning("增加蓄力時間造成更大的傷害，但冷卻時間也增長");
				skill0Effect = true;
				break;
			case RuneEffectType.dodge_add_damage:
				Debug.LogWarning("技能發動瞬間(rune_value)遭受攻擊時可發動「幻影一閃」，迴避傷害並使技能傷害變為雙倍");
				Timing.RunCoroutine(StartDodgeAddDamage(data.rune_value));
				break;
			case RuneEffectType.defense:
				Debug.LogWarning("發動後下次受到傷害減少");
				characterBuffList.Add(data);
				break;
		}
	}

	public void SetEnableAnimator(bool enable)
	{
		animator.enabled = enable;
	}

	public void SetSpeed(float speed)
	{
		animator.speed = speed;
	}

	public void PlayIdle()
	{
		// Layer 0, normalized time 0 restarts the clip.
		animator.Play(HASH_IDLE, 0, 0f);
	}

	public void PlayRun()
	{
		animator.Play(HASH_RUN, 0, 0f);
	}

	public void PlayTapAtk_1()
	{
		// Any element not listed falls back to the none clip.
		switch (element)
		{
			case ZalvanoElement.fire:
				animator.Play(HASH_TAPATK_FIRE_1, 0, 0f);
				break;
			case ZalvanoElement.ice:
				animator.Play(HASH_TAPATK_WATER_1, 0, 0f);
				break;
			case ZalvanoElement.wind:
				animator.Play(HASH_TAPATK_WIND_1, 0, 0f);
				break;
			case ZalvanoElement.holy:
				animator.Play(HASH_TAPATK_HOLY_1, 0, 0f);
				break;
			case ZalvanoElement.dark:
				animator.Play(HASH_TAPATK_DARK_1, 0, 0f);
				break;
			default:
				animator.Play(HASH_TAPATK_NONE_1, 0, 0f);
				break;
		}
	}

	public void PlayTapAtk_2()
	{
		switch (element)
		{
			case ZalvanoElement.fire:
				animator.Play(HASH_TAPATK_FIRE_2, 0, 0f);
				break;
			case ZalvanoElement.ice:
				animator.Play(HASH_TAPATK_WATER_2, 0, 0f);
				break;
			case ZalvanoElement.wind:
				animator.Play(HASH_TAPATK_WIND_2, 0, 0f);
				break;
			case ZalvanoElement.holy:
				animator.Play(HASH_TAPATK_HOLY_2, 0, 0f);
				break;
			case ZalvanoElement.dark:
				animator.Play(HASH_TAPATK_DARK_2, 0, 0f);
				break;
			default:
				animator.Play(HASH_TAPATK_NONE_2, 0, 0f);
				break;
		}
	}

	public void PlayTapAtk_3()
	{
		switch (element)
		{
			case ZalvanoElement.fire:
				animator.Play(HASH_TAPATK_FIRE_3, 0, 0f);
				break;
			case ZalvanoElement.ice:
				animator.Play(HASH_TAPATK_WATER_3, 0, 0f);
				break;
			case ZalvanoElement.wind:
				animator.Play(HASH_TAPATK_WIND_3, 0, 0f);
				break;
			case ZalvanoElement.holy:
				animator.Play(HASH_TAPATK_HOLY_3, 0, 0f);
				break;
			case ZalvanoElement.dark:
				animator.Play(HASH_TAPATK_DARK_3, 0, 0f);
				break;
			default:
				animator.Play(HASH_TAPATK_NONE_3, 0, 0f);
				break;
		}
	}

	public void PlaySkill_01()
	{
		// The flag is consumed, so the variant plays only once for each add_damage_add_cooldown
		// rune.
		if (skill0Effect) {
			skill0Effect = false;
			animator.Play(HASH_SKILL01_1, 0, 0f);
		} else {
			animator.Play(HASH_SKILL01, 0, 0f);
		}
	}

	public void PlaySkill_01_Chain()
	{
		animator.Play(HASH_SKILL01_CHAIN, 0, 0f);
	}

	public void PlaySkill_02_Chain()
	{
		animator.Play(HASH_SKILL02_CHAIN, 0, 0f);
	}

	public void PlaySkill_01_Shadow()
	{
		
		animator.Play(HASH_SKILL01_SHADOW, 0, 0f);
	}

	public void PlaySkill_02()
	{
		animator.Play(HASH_SKILL02, 0, 0f);
	}

	public void PlaySkill_03()
	{
		Debug.LogError("fairy skill");
	}

	public void PlaySkill_04()
	{
		animator.Play(HASH_SKILL04, 0, 0f);
	}

	/// <summary>
	/// Adds tpCount once per second for 10 seconds: a tpCount of 2 adds up to 20 TP, capped by
	/// MaxTp.
	/// </summary>
	public void FairyRevertTp(int tpCount)
	{
		coroutineStartAutoRevertTpFairy = Timing.RunCoroutine(StartAutoRevertTp(tpCount));
	}

	IEnumerator<float> StartAutoRevertTp(int tpCount)
	{
		int revertSec = 10;

		while (revertSec > 0)
		{
			// The counter drops before the wait, so the loop body runs exactly 10 times.
			revertSec --;

			yield return Timing.WaitForSeconds(1f);
			Debug.LogError("battleTP" + battleTP);
			battleTP += tpCount;
			EventManager.instance.SendEvent(EventManager.EventID.MenuUiUpdateTp, battleTP);
		}
	}

	public void FairyDef(float defPercent)
	{
		Timing.RunCoroutine(StartFairyDef(defPercent));
	}

	IEnumerator<float> StartFairyDef(float defPercent)
	{
		// defPercent is the fraction blocked: 0.3 gives a multiplier of 0.7 for 10 seconds, then 1
		// again.
		fairyDefPercent = 1 - defPercent;
		yield return Timing.WaitForSeconds(10f);	// 先暫時寫死，因目前不知道30%不減傷的時間
		fairyDefPercent = 1f;
	}

	public void FairyCri(int cri)
	{
		Timing.RunCoroutine(StartFairyCri(cri));
	}

	IEnumerator<float> StartFairyCri(int cri)
	{
		// Crit is recomputed at once and again after 10 seconds, when the bonus returns to 0.
		fairyCri = cri;
		UpdateCri();

		yield return Timing.WaitForSeconds(10f);	// 先暫時寫死，因目前不知道會心的時間
		fairyCri = 0;
		UpdateCri();
	}

	IEnumerator<float> StartDodgeAddDamage(float dodgeTime)
	{
		// Listeners receive true at the start and false at the end of the window, which lasts
		// dodgeTime seconds.
		isDodgeAddDamage = true;
		EventManager.instance.SendEvent(EventManager.EventID.CharacterDodgeAtk, true);
		yield return Timing.WaitForSeconds(dodgeTime);

		isDodgeAddDamage = false;
		EventManager.instance.SendEvent(EventManager.EventID.CharacterDodgeAtk, false);
	}

	#endregion

	#region Event
	void OnUpdatePartnerSkillBuff(params object[] args)
	{
		// The element is recomputed first so partner element skills are checked against the
		// current weapon; the closing RevertHP call fully heals using the new maximum.
		UpdateWeaponElementBuff();
		UpdatePartnerSkillBuff();
		UpdateCri();
		RevertHP();
	}

	void OnCharacterLevelup(params object[] args)
	{
		// A level change swaps the character table row, so every derived stat is rebuilt.
		UpdateCharacterData();
	}

	void OnUpdateCharacterData(params object[] args)
	{
		UpdateCharacterData();
	}

	IEnumerator<float> StartAutoRevertHp()
	{
		while (true)
		{
			yield return Timing.WaitForSeconds(5f);	// 固定5秒回一次血

			if (battleHP > 0)
			{
				// Every 5 seconds, a living character heals 1% of max HP scaled by the partner
				// bonus: max 1000 with regen 0.5 heals 15.
				RevertHP((int)(battleHPMax * (1 + currentPartnerAutoRevertHp) * 0.01f));
			}
		}
	}

	IEnumerator<float> StartAutoRevertTp()
	{
		while (true)
		{
			yield return Timing.WaitForSeconds(1f);

			// 因為依程度與其他Buff比較，故在此判斷
			if (ZalvanoPlayerData.instance.characterAutoRevertTp > 0)
			{
				// Adds the player's TP regeneration each second only when it is positive, then
				// tells the menu UI the new TP.
				battleTP += ZalvanoPlayerData.instance.characterAutoRevertTp;
				EventManager.instance.SendEvent(EventManager.EventID.MenuUiUpdateTp, battleTP);
			}
		}
	}
	#endregion
}
