/*
 * Turns parsed character table rows into CharacterData objects and answers lookups by character
 * and level. Setup must run before either lookup, since both scan listTableData in row order.
 * LevelUpCharacter needs the rows for both the current and the next level, and a nonzero lvupsp on
 * the current row. It then raises the level on the player's current character data and reports the
 * new level to analytics.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System.Globalization;

public class CharacterTable : TableBase
{
    #region table field name
    private const string FIELD_ID = "id";
    private const string FIELD_CHARACTERID = "characterid";
    private const string FIELD_NAME = "name";
    private const string FIELD_LEVEL = "level";
    private const string FIELD_ATK = "atk";
    private const string FIELD_MATK = "matk";
    private const string FIELD_CRI = "cri";
    private const string FIELD_CRID = "crid";
    private const string FIELD_ASPD = "aspd";
    private const string FIELD_CASTSPD = "CastSpd";
    private const string FIELD_MPREG = "mpreg";
    private const string FIELD_MP = "mp";
    private const string FIELD_HP = "hp";
    private const string FIELD_LVUPSP = "lvupsp";
	private const string FIELD_ADS_REWARD_SP = "ads_reward_sp";
    #endregion

    public const string TABLE_NAME = "character";
    /// <summary>
    /// Keyed by id. A later row with the same id replaces the earlier entry here, but both stay in
    /// listTableData.
    /// </summary>
    public Dictionary<int, CharacterData> dicTableData = new Dictionary<int, CharacterData>();
    /// <summary>
    /// Keeps every row in input order, duplicates included. The searches by character and level use
    /// this list.
    /// </summary>
    public List<CharacterData> listTableData = new List<CharacterData>();

    /// <summary>
    /// Any missing column or unparsable value throws and aborts the whole load; nothing is skipped.
    /// Decimals such as "1.5" are read with the invariant culture, whatever the device locale.
    /// </summary>
    public override void Setup(Dictionary<string, Dictionary<string, string>> dicTableObj)
    {
        foreach (var kv in dicTableObj)
        {
            var dicRow = kv.Value;
            var tempData = new CharacterData();
            tempData.id = int.Parse(dicRow[FIELD_ID]);

            // Enum.Parse takes a case-sensitive member name or a number. A number that matches no
            // defined member still parses without error.
            tempData.characterID = (CharacterID)System.Enum.Parse(typeof(CharacterID), dicRow[FIELD_CHARACTERID]);

            tempData.name = dicRow[FIELD_NAME];
            tempData.level = int.Parse(dicRow[FIELD_LEVEL]);
            tempData.atk = int.Parse(dicRow[FIELD_ATK]);
            tempData.matk = int.Parse(dicRow[FIELD_MATK]);
            tempData.cri = int.Parse(dicRow[FIELD_CRI]);
            tempData.crid = int.Parse(dicRow[FIELD_CRID]);
            tempData.aspd = float.Parse(dicRow[FIELD_ASPD], CultureInfo.InvariantCulture);
            tempData.CastSpd = int.Parse(dicRow[FIELD_CASTSPD]);
            tempData.mpreg = int.Parse(dicRow[FIELD_MPREG]);
            tempData.mp = int.Parse(dicRow[FIELD_MP]);
            tempData.hp = int.Parse(dicRow[FIELD_HP]);
            tempData.lvupsp = int.Parse(dicRow[FIELD_LVUPSP]);

            dicTableData[tempData.id] = tempData;
            listTableData.Add(tempData);
        }
        Debug.LogFormat("Setup: CharacterTable dicTableData.Count={0}", dicTableData.Count);
    }

    // ----------------------------------------------------------------------- public method

    public CharacterData GetCharacterData(CharacterID characterID, int level)
    {
        // List.Find returns the first row that matches, or null. The null is logged and still
        // returned, so callers must check for it.
        CharacterData characterData = listTableData.Find(x => x.characterID == characterID && x.level == level);
        if (characterData == null)
        {
            Debug.LogErrorFormat("GetCharacterData: can't find CharacterData, characterID={0}, level={1}", characterID, level);
        }
        return characterData;
    }

    public bool LevelUpCharacter(CharacterID characterID, int level)
    {
        CharacterData currentData = listTableData.Find(x => x.characterID == characterID && x.level == level);
        if (currentData == null)
        {
            Debug.LogErrorFormat("LevelUpCharacter: can't find CharacterData, characterID={0}, level={1}", characterID, level);
            return false;
        }
        // For example, level 3 passes only if a level 4 row exists for the same character.
        var nextLevel = level + 1;
        CharacterData nextData = listTableData.Find(x => x.characterID == characterID && x.level == nextLevel);
        // A zero lvupsp on the current row blocks the level-up even when a next-level row exists.
        if (nextData != null && currentData.lvupsp != 0)
        {
            // The level is raised on the player's current character, not on a row looked up by
            // characterID. The table rows themselves are only read.
            var zalvanoCharacterData = ZalvanoPlayerData.instance.GetCurrentCharacterData();
            zalvanoCharacterData.Level ++;
            ZalvanoAnalyticsManager.LogLevelup(zalvanoCharacterData.Level);
            return true;
        }
        else
        {
            // This one message covers both a missing next-level row and a zero lvupsp.
            Debug.LogError("LevelUpCharacter: no next level");
        }

        return false;
    }
}
