/*
 * Loads drop-group rows into a dictionary keyed by row id and into a list, then rolls drops from
 * them. Rows that share a dropGroupId form one group, and the first row's category decides how
 * that group is rolled. GetDropgroupDataListByDropGroupId calls GetDropgroup once per requested id
 * and adds at most one row per group to the result, in request order. Unity's Random drives every
 * roll, so results differ between calls.
 */
using System.Collections.Generic;
using UnityEngine;

//處理掉落群組資料 Table: dropgroup.tsv

public class DropgroupTable : TableBase
{
	private const string FIELD_ID = "id";
	private const string FIELD_DROPGROUPID = "dropGroupId";
	private const string FIELD_TYPE = "type";
	private const string FIELD_ITEMID = "itemId";
	private const string FIELD_COUNT = "count";
	private const string FIELD_CATEGORY = "category";
	private const string FIELD_VALUE = "value";
	public const string TABLE_NAME = "dropgroup";


	// 主體資料
	public Dictionary<int, DropgroupData> dicTableData = new Dictionary<int, DropgroupData>();
	public List<DropgroupData> listTableData = new List<DropgroupData>();


	public DropgroupTable()
	{
	}




	/// <summary> 安裝Table資料 </summary>
	public override void Setup(Dictionary<string, Dictionary<string, string>> dicTableObj)
	{
		foreach (KeyValuePair<string, Dictionary<string, string>> kvp in dicTableObj)
		{
			Dictionary<string, string> data = kvp.Value;


			DropgroupData item = new DropgroupData();
			item.id = int.Parse(data[FIELD_ID]);
			item.dropGroupId = int.Parse(data[FIELD_DROPGROUPID]);
			item.type = (DropgroupType)System.Enum.Parse(typeof(DropgroupType), data[FIELD_TYPE]);
			item.itemId = int.Parse(data[FIELD_ITEMID]);
			item.count = int.Parse(data[FIELD_COUNT]);
			item.category = (DropgroupCategory)System.Enum.Parse(typeof(DropgroupCategory), data[FIELD_CATEGORY]);
			item.value = int.Parse(data[FIELD_VALUE]);

			// Keyed by row id, not by dropGroupId; the several rows of one group are found by
			// scanning the list.
			dicTableData[item.id] = item;
			listTableData.Add(item);

		}   //foreach

		Debug.LogFormat("Setup: DropgroupTable dicTableData.Count={0}", this.dicTableData.Count);
	}


	// 搜尋Dropgroup中一筆資料
	public DropgroupData GetDropgroupData(int dropGroupId)
	{
		// Returns the group's first row in list order, or null when no row matches.
		return listTableData.Find(data => data.dropGroupId == dropGroupId);
	}


	// 搜尋Dropgroup中某個dropGroupId所有的資料
	public List<DropgroupData> GetDropgroup(int dropGroupId)
	{
		return listTableData.FindAll(data => data.dropGroupId == dropGroupId);
	}


	// 輸入Dropgroup陣列，返回按dropgroup機率了簡的資料陣列
	public List<DropgroupData> GetDropgroupDataListByDropGroupId(int[] arrayDropGroupId, float partnerCardDrop = 1.0f)
	{
		List<DropgroupData> returnList = new List<DropgroupData>();

		foreach (int dropGroupId in arrayDropGroupId)
		{
			List<DropgroupData> groupList = GetDropgroup(dropGroupId);
			if (groupList.Count == 0)
			{
				// An unknown group is logged and skipped, so the result can be shorter than the
				// input array.
				Debug.LogError("can't find DropgroupData, dropGroupId=" + dropGroupId);
				continue;
			}


			// Only the first row's category is read, so that one category governs every row of the
			// group.
			switch (groupList[0].category)
			{
				case DropgroupCategory.weight:
					int probability = 0;    //機率，如果有三筆資料，[0] 表示第一筆的資料機率，[3]表示第二筆的資料機率，以此類推。

					int total_weight = 0;
					foreach (DropgroupData data in groupList)
					{
						total_weight += data.value;
					}

					// Example: values 3, 5 and 2 give a total of 10 and a roll from 1 to 10. A
					// roll of 4 passes the first row (running sum 3) and picks the second (running
					// sum 8). If no running sum reaches the roll, nothing is added for this group.
					int randomPercent = UnityEngine.Random.Range(1, total_weight + 1); //1, 2, ... , total_weight 其中之一

					foreach (DropgroupData data in groupList)
					{
						probability += data.value;
						if (probability >= randomPercent)
						{
							returnList.Add(data);
							break;
						}
					}


					break;

				case DropgroupCategory.chances:
					// The value is read in hundredths of a percent, and only the group's first row
					// can drop. For example, value 250 gives 2.5, so a roll from 0 to 100 at or
					// below 2.5 adds the row, roughly a 2.5% chance.
					float percent = (float)(groupList[0].value) / 100;
					float randomChance = UnityEngine.Random.Range(0f, 100f); //0~100.0
					if (randomChance <= percent)
					{
						returnList.Add(groupList[0]);
					}

					break;

				case DropgroupCategory.cardChances:
					float cardPercent = (float)(groupList[0].value) / 100;
					float randomCardChance = UnityEngine.Random.Range(0f, 100f); //0~100.0

					// The multiplier scales the threshold after the conversion: value 250 with
					// partnerCardDrop 2 compares the roll against 5.0.
					cardPercent *= partnerCardDrop;	//要考慮夥伴卡的掉落機率

					if (randomCardChance <= cardPercent)
					{
						returnList.Add(groupList[0]);
					}

					break;

				default:
					Debug.LogError("list[0].category=" + groupList[0].category);
					break;
			}




		}   //foreach

		return returnList;
	}


}   // class
