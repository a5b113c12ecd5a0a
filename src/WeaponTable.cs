/*
 * Parses two tables of string fields into typed rows. WeaponTable.Setup builds a WeaponData per
 * row, parsing integers, enums by name, decimals with the invariant culture and a
 * semicolon-separated list of drop group ids, then stores it by its id column.
 * WeaponStatTable.Setup reads level, attack and speed per row and stores them by level. Both
 * ignore the outer row key and let a later duplicate key overwrite an earlier row. A missing
 * column or unparsable value throws and stops the setup.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using MovementEffects;
using System.Globalization;

// 數值表 數據
public class WeaponTable : TableBase
{
    public const int FIELD_EMPTY_ID = -1;							// 物品為空
    public const int MAX_CHARACTER_EQUIP_SOLT = 5;					// 角色可裝備的武器最大數量

    private const string FIELD_ID = "id";							// 武器ID
    private const string FIELD_NAME = "name";						// 武器名稱
    private const string FIELD_LIMITLV = "limitLv";					// 解鎖等級
    private const string FIELD_MAXLV = "maxlevel";					// 最大等級
    private const string FIELD_STAR = "star";						// 物品星級 (決定了獲取時的顯示框底色)
    private const string FIELD_CATEGORY = "category";				// 武器種類
    private const string FIELD_ELEMENT = "element";					// 武器屬性
    private const string FIELD_ATKMOD = "atkMod";					// 武器攻擊修正
    private const string FIELD_SPMOD = "spMod";						// 武器速度修正
    private const string FIELD_SKILL1NAME = "skill1name";			// 技能1名稱
    private const string FIELD_SKILL1DES = "skill1des";				// 技能1描述
    private const string FIELD_SKILL1ICON = "skill1icon";			// 技能1圖示名稱
    private const string FIELD_SKILL1TYPE = "skill1type";			// 技能1類型
	private const string FIELD_SKILL1VALUE = "skill1value";			// 技能1數值
    private const string FIELD_SKILL2NAME = "skill2name";			// 技能2名稱
    private const string FIELD_SKILL2DES = "skill2des";				// 技能2描述
    private const string FIELD_SKILL2ICON = "skill2icon";			// 技能2圖示名稱
    private const string FIELD_SKILL2TYPE = "skill2type";			// 技能2類型
    private const string FIELD_SKILL2VALUE = "skill2value";			// 技能2數值
    private const string FIELD_ICON = "icon";						// 圖示名稱
    private const string FIELD_LIMITWEAPONID = "limitWeaponId";		// 進化條件武器
    private const string FIELD_LIMITITEMID1 = "limitItemId1";		// 進化條件素材id1
    private const string FIELD_COUNT1 = "count1";					// 進化條件素材數量1
    private const string FIELD_LIMITITEMID2 = "limitItemId2";		// 進化條件素材id2
    private const string FIELD_COUNT2 = "count2";					// 進化條件素材數量2
    private const string FIELD_LIMITITEMID3 = "limitItemId3";		// 進化條件素材id3
    private const string FIELD_COUNT3 = "count3";					// 進化條件素材數量3
    private const string FIELD_UNDODROPGROUP_ID = "undoDropGroupId";// 以分號分隔的掉落組編號
    private const string FIELD_BONUSATK = "bonusAtk";				// 額外攻擊力
    
    public const string TABLE_NAME = "weapon";
    /// <summary>
    /// Keyed by the id column of each row; empty until Setup runs.
    /// </summary>
    public Dictionary<int, WeaponData> dicTableData = new Dictionary<int, WeaponData>();

    public override void Setup(Dictionary<string, Dictionary<string, string>> dicTableObj)
    {
        Dictionary<string, string> tableObj = null;
        foreach (KeyValuePair<string, Dictionary<string, string>> pair in dicTableObj)
        {
            tableObj = pair.Value;
            WeaponData tableData = new WeaponData();
            tableData.id = int.Parse(tableObj[FIELD_ID]);
            tableData.name = tableObj[FIELD_NAME];
            tableData.limitLv = int.Parse(tableObj[FIELD_LIMITLV]);
            tableData.maxlevel = int.Parse(tableObj[FIELD_MAXLV]);
            tableData.star = int.Parse(tableObj[FIELD_STAR]);
            // Category, element and both skill types are parsed by case-sensitive member name or
            // by numeric string; an unknown name throws ArgumentException.
            tableData.category = (WeaponCategory)Enum.Parse(typeof(WeaponCategory), tableObj[FIELD_CATEGORY]);
            tableData.element = (ZalvanoElement)Enum.Parse(typeof(ZalvanoElement), tableObj[FIELD_ELEMENT]);
            // The sheet writes decimals with a point, read with the invariant culture whatever the
            // device culture.
            tableData.atkMod = float.Parse(tableObj[FIELD_ATKMOD], CultureInfo.InvariantCulture);
            tableData.spMod = float.Parse(tableObj[FIELD_SPMOD], CultureInfo.InvariantCulture);
            tableData.skill1name = tableObj[FIELD_SKILL1NAME];
            tableData.skill1des = tableObj[FIELD_SKILL1DES];
            tableData.skill1icon = tableObj[FIELD_SKILL1ICON];
            tableData.skill1type = (WeaponSkillType)Enum.Parse(typeof(WeaponSkillType), tableObj[FIELD_SKILL1TYPE]);
			tableData.skill1value = float.Parse(tableObj[FIELD_SKILL1VALUE], CultureInfo.InvariantCulture);
            tableData.skill2name = tableObj[FIELD_SKILL2NAME];
            tableData.skill2des = tableObj[FIELD_SKILL2DES];
            tableData.skill2icon = tableObj[FIELD_SKILL2ICON];
            tableData.skill2type = (WeaponSkillType)Enum.Parse(typeof(WeaponSkillType), tableObj[FIELD_SKILL2TYPE]);
            tableData.skill2value = float.Parse(tableObj[FIELD_SKILL2VALUE], CultureInfo.InvariantCulture);
            tableData.icon = tableObj[FIELD_ICON];
            // The evolution requirements are stored as read, a required weapon id plus three
            // material item ids with their counts, with no check against other tables here.
            tableData.limitWeaponId = int.Parse(tableObj[FIELD_LIMITWEAPONID]);
            tableData.limitItemId1 = int.Parse(tableObj[FIELD_LIMITITEMID1]);
            tableData.count1 = int.Parse(tableObj[FIELD_COUNT1]);
            tableData.limitItemId2 = int.Parse(tableObj[FIELD_LIMITITEMID2]);
            tableData.count2 = int.Parse(tableObj[FIELD_COUNT2]);
            tableData.limitItemId3 = int.Parse(tableObj[FIELD_LIMITITEMID3]);
            tableData.count3 = int.Parse(tableObj[FIELD_COUNT3]);
            // A fresh list per row, so rows never share a drop group list.
            tableData.undoDropGroupId = new List<int>();
            // Example: "3;7;12" splits into three parts and becomes [3, 7, 12]. An empty cell
            // splits into one empty string, which int.Parse rejects, so the column needs at least
            // one number; a trailing semicolon fails the same way.
            string[] undoDropGroupIds = tableObj[FIELD_UNDODROPGROUP_ID].Split(';');
            for (int i = 0; i < undoDropGroupIds.Length; ++i)
            {
                tableData.undoDropGroupId.Add(int.Parse(undoDropGroupIds[i]));
            }
            // Bonus attack is an integer column, unlike the float modifiers above.
            tableData.bonusAtk = int.Parse(tableObj[FIELD_BONUSATK]);
            // A repeated id keeps only the last row, so the logged count is the number of distinct
            // ids.
            dicTableData[tableData.id] = tableData;
        }
        Debug.Log("Setup: WeaponTable dicTableData.Count=" + dicTableData.Count);
    }
}

// 數值表 數據
public class WeaponStatTable : TableBase
{
    private const string FIELD_LEVEL = "level";             // 等級
    private const string FIELD_ATK = "atk";                 // 武器攻擊力
    private const string FIELD_SP = "sp";                   // 武器速度
    
    public const string TABLE_NAME = "weapon_stat";
    /// <summary>
    /// Rows carry no weapon id; entries differ only by level.
    /// </summary>
    public Dictionary<int, WeaponStatData> dicTableData = new Dictionary<int, WeaponStatData>();

    public override void Setup(Dictionary<string, Dictionary<string, string>> dicTableObj)
    {
        Dictionary<string, string> tableObj = null;
        foreach (KeyValuePair<string, Dictionary<string, string>> pair in dicTableObj)
        {
            tableObj = pair.Value;
            WeaponStatData tableData = new WeaponStatData();
            // Level is both a field and the key, so a repeated level keeps only the last row.
            tableData.level = int.Parse(tableObj[FIELD_LEVEL]);
            // Attack and speed here are whole numbers, unlike the decimal modifiers in
            // WeaponTable.
            tableData.atk = int.Parse(tableObj[FIELD_ATK]);
            tableData.sp = int.Parse(tableObj[FIELD_SP]);
            dicTableData[tableData.level] = tableData;
        }
        Debug.Log("Setup: WeaponStatTable dicTableData.Count=" + dicTableData.Count);
    }
}
