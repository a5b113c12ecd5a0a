/*
 * Turns each row of the area table into an AreaData and keeps it both in a dictionary keyed by
 * areaid and in a list in the order Setup reads the rows. Setup must run before any query. The
 * queries either filter the list by mapid or compare an area with the one numbered just before it
 * to find where a map begins. Setup does not clear either collection, so a second call appends
 * every row to the list again.
 */
using System.Collections.Generic;
using UnityEngine;

public class AreaTable : TableBase
{
	private const string FIELD_AREAID = "areaid";
	private const string FIELD_MAPID = "mapid";
	private const string FIELD_MAPNAME = "mapname";
	private const string FIELD_AREANAME = "areaname";
	private const string FIELD_CATEGORY = "category";
	private const string FIELD_MINLV = "minLv";
	private const string FIELD_MAXLV = "maxLv";
	private const string FIELD_WAVE = "wave";
	private const string FIELD_MOBGROUP = "mobgroup";
	private const string FIELD_DIALOG_BEFORE = "dialog_category_before";
	private const string FIELD_DIALOG_AFTER = "dialog_category_after";
	private const string FIELD_BACKGROUND = "background";
	private const string FIELD_BGMNAME = "bgmName";

	public const string TABLE_NAME = "area";	//目前沒有其他地方共通使用, 定義在此方便用


	// 主體資料
	public Dictionary<int, AreaData> dicTableData = new Dictionary<int, AreaData>();
	public List<AreaData> listTableData = new List<AreaData>();


	public AreaTable()
    {
	}




	/// <summary> 安裝Table資料 </summary>
	public override void Setup(Dictionary<string, Dictionary<string, string>> dicTableObj)
    {
		foreach (KeyValuePair<string, Dictionary<string, string>> kvp in dicTableObj)
		{
			Dictionary<string, string> data = kvp.Value;


			AreaData item = new AreaData();
			// Every column is required: a missing key throws KeyNotFoundException and a
			// non-numeric cell makes int.Parse throw, which stops the whole setup.
			item.areaid = int.Parse(data[FIELD_AREAID]);
			item.mapid = int.Parse(data[FIELD_MAPID]);
			item.mapname = data[FIELD_MAPNAME];
			item.areaname = data[FIELD_AREANAME];
			// The category cell must be an AreaCategory member name (case-sensitive) or its
			// number, or Enum.Parse throws.
			item.category = (AreaCategory)System.Enum.Parse(typeof(AreaCategory), data[FIELD_CATEGORY]);
			item.minLv = int.Parse(data[FIELD_MINLV]);
			item.maxLv = int.Parse(data[FIELD_MAXLV]);
			item.wave = int.Parse(data[FIELD_WAVE]);
			item.mobgroup = int.Parse(data[FIELD_MOBGROUP]);
			item.dialog_category_before = data[FIELD_DIALOG_BEFORE];
			item.dialog_category_after = data[FIELD_DIALOG_AFTER];
			item.background = data[FIELD_BACKGROUND];
			item.bgmName = data[FIELD_BGMNAME];

			// A repeated areaid overwrites the dictionary entry, while the list keeps both rows.
			dicTableData[item.areaid] = item;
			listTableData.Add(item);


		}   //foreach

		Debug.LogFormat("Setup: AreaTable dicTableData.Count={0}", this.dicTableData.Count);
	}


	// 找出指定Map有幾個Area
	public List<AreaData> GetAreaList(int mapid)
	{
		return listTableData.FindAll(x => x.mapid == mapid);
    }

	// 是否為地圖的第一個 AreaGroup
	public bool IsFirstAreaInMap(int areaid)
    {
		if (areaid == 1)
		{
			return true;
		}


		AreaData areaNow = null;
		this.dicTableData.TryGetValue(areaid, out areaNow);

		AreaData areaBefore = null;
		// This check relies on the areas of one map being numbered consecutively. With area 5 on
		// map 1 and area 6 on map 2, area 6 counts as first because its mapid differs from area
		// 5's. If either id is absent from the table, the result is false.
		this.dicTableData.TryGetValue(areaid - 1, out areaBefore);


		if ((areaNow != null) && (areaBefore != null))
		{
			if (areaNow.mapid != areaBefore.mapid)
            {
				return true;
			}
		}


		return false;
	}


	/// <summary> 輸入mapid, 回傳該地圖的Area數量 </summary>
	public int GetAreaGroupNum(int mapid)
    {
		List<AreaData> returnList = listTableData.FindAll(x => x.mapid == mapid);

		// Counts the same matches GetAreaList returns, without handing back the list.
		return returnList.Count;
	}

	/// <summary> 輸入mapid, 回傳該地圖的第一個 Area ID</summary>
	public int GetFirstAreaGroupAreaID(int mapid)
    {
		// The first match is the earliest in list order, so the answer depends on the order Setup
		// added the rows.
		List<AreaData> returnList = listTableData.FindAll(x => x.mapid == mapid);

		if (returnList.Count > 0 && returnList[0] != null)
        {
			return returnList[0].areaid;
		}

		// A result of 0 together with this error means no loaded area has the given mapid.
		Debug.LogError("GetFirstAreaGroupAreaID: can't find mapid=" + mapid);
		return 0;
	}

}   // class
