/*
 * Parses partner_collect rows into PartnerCollectData objects keyed by id and returns them by id.
 * Setup must run first. GetPartnerCollectData returns null for an unknown id instead of throwing.
 */
using System.Collections.Generic;
using System.Linq;

public class PartnerCollectTable : TableBase
{
    #region table field name
    private const string FIELD_ID = "id";
    private const string FIELD_NAME = "name";
    private const string FIELD_RANK = "rank";
    private const string FIELD_VALUE = "value";
    private const string FIELD_REWARDVIOLET = "rewardViolet";
    #endregion

    public const string TABLE_NAME = "partner_collect";
    public Dictionary<int, PartnerCollectData> dicTableData = new Dictionary<int, PartnerCollectData>();

    public override void Setup(Dictionary<string, Dictionary<string, string>> dicTableObj)
    {
        foreach (var kv in dicTableObj)
        {
            var dicRow = kv.Value;
            var tempData = new PartnerCollectData();
            tempData.id = int.Parse(dicRow[FIELD_ID]);
            tempData.name = dicRow[FIELD_NAME];
            tempData.rank = int.Parse(dicRow[FIELD_RANK]);
            tempData.value = int.Parse(dicRow[FIELD_VALUE]);
            tempData.rewardViolet = int.Parse(dicRow[FIELD_REWARDVIOLET]);

            // A later row with the same id replaces the earlier one.
            dicTableData[tempData.id] = tempData;
        }
        UnityEngine.Debug.LogFormat("Setup: PartnerRankupTable dicTableData.Count={0}", dicTableData.Count);
    }

    // ----------------------------------------------------------------------- public method

    public PartnerCollectData GetPartnerCollectData(int id)
    {
        PartnerCollectData rtnData = null;

        // TryGetValue leaves rtnData null when the id is missing, so null is returned.
        dicTableData.TryGetValue(id, out rtnData);
        return rtnData;
    }
}
