/*
 * Parses raw dialog rows, keyed by row and then by field name, into DialogData records grouped by
 * category. Rows whose category is "TEST" are skipped, and each kept row is appended to its
 * category's list in the input's enumeration order.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

public class DialogTable : TableBase
{
    private const string FIELD_ID = "id";
    private const string FIELD_CATEGORY = "category";
    private const string FIELD_TYPE = "type";
    private const string FIELD_NOTE = "note";
    private const string FIELD_VALUE0 = "value0";
    private const string FIELD_VALUE1 = "value1";
    private const string FIELD_VALUE2 = "value2";
    private const string FIELD_VALUE3 = "value3";
    private const string FIELD_VALUE4 = "value4";
    private const string FIELD_VALUE5 = "value5";

    private const string FIELD_TEST = "TEST";

    public const string TABLE_NAME = "dialog";

    public Dictionary<String, List<DialogData>> dicTableData = new Dictionary<String, List<DialogData>>();

    /// <summary>
    /// Every row must hold all ten field keys, or the indexer throws KeyNotFoundException; results
    /// add to what is already in dicTableData, so a second call appends the rows again.
    /// </summary>
    public override void Setup(Dictionary<string, Dictionary<string, string>> dicTableObj)
    {
        foreach (KeyValuePair<string, Dictionary<string, string>> kvPair in dicTableObj)
        {
            Dictionary<string, string> dicFieldValue = kvPair.Value;

            if (dicFieldValue[FIELD_CATEGORY] == FIELD_TEST)
                continue;

            DialogData data = new DialogData();
            data.id = dicFieldValue[FIELD_ID];
            data.category = dicFieldValue[FIELD_CATEGORY];
            data.type = dicFieldValue[FIELD_TYPE];
            data.note = dicFieldValue[FIELD_NOTE];
            data.value0 = dicFieldValue[FIELD_VALUE0];
            data.value1 = dicFieldValue[FIELD_VALUE1];
            data.value2 = dicFieldValue[FIELD_VALUE2];
            data.value3 = dicFieldValue[FIELD_VALUE3];
            data.value4 = dicFieldValue[FIELD_VALUE4];
            data.value5 = dicFieldValue[FIELD_VALUE5];

            // A category's list is created on its first row, so rows in categories a, b, a give
            // lists of two and one.
            if (!dicTableData.ContainsKey(data.category))
            {
                dicTableData.Add(data.category, new List<DialogData>());
            }
            dicTableData[data.category].Add(data);
        }
        // The logged count is of categories, not rows.
        Debug.LogFormat("Setup: DialogTable dicTableData.Count={0}", dicTableData.Count);
    }
}

public class DialogData
{
    public string id;
    public string category;
    public string type;
    public string note;
    public string value0;
    public string value1;
    public string value2;
    public string value3;
    public string value4;
    public string value5;
}
