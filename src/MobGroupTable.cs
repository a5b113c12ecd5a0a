/*
 * Loads mob_group rows into a dictionary by row id and into a list; each row ties a mob id and a
 * weight to a mobgroup number. Queries scan the list for one mobgroup and either return every row
 * or pick one row at random, with chances proportional to weight.
 */
using System.Collections.Generic;
using UnityEngine;

public class MobGroupTable : TableBase
{
	private const string FIELD_ID = "id";
	private const string FIELD_MOBGROUP = "mobgroup";
	private const string FIELD_MOBID = "mobid";
	private const string FIELD_WEIGHT = "weight";

	public const string TABLE_NAME = "mob_group";   //目前沒有其他地方共通使用, 定義在此方便用


	// 主體資料
	public Dictionary<int, MobGroupData> dicTableData = new Dictionary<int, MobGroupData>();
	public List<MobGroupData> listTableData = new List<MobGroupData>();


	public MobGroupTable()
    {
	}




	/// <summary> 安裝Table資料 </summary>
	public override void Setup(Dictionary<string, Dictionary<string, string>> dicTableObj)
	{
		foreach (KeyValuePair<string, Dictionary<string, string>> kvp in dicTableObj)
		{
			Dictionary<string, string> data = kvp.Value;

			MobGroupData item = new MobGroupData();
			item.id = int.Parse(data[FIELD_ID]);
			item.mobgroup = int.Parse(data[FIELD_MOBGROUP]);
			item.mobid = int.Parse(data[FIELD_MOBID]);
			item.weight = int.Parse(data[FIELD_WEIGHT]);

			dicTableData[item.id] = item;
			listTableData.Add(item);
		}   //foreach

		Debug.Log("Setup: MobGroupTable dicTableData.Count=" + this.dicTableData.Count);
	}



	/// <summary> 查詢mob_group table，返回此mobgroup全部的sql資料。如果查詢不到，返回空的List </summary>
	public List<MobGroupData> GetAllMobGroupData(int mobgroup)
	{
		return listTableData.FindAll(x => x.mobgroup == mobgroup);
	}




	/// <summary> 查詢mob_group table，返回此mobgroup的隨機式某一筆mobgroup。如果查詢不到，返回null </summary>
	public MobGroupData GetRandomMobGroupData(int mobgroup)
	{
		// Each row's chance is its weight divided by the group's total weight, whatever its
		// position in the list.
		List<MobGroupData> selectList = listTableData.FindAll(x => x.mobgroup == mobgroup);
		if (selectList.Count == 0)
        {
			Debug.LogError("GetRandomMobGroupData: mob_group table can't find data, mobgroup=" + mobgroup);
			return null;
		}

		int probability = 0;    //機率，如果有三筆怪物，[0] 表示第一怪物機率，[3]表示第二怪物機率，以此類推。

		int total_weight = 0;
		foreach (MobGroupData data in selectList)
		{
			total_weight += data.weight;
		}


		// Example: weights 1 and 3 give a roll from 1 to 4. A roll of 1 returns the first row and
		// 2 to 4 return the second, so the chances are 25% and 75%.
		int randomPercent = UnityEngine.Random.Range(1, total_weight + 1); //1, 2, ... , total_weight 其中之一
		foreach (MobGroupData data in selectList)
        {
			probability += data.weight;
			if (probability >= randomPercent)
			{
				return data;
			}
		}

		// This is reached only when no running sum reaches the roll, for example when every weight
		// in the group is zero.
		Debug.LogError("GetRandomMobGroupData: can't get random MobGroupData by weight, randomPercent=" + randomPercent + ", probability=" + probability);
		return null;
	}


}   // class
