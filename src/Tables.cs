/*
 * Defines the row type for items and the table that fills it. ItemTable.Setup turns each row of
 * raw string fields into an ItemData and indexes it by its parsed id field, ignoring the outer row
 * key.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ItemData
{
    public int id;
    public string name;
    public int star;
    public ItemCategory category;
    public string icon;
    public int value;
    public string des;
}

// 數值表 數據
public class ItemTable : TableBase
{
    private const string FIELD_ID = "id";
    private const string FIELD_NAME = "name";
    private const string FIELD_STAR = "star";               // 物品星級 (決定了獲取時的顯示框底色)
    private const string FIELD_CATEGORY = "category";       // 物品分類
    private const string FIELD_ICON = "icon";               // 圖示名稱
    private const string FIELD_VALUE = "value";             // 價值
    private const string FIELD_DES = "des";                 //描述

    public const string TABLE_NAME = "item";

    public Dictionary<int, ItemData> dicTableData = new Dictionary<int, ItemData>();
    public override void Setup(Dictionary<string, Dictionary<string, string>> dicTableObj)
    {
        Dictionary<string, string> tableObj = null;
        foreach (KeyValuePair<string, Dictionary<string, string>> pair in dicTableObj)
        {
            tableObj = pair.Value;
            ItemData tableData = new ItemData();
            // A missing column throws KeyNotFoundException and a non-numeric value throws
            // FormatException, aborting the whole setup.
            tableData.id = int.Parse(tableObj[FIELD_ID]);
            tableData.name = tableObj[FIELD_NAME];
            tableData.star = int.Parse(tableObj[FIELD_STAR]);
            // Enum.Parse matches the member name case-sensitively and also accepts a numeric
            // string.
            tableData.category = (ItemCategory)Enum.Parse(typeof(ItemCategory), tableObj[FIELD_CATEGORY]);
            tableData.icon = tableObj[FIELD_ICON];
            tableData.value = int.Parse(tableObj[FIELD_VALUE]);
            tableData.des = tableObj[FIELD_DES];

            // A later row with the same id replaces the earlier one, so the logged count can be
            // smaller than the number of rows.
            dicTableData[tableData.id] = tableData;
        }
        Debug.LogFormat("Setup: ItemTable dicTableData.Count={0}", dicTableData.Count);
    }
}
