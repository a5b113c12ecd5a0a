/*
 * Turns the loaded localization rows into LocalizationData objects, one field per language column,
 * stored by their id column.
 */
using System.Collections.Generic;
using UnityEngine;

// Table: localization
public class LocalizationData
{
	public string id;
	public string chinese_tw;
	public string chinese_cn;
	public string japanese;
	public string english;
}

/// <summary>
/// Holds the text rows, keyed by text id.
/// </summary>
public class LocalizationTable : TableBase
{
	private const string FIELD_ID = "id";
	private const string FIELD_CHINESE_TW = "chinese_tw";
	private const string FIELD_CHINESE_CN = "chinese_cn";
	private const string FIELD_JAPANESE = "japanese";
	private const string FIELD_ENGLISH = "english";

	public const string TABLE_NAME = "localization";

	public Dictionary<string, LocalizationData> dicTableData = new Dictionary<string, LocalizationData>();

	public override void Setup(Dictionary<string, Dictionary<string, string>> dicTableObj)
	{
		foreach (KeyValuePair<string, Dictionary<string, string>> kvp in dicTableObj)
		{
			Dictionary<string, string> data = kvp.Value;

			LocalizationData item = new LocalizationData();
			// Every row must have all five columns; a missing one makes the indexer throw
			// KeyNotFoundException.
			item.id = data[FIELD_ID];
			item.chinese_tw = data[FIELD_CHINESE_TW];
			item.chinese_cn = data[FIELD_CHINESE_CN];
			item.japanese = data[FIELD_JAPANESE];
			item.english = data[FIELD_ENGLISH];

			// The key comes from the id column, not kvp.Key. A repeated id replaces the earlier
			// row, so the logged Count is the number of distinct ids.
			dicTableData[item.id] = item;
		}

		Debug.LogFormat("Setup: LocalizationTable dicTableData.Count={0}", this.dicTableData.Count);
	}
}
