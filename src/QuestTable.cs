/*
 * Loads quest rows into a dictionary by questid and into a list. Each row holds a group, a
 * category, a target with a count, an SP reward and three item/count reward pairs.
 * GetQuestCompleteList collects one group's quests from the list in the order Setup added them.
 */
using System.Collections.Generic;
using UnityEngine;

public class QuestTable : TableBase
{
	private const string FIELD_QUESTID = "questid";
	private const string FIELD_QUESTGROUP = "questGroup";
	private const string FIELD_DES = "des";
	private const string FIELD_CATEGORY = "category";
	private const string FIELD_TARGET = "target";
	private const string FIELD_COUNT = "count";
	private const string FIELD_SP = "SP";
	private const string FIELD_ITEM1 = "Item1";
	private const string FIELD_COUNT1 = "count1";
	private const string FIELD_ITEM2 = "Item2";
	private const string FIELD_COUNT2 = "count2";
	private const string FIELD_ITEM3 = "Item3";
	private const string FIELD_COUNT3 = "count3";

	public const string TABLE_NAME = "quest";	//目前沒有其他地方共通使用, 定義在此方便用


	// 主體資料
	public Dictionary<int, QuestData> dicTableData = new Dictionary<int, QuestData>();
	public List<QuestData> listTableData = new List<QuestData>();


	public QuestTable()
    {
	}




	/// <summary> 安裝Table資料 </summary>
	public override void Setup(Dictionary<string, Dictionary<string, string>> dicTableObj)
    {
		foreach (KeyValuePair<string, Dictionary<string, string>> kvp in dicTableObj)
		{
			Dictionary<string, string> data = kvp.Value;


			QuestData item = new QuestData();
			item.questid = int.Parse(data[FIELD_QUESTID]);
			item.questGroup = int.Parse(data[FIELD_QUESTGROUP]);
			item.des = data[FIELD_DES];
			// Enum.Parse throws unless the cell is a QuestCategory name or number.
			item.category = (QuestCategory)System.Enum.Parse(typeof(QuestCategory), data[FIELD_CATEGORY]);
			item.target = int.Parse(data[FIELD_TARGET]);
			item.count = int.Parse(data[FIELD_COUNT]);
			item.SP = int.Parse(data[FIELD_SP]);
			// Item1 to Item3 pair with count1 to count3.
			item.Item1 = int.Parse(data[FIELD_ITEM1]);
			item.count1 = int.Parse(data[FIELD_COUNT1]);
			item.Item2 = int.Parse(data[FIELD_ITEM2]);
			item.count2 = int.Parse(data[FIELD_COUNT2]);
			item.Item3 = int.Parse(data[FIELD_ITEM3]);
			item.count3 = int.Parse(data[FIELD_COUNT3]);
	
			dicTableData[item.questid] = item;
			listTableData.Add(item);


		}   //foreach

		Debug.LogFormat("Setup: QuestTable dicTableData.Count={0}", this.dicTableData.Count);
	}


	/// <summary> 返回此Group全部任務。如果查詢不到回傳null </summary>
	public List<QuestData> GetQuestCompleteList(int questGroup)
	{
		List<QuestData> returnList = listTableData.FindAll(x => x.questGroup == questGroup);

		// Unlike the list queries of the other tables, an empty result is turned into null, so
		// callers must check for null rather than for an empty list.
		if (returnList.Count == 0)
        {
			return null;
        }

		return returnList;
	}


}   // class
