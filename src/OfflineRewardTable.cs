using System.Collections.Generic;
using UnityEngine;

// Table: offline_reward
public class OfflineRewardData
{
	public int id;
	/// <summary>
	/// Lowest partner total ATK of this row's bracket.
	/// </summary>
	public int partnerTotalAtk;
	public int offlineSpLv;
	/// <summary>
	/// SP per offline minute.
	/// </summary>
	public int getSpMin;
	public int getSpCap;
}

/// <summary>
/// Offline SP brackets, looked up by the partners' total ATK.
/// </summary>
public class OfflineRewardTable : TableBase
{
	private const string FIELD_ID = "id";
	private const string FIELD_PARTNER_TOTAL_ATK = "partnerTotalAtk";
	private const string FIELD_OFFLINE_SP_LV = "offlineSpLv";
	private const string FIELD_GET_SP_MIN = "getSpMin";
	private const string FIELD_GET_SP_CAP = "getSpCap";

	public const string TABLE_NAME = "offline_reward";

	public Dictionary<int, OfflineRewardData> dicTableData = new Dictionary<int, OfflineRewardData>();
	public List<OfflineRewardData> listTableData = new List<OfflineRewardData>();

	public override void Setup(Dictionary<string, Dictionary<string, string>> dicTableObj)
	{
		foreach (KeyValuePair<string, Dictionary<string, string>> kvp in dicTableObj)
		{
			Dictionary<string, string> data = kvp.Value;

			OfflineRewardData item = new OfflineRewardData();
			item.id = int.Parse(data[FIELD_ID]);
			item.partnerTotalAtk = int.Parse(data[FIELD_PARTNER_TOTAL_ATK]);
			item.offlineSpLv = int.Parse(data[FIELD_OFFLINE_SP_LV]);
			item.getSpMin = int.Parse(data[FIELD_GET_SP_MIN]);
			item.getSpCap = int.Parse(data[FIELD_GET_SP_CAP]);

			dicTableData[item.id] = item;
			listTableData.Add(item);
		}
		listTableData.Sort((a, b) => a.partnerTotalAtk.CompareTo(b.partnerTotalAtk));

		Debug.LogFormat("Setup: OfflineRewardTable dicTableData.Count={0}", this.dicTableData.Count);
	}

	/// <summary> The row with the highest partnerTotalAtk not above the given ATK, or null. </summary>
	public OfflineRewardData GetOfflineRewardDataByPartnerTotalAtk(int partnerTotalAtk)
	{
		OfflineRewardData returnData = null;
		foreach (OfflineRewardData data in listTableData)
		{
			if (data.partnerTotalAtk > partnerTotalAtk)
			{
				break;
			}
			returnData = data;
		}
		return returnData;
	}
}
