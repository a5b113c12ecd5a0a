/*
 * Holds the rows of the chest drop table. Setup turns each row of string fields into a ChestData,
 * stores it by id in the dictionary and appends it to the list. The two lookups filter that list
 * by group, and the second also keeps only protected rows. ShopChestUI draws from these filtered
 * lists by weight.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public class ChestData
{
	public int id;
	public int groupId;
	public int rank;
	public bool protect;
	public DropgroupType type;
	public int itemId;
	public string prefab;
	public int count;
	public int weight;
}

public class ChestTable : TableBase
{
	private const string FIELD_ID = "id";
	private const string FIELD_GROUP_ID = "groupId";
	private const string FIELD_RANK = "rank";
	private const string FIELD_PROTECT = "protect";
	private const string FIELD_TYPE = "type";
	private const string FIELD_ITEM_ID = "itemId";
	private const string FIELD_PREFAB = "prefab";
	private const string FIELD_COUNT = "count";
	private const string FIELD_WEIGHT = "weight";

	public const string TABLE_NAME = "chest";

	public Dictionary<int, ChestData> dicTableData = new Dictionary<int, ChestData>();
	public List<ChestData> listTableData = new List<ChestData>();

	/// <summary>
	/// A missing field or an unparsable value throws and stops the load partway. Convert.ToBoolean
	/// accepts only true or false in any letter case, and type must name a DropgroupType member.
	/// </summary>
	public override void Setup(Dictionary<string, Dictionary<string, string>> dicTableObj)
	{
		foreach(KeyValuePair<string, Dictionary<string, string>> pair in dicTableObj)
		{
			Dictionary<string, string> row = pair.Value;

			ChestData chest = new ChestData ();
			chest.id = int.Parse (row [FIELD_ID]);
			chest.groupId = int.Parse (row [FIELD_GROUP_ID]);
			chest.rank = int.Parse (row [FIELD_RANK]);
			chest.protect = Convert.ToBoolean (row [FIELD_PROTECT]);
			chest.type = (DropgroupType)Enum.Parse (typeof(DropgroupType), row [FIELD_TYPE]);
			chest.itemId = int.Parse (row [FIELD_ITEM_ID]);
			chest.prefab = row [FIELD_PREFAB];
			chest.count = int.Parse (row [FIELD_COUNT]);
			chest.weight = int.Parse (row [FIELD_WEIGHT]);

			// A repeated id replaces the earlier dictionary entry, but both rows stay in the list,
			// so group draws still see both.
			dicTableData[chest.id] = chest;
			listTableData.Add (chest);
		}


		Debug.Log ("Setup: ChestTable dicTableData.Count=" + this.dicTableData.Count);

	}

	public List<ChestData> GetChestGroupList(int p_groupId)
	{
		// Builds a new list on each call, which is empty when no row has the group.
		return listTableData.FindAll (x => x.groupId == p_groupId);
	}

	public List<ChestData> GetChestGroupProtectList(int p_groupId)
	{
		// Like GetChestGroupList, but keeps only rows whose protect flag is set.
		return listTableData.FindAll (delegate(ChestData x) {
			return x.groupId == p_groupId && x.protect;
		});
	}
}
