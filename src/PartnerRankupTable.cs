/*
 * Parses partner_rankup rows, one per rank, into PartnerRankupData keyed by rank. It answers
 * per-star lookups of card count and attack. Each row has five card-count columns and five attack
 * columns, one per star from 1 to 5, and both getters pick a column with a switch on star. Setup
 * must run first. An unknown rank throws KeyNotFoundException, and a star outside 1 to 5 returns
 * -1.
 */
using System.Collections.Generic;
using System.Linq;

public class PartnerRankupTable : TableBase
{
    #region table field name
    private const string FIELD_RANK = "rank";
    private const string FIELD_CARDSTAR_1 = "card_star1";
    private const string FIELD_CARDSTAR_2 = "card_star2";
    private const string FIELD_CARDSTAR_3 = "card_star3";
    private const string FIELD_CARDSTAR_4 = "card_star4";
    private const string FIELD_CARDSTAR_5 = "card_star5";
    private const string FIELD_ATKSTAR_1 = "atk_star1";
    private const string FIELD_ATKSTAR_2 = "atk_star2";
    private const string FIELD_ATKSTAR_3 = "atk_star3";
    private const string FIELD_ATKSTAR_4 = "atk_star4";
    private const string FIELD_ATKSTAR_5 = "atk_star5";
    #endregion

    public const string TABLE_NAME = "partner_rankup";
    public Dictionary<int, PartnerRankupData> dicTableData = new Dictionary<int, PartnerRankupData>();

    public override void Setup(Dictionary<string, Dictionary<string, string>> dicTableObj)
    {
        foreach (var kv in dicTableObj)
        {
            var dicRow = kv.Value;
            var tempData = new PartnerRankupData();
            tempData.rank = int.Parse(dicRow[FIELD_RANK]);
            tempData.card_star1 = int.Parse(dicRow[FIELD_CARDSTAR_1]);
            tempData.card_star2 = int.Parse(dicRow[FIELD_CARDSTAR_2]);
            tempData.card_star3 = int.Parse(dicRow[FIELD_CARDSTAR_3]);
            tempData.card_star4 = int.Parse(dicRow[FIELD_CARDSTAR_4]);
            tempData.card_star5 = int.Parse(dicRow[FIELD_CARDSTAR_5]);
            tempData.atk_star1 = int.Parse(dicRow[FIELD_ATKSTAR_1]);
            tempData.atk_star2 = int.Parse(dicRow[FIELD_ATKSTAR_2]);
            tempData.atk_star3 = int.Parse(dicRow[FIELD_ATKSTAR_3]);
            tempData.atk_star4 = int.Parse(dicRow[FIELD_ATKSTAR_4]);
            tempData.atk_star5 = int.Parse(dicRow[FIELD_ATKSTAR_5]);

            // A later row with the same rank replaces the earlier one.
            dicTableData[tempData.rank] = tempData;
        }
        UnityEngine.Debug.LogFormat("Setup: PartnerRankupTable dicTableData.Count={0}", dicTableData.Count);
    }

    // ----------------------------------------------------------------------- public method

    public int GetRankupCardCount(int rank, int star)
    {
        // The indexer throws KeyNotFoundException for a rank with no row, unlike the TryGetValue
        // lookups in the other tables.
        var partnerRankupData = dicTableData[rank];
        switch(star)
        {
            case 1: return partnerRankupData.card_star1;
            case 2: return partnerRankupData.card_star2;
            case 3: return partnerRankupData.card_star3;
            case 4: return partnerRankupData.card_star4;
            case 5: return partnerRankupData.card_star5;
        }
        // Reached for any star outside 1 to 5, such as 0 or 6. Callers must treat -1 as no value.
        return -1;
    }

    public int GetPartnerAtk(int rank, int star)
    {
        // Same rule as above: a rank with no row throws here.
        var partnerRankupData = dicTableData[rank];
        switch(star)
        {
            case 1: return partnerRankupData.atk_star1;
            case 2: return partnerRankupData.atk_star2;
            case 3: return partnerRankupData.atk_star3;
            case 4: return partnerRankupData.atk_star4;
            case 5: return partnerRankupData.atk_star5;
        }
        // Returned for a star outside 1 to 5, as in GetRankupCardCount.
        return -1;
    }
}
