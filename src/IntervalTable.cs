/*
 * Loads interval rows into a dictionary by id and into a list. Each row covers an inclusive range
 * of area ids and holds a base count, a weight and five star values. GetIntervalList finds every
 * interval whose range contains a given area, and GetRandomCount turns an interval's base count
 * into a randomized one. Both need Setup to have run first.
 */
using System.Collections.Generic;
using UnityEngine;

public class IntervalTable : TableBase
{
    private const string FIELD_ID = "id";
    private const string FIELD_NAME = "name";
    private const string FIELD_MIN_AREA_ID = "minAreaId";
    private const string FIELD_MAX_AREA_ID = "maxAreaId";
    private const string FIELD_INTERVAL_WEIGHT = "intervalWeight";
    private const string FIELD_COUNT = "count";
    private const string FIELD_STAR_1 = "star1";
    private const string FIELD_STAR_2 = "star2";
    private const string FIELD_STAR_3 = "star3";
    private const string FIELD_STAR_4 = "star4";
    private const string FIELD_STAR_5 = "star5";
    public const string TABLE_NAME = "interval";

    /// <summary>
    /// Lower and upper multipliers for GetRandomCount; Unity's float Random.Range can return either
    /// end.
    /// </summary>
    private float[] countRate = new float[] { 0.8f, 1.21f };

    // 主體資料
    public Dictionary<int, IntervalData> dicTableData = new Dictionary<int, IntervalData>();
    public List<IntervalData> listTableData = new List<IntervalData>();


    public IntervalTable()
    {
    }

    /// <summary> 安裝Table資料 </summary>
    public override void Setup(Dictionary<string, Dictionary<string, string>> dicTableObj)
    {
        foreach (KeyValuePair<string, Dictionary<string, string>> kvp in dicTableObj)
        {
            Dictionary<string, string> data = kvp.Value;


            IntervalData item = new IntervalData();
            // star[0] to star[4] hold columns star1 to star5 in that order.
            item.star = new int[5];
            item.id = int.Parse(data[FIELD_ID]);
            item.name = data[FIELD_NAME];
            item.minAreaId = int.Parse(data[FIELD_MIN_AREA_ID]);
            item.maxAreaId = int.Parse(data[FIELD_MAX_AREA_ID]);
            item.intervalWeight = int.Parse(data[FIELD_INTERVAL_WEIGHT]);
            item.count = int.Parse(data[FIELD_COUNT]);
            item.star[0] = int.Parse(data[FIELD_STAR_1]);
            item.star[1] = int.Parse(data[FIELD_STAR_2]);
            item.star[2] = int.Parse(data[FIELD_STAR_3]);
            item.star[3] = int.Parse(data[FIELD_STAR_4]);
            item.star[4] = int.Parse(data[FIELD_STAR_5]);

            dicTableData[item.id] = item;
            listTableData.Add(item);

        }   //foreach

        Debug.Log("Setup: IntervalTable dicTableData.Count=" + this.dicTableData.Count);
    }

    public int GetRandomCount(int id)
    {
        // The cast truncates toward zero: a count of 10 times a factor between 0.8 and 1.21 gives
        // 8 up to 12 (12.1 truncated). An id that was never loaded throws KeyNotFoundException.
        return (int)(dicTableData[id].count * UnityEngine.Random.Range(countRate[0], countRate[1]));
    }

    /// <summary> 查詢包含此areaId的所有Interval資料。如果查詢不到返回空的List </summary>
    public List<IntervalData> GetIntervalList(int areaId)
    {
        // Both bounds are inclusive and ranges may overlap, so one area can match several
        // intervals; no match gives an empty list.
        return listTableData.FindAll(x => x.minAreaId <= areaId && x.maxAreaId >= areaId);
    }

}   // class
