/*
 * Parses skill rows into SkillData objects, indexed by id and kept in input order, and unlocks
 * skills and runes for the player's current character as its level rises. Rows for one character
 * and skillid form a slot: the row with rune_effect_type none is the base skill, and the others
 * are its runes. UpdateSkillUnlock walks every slot and stores the base skill id once the level
 * reaches its unlocklv. It also raises the slot's stored rune unlock level, opening an unlock UI
 * for each newly reached entry above level 1. Setup must run first, and the player's current
 * character data must be available.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;

public class SkillTable : TableBase
{
    /// <summary>
    /// UpdateSkillUnlock reads exactly this many rows per slot by position. Each character and
    /// skillid therefore needs at least five rows, or indexing throws.
    /// </summary>
    public const int MAX_SKILL_RUNE = 5;
    public const string FIELD_NO_VALUE = "-1";
    #region table field name
    private const string FIELD_ID = "id";
    private const string FIELD_CHARACTER = "character";
    private const string FIELD_SKILLID = "skillid";
    private const string FIELD_SKILLNAME = "skillname";
	private const string FIELD_SKILL_DES = "skill_des";
	private const string FIELD_SKILL_ICON = "skill_icon";    
    private const string FIELD_ANIM = "anim";
    private const string FIELD_POWER = "power";
    private const string FIELD_COST = "cost";
    private const string FIELD_CD = "cd";
    private const string FIELD_GCD = "gcd";
    // rune
    private const string FIELD_RUNE_TYPE = "rune_type";
    private const string FIELD_RUNE_VALUE = "rune_value";
    private const string FIELD_RUNE_NAME = "rune_name";
    private const string FIELD_RUNE_EFFECT_TYPE = "rune_effect_type";
    private const string FIELD_RUNE_DES = "rune_des";
    private const string FIELD_UNLOCKLV = "unlocklv";
    private const string FIELD_SLOT = "slot";
	private const string FIELD_BUFFICON = "bufficon";
    #endregion

    public const string TABLE_NAME = "skill";
    public Dictionary<int, SkillData> dicTableData = new Dictionary<int, SkillData>();
    public List<SkillData> listTableData = new List<SkillData>();

    public override void Setup(Dictionary<string, Dictionary<string, string>> dicTableObj)
    {
        foreach (var kv in dicTableObj)
        {
            var dicRow = kv.Value;
            var tempData = new SkillData();
            tempData.id = int.Parse(dicRow[FIELD_ID]);
            tempData.character = (CharacterID)Enum.Parse(typeof(CharacterID), dicRow[FIELD_CHARACTER]);
            tempData.skillid = int.Parse(dicRow[FIELD_SKILLID]);
            tempData.skillname = dicRow[FIELD_SKILLNAME];
			tempData.skill_des = dicRow[FIELD_SKILL_DES];
			tempData.skill_icon = dicRow[FIELD_SKILL_ICON];
            tempData.anim = dicRow[FIELD_ANIM];
            tempData.power = float.Parse(dicRow[FIELD_POWER], CultureInfo.InvariantCulture);
            tempData.cost = int.Parse(dicRow[FIELD_COST]);
            tempData.cd = float.Parse(dicRow[FIELD_CD], CultureInfo.InvariantCulture);
            tempData.gcd = float.Parse(dicRow[FIELD_GCD], CultureInfo.InvariantCulture);
            tempData.rune_type = (RuneType)Enum.Parse(typeof(RuneType), dicRow[FIELD_RUNE_TYPE]);
            tempData.rune_value = float.Parse(dicRow[FIELD_RUNE_VALUE], CultureInfo.InvariantCulture);
            tempData.rune_name = dicRow[FIELD_RUNE_NAME];
            tempData.rune_effect_type = (RuneEffectType)Enum.Parse(typeof(RuneEffectType), dicRow[FIELD_RUNE_EFFECT_TYPE]);
            tempData.rune_des = dicRow[FIELD_RUNE_DES];
            tempData.unlocklv = int.Parse(dicRow[FIELD_UNLOCKLV]);
            tempData.slot = int.Parse(dicRow[FIELD_SLOT]);
			tempData.bufficon = dicRow[FIELD_BUFFICON];

            // Seeds the runtime fields so a skill has a usable cooldown and effect time before
            // SetPartnerSkillCD or RevertSkillData runs.
            tempData.battleCd = tempData.cd;
            tempData.battleEffectTime = tempData.rune_value;
			
            // A later row with the same id replaces the dictionary entry, but the list keeps both.
            dicTableData[tempData.id] = tempData;
            listTableData.Add(tempData);
        }
        UnityEngine.Debug.Log("Setup: SkillTable dicTableData.Count=" + dicTableData.Count);
    }

    // ----------------------------------------------------------------------- public method

    public SkillData GetSkillData(int id)
    {
        SkillData skillData = null;
        // Returns null for an unknown id.
        dicTableData.TryGetValue(id, out skillData);
        return skillData;
    }

    public List<SkillData> GetSkillDataList(CharacterID characterID, int skillid)
    {
        // Returns rows in table input order. UpdateSkillUnlock relies on that order when it
        // indexes the result by position.
        return listTableData.FindAll(x => x.character == characterID && x.skillid == skillid);
    }

    public SkillData GetUnlockSkillData(CharacterID characterID, int skillid)
    {
        // Returns the first base row for the slot, or null if there is none.
        return listTableData.Find(x => x.character == characterID && x.skillid == skillid && x.rune_effect_type == RuneEffectType.none);
    }

    public void UpdateSkillUnlock()
    {
        var characterData = ZalvanoPlayerData.instance.GetCurrentCharacterData();
        // The slot index doubles as the skillid, so skillids run from 0 to MAX_SKILL_SOLT - 1.
        for (int i = 0; i < ZalvanoCharacterData.MAX_SKILL_SOLT; i++)
        {
            // Each slot needs a base row, because the result is used on the next line without a
            // null check.
            var skillData = GetUnlockSkillData(ZalvanoPlayerData.instance.CurrentCharacterID, i);
            // A stored 0 means the slot is still empty. For example, with unlocklv 5 and Level 5
            // on an empty slot, the base skill id is stored.
            if (skillData.unlocklv <= characterData.Level && characterData.CurrentSkillRuneList[i] == 0)
            {
                characterData.CurrentSkillRuneList[i] = skillData.id;
                UnityEngine.Debug.Log("UpdateSkillUnlock: unlock new skill, skillData.id=" + skillData.id);
                // Level-1 skills are filled in silently. Any other unlock also opens the unlock
                // popup.
                if (skillData.unlocklv != 1)
                {
                    // The event fires inside the callback, so listeners run only after the popup
                    // has been set up.
                    UIManager.instance.OpenUI<SkillUnlockUI>("UI/ui_skillunlock", (ui) =>
                    {
                        ui.Setup(skillData);
                        EventManager.instance.SendEvent(EventManager.EventID.UpdateSkillUnlock);
                    }, UIManager.TransferEffect.NONE, false);
                }
            }

            var skillDataList = GetSkillDataList(ZalvanoPlayerData.instance.CurrentCharacterID, i);
            for (int j = 0; j < SkillTable.MAX_SKILL_RUNE; j++)
            {
                var runeData = skillDataList[j];
                // Skips the base row (rune_type none) and any level-1 rune, so those never raise
                // the stored level or open a popup.
                if (runeData.rune_type == RuneType.none || runeData.unlocklv == 1)
                {
                    continue;
                }
                // For example, with a stored value of 3, a rune with unlocklv 5 and Level 6, the
                // stored value becomes 5 and a popup opens. A later rune with unlocklv 4 then no
                // longer passes.
                if (runeData.unlocklv <= characterData.Level && characterData.CurrentSkillRuneUnlockList[i] < runeData.unlocklv)
                {
                    characterData.CurrentSkillRuneUnlockList[i] = runeData.unlocklv;
                    // Each rune that passes opens its own popup, so several unlocks in one call
                    // open several popups.
                    UIManager.instance.OpenUI<SkillUnlockUI>("UI/ui_skillunlock", (ui) =>
                    {
                        ui.Setup(runeData, runeData.rune_type);
                        EventManager.instance.SendEvent(EventManager.EventID.UpdateSkillUnlock);
                    }, UIManager.TransferEffect.NONE, false);
                }
            }
        }
    }
}
