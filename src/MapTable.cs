/*
 * Turns the rows of the map table into MapData records, stored both by mapid and in row order, and
 * filters them by difficulty tab. HomeTopUI uses GetLastMapDataByDifficulty to find which map's
 * clear bit marks a difficulty as finished.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using MovementEffects;

/// <summary>
/// MapTable.cs
/// </summary>
public class MapTable : TableBase
{
    #region CSV Setting (插入CSV欄位名稱和Table名稱)、

    private const string FIELD_MAP_ID = "mapid";		// map.csv欄位：int, Arena_id
    private const string FIELD_NAME = "name";		// map.csv欄位：string, 場景名稱
    private const string FIELD_LEVEL_MIN = "levelMin";		// map.csv欄位：int
    private const string FIELD_LEVEL_MAX = "levelMax";		// map.csv欄位：int
    private const string FIELD_TAB = "tab";		// map.csv欄位：enum
    private const string FIELD_REQ_MAP_ID = "reqMapId";		// map.csv欄位：int
    private const string FIELD_AREA_ID = "areaid";		// map.csv欄位：int
    private const string FIELD_BANNER = "banner";
    private const string FIELD_CLEAR_CHANGE_BG = "clearChangeBg";
    private const string FIELD_ITEM_ID_1 = "itemid1";		// map.csv欄位：int
    private const string FIELD_ITEM_ID_2 = "itemid2";		// map.csv欄位：int
    private const string FIELD_ITEM_ID_3 = "itemid3";		// map.csv欄位：int
    private const string FIELD_ITEM_ID_4 = "itemid4";		// map.csv欄位：int
    private const string FIELD_ITEM_ID_5 = "itemid5";		// map.csv欄位：int

    // 讀取的Table名稱
    public const string TABLE_NAME = "map";
    #endregion

    /// <summary>
    /// Keyed by mapid; a duplicate mapid keeps the later row here, while listTableData keeps both
    /// rows.
    /// </summary>
    public Dictionary<int, MapData> dicTableData = new Dictionary<int, MapData>();
    public List<MapData> listTableData = new List<MapData>();
    
    /// <summary>
    /// 解析表格資料
    /// </summary>
    /// <param name="dicTableObj">字典資料格式：Dictionary[行編號][欄位名稱] = 值</param>
    public override void Setup(Dictionary<string, Dictionary<string, string>> dicTableObj)
    {
        foreach (KeyValuePair<string, Dictionary<string, string>> item in dicTableObj)
        {
            Dictionary<string, string> tempData = item.Value;

            MapData tempMapData = new MapData();
            // The five item columns are stored in order in itemids, at indexes 0 to 4.
            tempMapData.itemids = new int[5];
            tempMapData.mapid = int.Parse(tempData[FIELD_MAP_ID]);
            tempMapData.name = tempData[FIELD_NAME];
            tempMapData.levelMin = int.Parse(tempData[FIELD_LEVEL_MIN]);
            tempMapData.levelMax = int.Parse(tempData[FIELD_LEVEL_MAX]);
            // Enum.Parse is case-sensitive and throws ArgumentException for a name not in
            // GameDifficulty; a numeric string is also accepted.
            tempMapData.tab = (GameDifficulty)Enum.Parse(typeof(GameDifficulty), tempData[FIELD_TAB]);
            tempMapData.reqMapId = int.Parse(tempData[FIELD_REQ_MAP_ID]);
            tempMapData.areaid = int.Parse(tempData[FIELD_AREA_ID]);
            tempMapData.banner = tempData[FIELD_BANNER];
            tempMapData.clearChangeBg = tempData[FIELD_CLEAR_CHANGE_BG];
            tempMapData.itemids[0] = int.Parse(tempData[FIELD_ITEM_ID_1]);
            tempMapData.itemids[1] = int.Parse(tempData[FIELD_ITEM_ID_2]);
            tempMapData.itemids[2] = int.Parse(tempData[FIELD_ITEM_ID_3]);
            tempMapData.itemids[3] = int.Parse(tempData[FIELD_ITEM_ID_4]);
            tempMapData.itemids[4] = int.Parse(tempData[FIELD_ITEM_ID_5]);
            dicTableData[tempMapData.mapid] = tempMapData;
            listTableData.Add(tempMapData);
        }

        Debug.LogFormat("Setup: MapTable dicTableData.Count={0}", dicTableData.Count);
    }

    /// <summary>
    /// Returns a new list of the maps on this difficulty tab, in row order.
    /// </summary>
    public List<MapData> GetMapDataList(GameDifficulty gameDifficulty)
    {
        return listTableData.FindAll(x => x.tab == gameDifficulty);
    }

    /// <summary>
    /// Returns the last row of this difficulty in table order, which may not be the highest mapid.
    /// With no rows for the difficulty, the index -1 throws ArgumentOutOfRangeException.
    /// </summary>
    public MapData GetLastMapDataByDifficulty(GameDifficulty gameDifficulty)
    {
        List<MapData> mapList = listTableData.FindAll(x => x.tab == gameDifficulty);
        return mapList[mapList.Count - 1];
    }
}

/// <summary>
/// One map row as parsed by MapTable.Setup.
/// </summary>
public class MapData
{
    public int mapid; //map id
    public string name; //名稱
    public int levelMin; //開放關卡
    public int levelMax; //開放玩家等級
    public GameDifficulty tab; //場景難度
    public int reqMapId; //上一關 id
    public int areaid; //區域 id
    public string banner; //場景橫幅圖片名稱
    public string clearChangeBg; //通關後背景更換名稱
    public int[] itemids; //場景獎勵
}
