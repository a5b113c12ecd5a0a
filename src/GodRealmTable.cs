/*
 * Parses the god realm rows into GodRealmData objects and serves lookups by tab or by id. Setup
 * reads every column of every row with direct key access, int.Parse and Enum.Parse. A missing
 * column throws KeyNotFoundException and a malformed value throws a parse exception, which stops
 * the load. Each row is stored in a dictionary keyed by id and also in a list that keeps row order
 * for filtering by tab.
 */
using System.Collections.Generic;
using LitJson;
using UnityEngine;

public class GodRealmTable : TableBase
{
    /// <summary>
    /// Chooses which player clear mask FieldOfGodUI tests against reqId.
    /// </summary>
    public enum ReqType
    {
        godRealmId,       // 해당 보스 ID
        mapId,            // 메인(random) 스테이지 ID
    }

    /// <summary>
    /// Also selects the banner outline group and the difficulty caption.
    /// </summary>
    public enum Difficulty
    {
        easy,           //쉬움
        normal,         //보통
        hard,           //어려움
        nightmare,      //악몽
        fairyqueen,     //최강자
    }

    public const string TABLE_NAME = "godRealm";

    const string FIELD_ID = "id";
    const string FIELD_NAME = "name";
    const string FIELD_TITLE = "title";
    const string FIELD_TAB = "tab";

    const string FIELD_REQ_TYPE = "reqType";
    const string FIELD_REQ_ID = "reqId";

    const string FIELD_AREA_ID = "areaid";

    const string FIELD_DIFFICULTY = "difficulty";
    const string FIELD_BP_COST = "bpCost";
    const string FIELD_STAR = "star";

    const string FIELD_BG = "bg";
    const string FIELD_CHARA = "chara";
    const string FIELD_BOSS_PREFAB = "bossPrefab";




    /// <summary>
    /// Three reward slots, each made of a DropgroupType column and an id column that GodRealmUI
    /// resolves in the weapon or item table.
    /// </summary>
    const string FIELD_SP = "sp";
    const string FIELD_TYPE_1 = "type1";
    const string FIELD_ID_1 = "id1";
    const string FIELD_TYPE_2 = "type2";
    const string FIELD_ID_2 = "id2";
    const string FIELD_TYPE_3 = "type3";
    const string FIELD_ID_3 = "id3";

    public Dictionary<int, GodRealmData> dicTableData = new Dictionary<int, GodRealmData>();
    public List<GodRealmData> listTableData = new List<GodRealmData>();

    public override void Setup(Dictionary<string, Dictionary<string, string>> dicTableObj)
    {
        foreach (var pair in dicTableObj)
        {
            var row = pair.Value;

            GodRealmData data = new GodRealmData();
            data.types = new DropgroupType[3];
            data.ids = new int[3];

            data.id = int.Parse(row[FIELD_ID]);
            data.name = row[FIELD_NAME];
            data.title = row[FIELD_TITLE];
            data.tab = (GodRealmTab)System.Enum.Parse(typeof(GodRealmTab), row[FIELD_TAB]);
            data.reqType = (ReqType)System.Enum.Parse(typeof(ReqType), row[FIELD_REQ_TYPE]);
            data.reqId = int.Parse(row[FIELD_REQ_ID]);
            data.areaId = int.Parse(row[FIELD_AREA_ID]);
            data.difficulty = (Difficulty)System.Enum.Parse(typeof(Difficulty), row[FIELD_DIFFICULTY]);
            data.bpCost = int.Parse(row[FIELD_BP_COST]);
            data.star = int.Parse(row[FIELD_STAR]);
            data.bg = row[FIELD_BG];
            data.chara = row[FIELD_CHARA];
            data.bossPrefab = row[FIELD_BOSS_PREFAB];
            data.sp = int.Parse(row[FIELD_SP]);
            data.types[0] = (DropgroupType)System.Enum.Parse(typeof(DropgroupType), row[FIELD_TYPE_1]);
            data.types[1] = (DropgroupType)System.Enum.Parse(typeof(DropgroupType), row[FIELD_TYPE_2]);
            data.types[2] = (DropgroupType)System.Enum.Parse(typeof(DropgroupType), row[FIELD_TYPE_3]);
            data.ids[0] = int.Parse(row[FIELD_ID_1]);
            data.ids[1] = int.Parse(row[FIELD_ID_2]);
            data.ids[2] = int.Parse(row[FIELD_ID_3]);

            // A repeated id replaces the dictionary entry, while the list keeps both rows.
            dicTableData[data.id] = data;
            this.listTableData.Add(data);
        }

        Debug.Log("Setup: MapTable dicTableData.Count=" + dicTableData.Count);
    }

    public List<GodRealmData> GetGodRealmDataList(GodRealmTab tab)
    {
        // Returns a new list in row order, which is empty when no row has that tab.
        return listTableData.FindAll(x => x.tab == tab);
    }

    public GodRealmData GetRequestData(int id)
    {
        // Throws KeyNotFoundException when the id is absent.
        return dicTableData[id];
    }

}

public class GodRealmData
{
    public int id;
    public string name;
    public string title;
    public GodRealmTab tab;

    public GodRealmTable.ReqType reqType;
    public int reqId;

    public int areaId;

    public GodRealmTable.Difficulty difficulty;
    public int bpCost;
    public int star;

    public string bg;
    public string chara;
    public string bossPrefab;

    public int sp;

    /// <summary>
    /// Always length 3 after Setup, filled from type1 to type3 and id1 to id3.
    /// </summary>
    public DropgroupType[] types;
    public int[] ids;

}
