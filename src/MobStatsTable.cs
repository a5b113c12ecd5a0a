/*
 * Parses mob_stats rows of hp, exp, sp, sp_num and atk into MobStatsData and stores them only in a
 * dictionary keyed by level. Lookups are therefore by exact level, and no ordered list is kept.
 */
using System.Collections.Generic;
using UnityEngine;

//處理怪物基礎數值 Table: mob_stats.tsv

public class MobStatsTable : TableBase
{
	private const string FIELD_LEVEL = "level";
	private const string FIELD_HP = "hp";
	private const string FIELD_EXP = "exp";
	private const string FIELD_SP = "sp";
	private const string FIELD_SP_NUM = "sp_num";
	private const string FIELD_ATK = "atk";

	public const string TABLE_NAME = "mob_stats";


	// 主體資料
	public Dictionary<int, MobStatsData> dicTableData = new Dictionary<int, MobStatsData>();


	public MobStatsTable()
	{
	}




	/// <summary> 安裝Table資料 </summary>
	public override void Setup(Dictionary<string, Dictionary<string, string>> dicTableObj)
	{
		foreach (KeyValuePair<string, Dictionary<string, string>> kvp in dicTableObj)
		{
			Dictionary<string, string> data = kvp.Value;


			MobStatsData item = new MobStatsData();
			item.level = int.Parse(data[FIELD_LEVEL]);
			item.hp = int.Parse(data[FIELD_HP]);
			item.exp = int.Parse(data[FIELD_EXP]);
			item.sp = int.Parse(data[FIELD_SP]);
			item.sp_num = int.Parse(data[FIELD_SP_NUM]);
			item.atk = int.Parse(data[FIELD_ATK]);
			
			// A repeated level overwrites the earlier row; a level missing from the table has no
			// entry at all.
			dicTableData[item.level] = item;

		}   //foreach

		Debug.Log("Setup: MobStatsTable dicTableData.Count=" + this.dicTableData.Count);
	}


}   // class
