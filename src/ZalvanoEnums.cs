// Enums shared by the tables, the save and the battle. Table cells name the members exactly
// (Enum.Parse is case-sensitive).

/// <summary>
/// fire is 0: element + 1 and (int)element index sprite and font arrays, none takes its own slot.
/// </summary>
public enum ZalvanoElement
{
	none = -1,
	fire,
	ice,
	wind,
	holy,
	dark,
}

/// <summary>
/// A skill button index 0..3 is cast to this type, and dieType >= 0 means killed by that skill, so
/// the named kinds are negative.
/// </summary>
public enum BattleMobDieType
{
	Normal = -1,
	Flee = -2,
	SkillEffect = -3,
	PartnerKill = -4,
	FairyKill = -5,
}

/// <summary>
/// Saved as an int in PlayerPrefs; the four languages are LanguageUI button indices.
/// </summary>
public enum Language
{
	Default = -1,
	Chinese_TW,
	Chinese_CN,
	Japanese,
	English,
}

public enum WeaponSkillType
{
	none,
	HP,
	Cri1,
	hit_break,
	hit_tp,
	skill_Hpreg,
	WpnFireAtkElement,
	WpnFireAtkMight,
	WpnFireDouble,
	WpnIceAtkElement,
	WpnIceAtkMight,
	WpnIceDouble,
	WpnWindAtkElement,
	WpnWindAtkMight,
	WpnWindDouble,
	WpnHolyAtkElement,
	WpnHolyAtkMight,
	WpnHolyDouble,
	WpnDarkAtkElement,
	WpnDarkAtkMight,
	WpnDarkDouble,
}

public enum WeaponCategory
{
	sword,
}

public enum ItemCategory
{
	material,
	card,
}

public enum AreaCategory
{
	minion,
	boss,
	boss_changearea,
	boss_op,
	boss_home,
	boss_towertop,
	realm_changearea,
	debug,
}

/// <summary>
/// Six characters, 0..5; the save keys its character dictionary by these names.
/// </summary>
public enum CharacterID
{
	chara0,
	chara1,
	chara2,
	chara3,
	chara4,
	chara5,
}

public enum DropgroupType
{
	item,
	card,
	weapon,
}

public enum DropgroupCategory
{
	weight,
	chances,
	cardChances,
}

/// <summary>
/// Values are the FieldOfGodUI tab button indices.
/// </summary>
public enum GodRealmTab
{
	areaboss,
	fairy,
}

/// <summary>
/// Values are tab and MainQuestState indices.
/// </summary>
public enum GameDifficulty
{
	normal = 0,
	hard = 1,
	nightmare = 2,
}

public enum MobHpBarType
{
	normal,
	boss,
}

public enum PartnerSkillType
{
	PartnerHP = 1,
	PartnerSP = 2,
	PartnerCri = 3,
	PartnerReg = 4,
	PartnerCardDrop = 6,
	PartnerFireAtk = 7,
	PartnerIceAtk = 8,
	PartnerWindAtk = 9,
	PartnerHolyAtk = 10,
	PartnerDarkAtk = 11,
	PartnerSkill01CD = 12,
	PartnerSkill02CD = 13,
	PartnerSkill03CD = 14,
	PartnerSkill04CD = 15,
	PartnerFairySP = 16,
	PartnerBP = 17,
}

public enum QuestCategory
{
	kill,
}

public enum ShopVioletDataTag
{
	none,
	hot,
	sale,
}

/// <summary>
/// (int) indexes the five-entry rune sprite arrays.
/// </summary>
public enum RuneType
{
	none,
	red,
	blue,
	green,
	yellow,
}

public enum RuneEffectType
{
	none,
	defense,
	sustain_atk,
	sustain_add_tp,
	sub_atkpen,
	skill01_chain_skill02,
	skill02_chain_skill01,
	max_mp,
	fairy_mp,
	fairy_def,
	fairy_cri,
	dodge_add_damage,
	cri_sub_cooldown_time,
	cri_add_tp,
	add_damage_add_cooldown,
	add_cri_damage,
}

public enum BattleAnimEvent
{
	MobShow,
	MobDie,
	SkillMultiple,
	SkillCheckMobDie,
	SkillEnd,
	PartnerAtkMultiple,
	PartnerAtkEnd,
}

public enum ShakeCameraParam
{
	Low,
	Medium,
	High,
}

public enum LogUIItemType
{
	SP,
	ITEM,
	WEAPON,
}

/// <summary>
/// Stored as an int in PlayerPrefs; TipManager treats 0 as new.
/// </summary>
public enum TipStatus
{
	New = 0,
	Readed = 1,
}

/// <summary>
/// Purchase result handed to IAPManager callbacks; failures are shown by name.
/// </summary>
public enum ResultCode
{
	Success,
	Unknown,
	NotInitialized,
	PurchasingUnavailable,
	ExistingPurchasePending,
	ProductUnavailable,
	SignatureInvalid,
	UserCancelled,
	PaymentDeclined,
	DuplicateTransaction,
}

namespace Zalvano
{
	/// <summary>
	/// The BattleSkillStart payload is the boxed skill button index; General is button 0.
	/// </summary>
	public enum BattleSkillType
	{
		General = 0,
	}
}
