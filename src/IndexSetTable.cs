/*
 * Parses indexSet rows into IndexSetData objects and serves them by type, by auto-switch area id,
 * or as the default character or background. Setup reads imageOffset only for character types and
 * bgm only for background types, so each row needs only the column its type uses. GetDataList
 * groups each type with the type numbered one below it, then sorts by order.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Linq;

public class IndexSetTable : TableBase
{
    private const string FIELD_ID = "id";
    private const string FIELD_NAME = "name";
    private const string FIELD_ORDER = "order";
    private const string FIELD_VISIBLE = "visible";
    private const string FIELD_TYPE = "type";
    private const string FIELD_REQ_TYPE = "reqType";
    private const string FIELD_REQ_ID = "reqId";
    private const string FIELD_AUTO_SWITCH_BY_AREA_ID = "autoSwitchByAreaId";
    private const string FIELD_ICON = "icon";
    private const string FIELD_IMAGE = "image";
    private const string FIELD_IMAGE_OFFSET = "imageOffset";
    private const string FIELD_BGM = "bgm";

    /// <summary>
    /// Each default member is numbered one less than its partner member. GetDataList relies on that
    /// numeric layout.
    /// </summary>
    public enum IndexSetType
    {
        defaultChara = 0,
        chara = 1,
        defaultBg = 2,
        background = 3
    }

    public enum ReqType
    {
        partnerId = 0,
        mapId = 1
    }

    public const string TABLE_NAME = "indexSet";
    public Dictionary<int, IndexSetData> dicTableData = new Dictionary<int, IndexSetData>();
    public List<IndexSetData> listTableData = new List<IndexSetData>();

    public override void Setup(Dictionary<string, Dictionary<string, string>> dicTableObj)
    {
        foreach (var kv in dicTableObj)
        {
            var dicRow = kv.Value;
            var tempData = new IndexSetData();
            tempData.id = int.Parse(dicRow[FIELD_ID]);
            tempData.name = dicRow[FIELD_NAME];
            tempData.order = int.Parse(dicRow[FIELD_ORDER]);
            tempData.visible = int.Parse(dicRow[FIELD_VISIBLE]);
            tempData.type = (IndexSetType)Enum.Parse(typeof(IndexSetType), dicRow[FIELD_TYPE]);
            tempData.reqType = (ReqType)Enum.Parse(typeof(ReqType), dicRow[FIELD_REQ_TYPE]);
            tempData.reqId = int.Parse(dicRow[FIELD_REQ_ID]);
            tempData.autoSwitchByAreaId = int.Parse(dicRow[FIELD_AUTO_SWITCH_BY_AREA_ID]);
            tempData.icon = dicRow[FIELD_ICON];
            tempData.image = dicRow[FIELD_IMAGE];
            // Background rows get a zero offset and read bgm. Their imageOffset column is never
            // read.
            if(tempData.type == IndexSetType.background || tempData.type == IndexSetType.defaultBg)
            {
                tempData.imageOffset = Vector2.zero;
                tempData.bgm = dicRow[FIELD_BGM];
            }
            else
            {
                // The offset is read as two integers separated by ';'. For example, "12;-30" gives
                // (12, -30). With fewer than two parts indexing throws, and a non-integer part
                // throws FormatException.
                var imageOffset = dicRow[FIELD_IMAGE_OFFSET].Split(';');
                tempData.imageOffset = new Vector2(int.Parse(imageOffset[0]), int.Parse(imageOffset[1]));
                tempData.bgm = string.Empty;
            }

            dicTableData[tempData.id] = tempData;
            listTableData.Add(tempData);
        }
        Debug.Log("Setup: IndexSetTable dicTableData.Count=" + dicTableData.Count);
    }

    public List<IndexSetData> GetDataList(IndexSetType p_type)
    {
        // Matches the requested type plus the type numbered one below it. chara (1) also returns
        // defaultChara (0), and background (3) also returns defaultBg (2). defaultChara (0)
        // returns only itself, and defaultBg (2) also picks up chara (1).
        var list = listTableData.FindAll(x => x.type == p_type || (int)x.type == (int)p_type - 1);
        // OrderBy is a stable sort, so rows with the same order keep their table order.
        var sortedList = list.OrderBy(x => x.order).ToList();
        return sortedList.ToList();
    }

    public List<IndexSetData> GetAutoSwitchDataList(int nowAreaId)
    {
        // Returns every row whose autoSwitchByAreaId equals the area, or an empty list if none
        // match.
        return listTableData.FindAll(x => x.autoSwitchByAreaId == nowAreaId);
    }

    public IndexSetData GetDefaultChara()
    {
        // Returns the first defaultChara row in input order, or null if there is none.
        return listTableData.Find(x => x.type == IndexSetType.defaultChara);
    }

    public IndexSetData GetDefaultBg()
    {
        return listTableData.Find(x => x.type == IndexSetType.defaultBg);
    }
}
