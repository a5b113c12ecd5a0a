/*
 * Loads realm rows into a dictionary by id and into a list. Each row holds a realm name, boss name
 * and prefab, star, starWeight, level, time, area id, sp and three reward slots. The reward slots
 * are stored as parallel arrays, so index i of types, ids and itemNames describes the same reward.
 * GetRealmDataList returns every realm of one star value from the list.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Globalization;

//處理領域(魔王討伐) Table: realm.tsv

public class RealmTable : TableBase
{
    private const string FIELD_ID = "id";
    private const string FIELD_REALM_NAME = "realmName";
    private const string FIELD_BOSS_NAME = "bossName";
    private const string FIELD_BOSS_PREFAB = "bossPrefab";
    private const string FIELD_STAR = "star";
    private const string FIELD_STAR_WEIGHT = "starWeight";
    private const string FIELD_LEVEL = "level";
    private const string FIELD_TIME = "time";
    private const string FIELD_AREA_ID = "areaId";
    private const string FIELD_SP = "sp";
    private const string FIELD_TYPE_1 = "type1";
    private const string FIELD_ID_1 = "id1";
    private const string FIELD_ITEM_NAME_1 = "itemName1";
    private const string FIELD_TYPE_2 = "type2";
    private const string FIELD_ID_2 = "id2";
    private const string FIELD_ITEM_NAME_2 = "itemName2";
    private const string FIELD_TYPE_3 = "type3";
    private const string FIELD_ID_3 = "id3";
    private const string FIELD_ITEM_NAME_3 = "itemName3";
    public const string TABLE_NAME = "realm";

    // 主體資料
    public Dictionary<int, RealmData> dicTableData = new Dictionary<int, RealmData>();
    public List<RealmData> listTableData = new List<RealmData>();


    public RealmTable()
    {
    }

    /// <summary> 安裝Table資料 </summary>
    public override void Setup(Dictionary<string, Dictionary<string, string>> dicTableObj)
    {
        foreach (KeyValuePair<string, Dictionary<string, string>> kvp in dicTableObj)
        {
            Dictionary<string, string> data = kvp.Value;

            RealmData item = new RealmData();
            // These arrays are sized for exactly three slots, matching columns type1 to type3, id1
            // to id3 and itemName1 to itemName3.
            item.types = new DropgroupType[3];
            item.ids = new int[3];
            item.itemNames = new string[3];
            item.id = int.Parse(data[FIELD_ID]);
            item.realmName = data[FIELD_REALM_NAME];
            item.bossName = data[FIELD_BOSS_NAME];
            item.bossPrefab = data[FIELD_BOSS_PREFAB];
            item.star = int.Parse(data[FIELD_STAR]);
            item.starWeight = int.Parse(data[FIELD_STAR_WEIGHT]);
            item.level = int.Parse(data[FIELD_LEVEL]);
            // The time column is parsed as a double with the invariant culture (point decimals).
            item.time = double.Parse(data[FIELD_TIME], CultureInfo.InvariantCulture);
            item.areaId = int.Parse(data[FIELD_AREA_ID]);
            item.sp = int.Parse(data[FIELD_SP]);
            // Each type cell must name a DropgroupType member or give its number; otherwise
            // Enum.Parse throws and the setup stops.
            item.types[0] = (DropgroupType)System.Enum.Parse(typeof(DropgroupType), data[FIELD_TYPE_1]);
            item.types[1] = (DropgroupType)System.Enum.Parse(typeof(DropgroupType), data[FIELD_TYPE_2]);
            item.types[2] = (DropgroupType)System.Enum.Parse(typeof(DropgroupType), data[FIELD_TYPE_3]);
            item.ids[0] = int.Parse(data[FIELD_ID_1]);
            item.ids[1] = int.Parse(data[FIELD_ID_2]);
            item.ids[2] = int.Parse(data[FIELD_ID_3]);
            item.itemNames[0] = data[FIELD_ITEM_NAME_1];
            item.itemNames[1] = data[FIELD_ITEM_NAME_2];
            item.itemNames[2] = data[FIELD_ITEM_NAME_3];

            // A repeated id replaces the dictionary entry, but both rows stay in the list, so
            // GetRealmDataList can return both.
            dicTableData[item.id] = item;
            listTableData.Add(item);
        }

        Debug.Log("Setup: RealmTable dicTableData.Count=" + this.dicTableData.Count);
    }


    // 搜尋固定星數中所有資料
    public List<RealmData> GetRealmDataList(int p_star)
    {
        // Returns an empty list, not null, when no realm has this star value; the order follows
        // Setup's insertion order.
        return listTableData.FindAll(x => x.star == p_star);
    }
}
