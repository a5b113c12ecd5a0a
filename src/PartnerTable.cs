/*
 * Parses partner rows into PartnerData objects and keeps each in a dictionary keyed by cardid and
 * in a list in input order. It returns the visible ones on request. Setup must run before
 * GetVisablePartnerData, which filters the list. The element and both skill-type columns go
 * through Enum.Parse. The float columns use the invariant culture, so decimal points read the same
 * under any device locale. A missing column or bad value throws out of Setup, and rows parsed
 * before it stay in both collections.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;

public class PartnerTable : TableBase
{
    #region table field name
    private const string FIELD_CARDID = "cardid";
    private const string FIELD_NAME = "name";
    private const string FIELD_MODEL = "model";
    private const string FIELD_ICON = "icon";
    private const string FIELD_STAR = "star";
    private const string FIELD_ELEMENT = "element";
    private const string FIELD_ATKMOD = "atkmod";
    private const string FIELD_ATKPEN = "atkpen";
    private const string FIELD_SKILLNAME_1 = "skill1name";
    private const string FIELD_SKILLDES_1 = "skill1des";
    private const string FIELD_SKILLICON_1 = "skill1icon";
    private const string FIELD_SKILLTYPE_1 = "skill1type";
    private const string FIELD_SKILLVALUE_1 = "skill1value";
    private const string FIELD_SKILLGETRANK_1 = "skill1getrank";
    private const string FIELD_SKILLNAME_2 = "skill2name";
    private const string FIELD_SKILLDES_2 = "skill2des";
    private const string FIELD_SKILLICON_2 = "skill2icon";
    private const string FIELD_SKILLTYPE_2 = "skill2type";
    private const string FIELD_SKILLVALUE_2 = "skill2value";
    private const string FIELD_SKILLGETRANK_2 = "skill2getrank";
    private const string FIELD_VISABLE = "visible";
    private const string FIELD_ORDER = "order";
    private const string FIELD_SOURCE_DES = "sourceDes";
    private const string FIELD_TACHIE = "tachie";
    #endregion

    public const string TABLE_NAME = "partner";
    public Dictionary<int, PartnerData> dicTableData = new Dictionary<int, PartnerData>();
    public List<PartnerData> listTableData = new List<PartnerData>();

    public override void Setup(Dictionary<string, Dictionary<string, string>> dicTableObj)
    {
        foreach (var kv in dicTableObj)
        {
            var dicRow = kv.Value;
            var tempData = new PartnerData();
            tempData.cardid = int.Parse(dicRow[FIELD_CARDID]);
            tempData.name = dicRow[FIELD_NAME];
            tempData.model = dicRow[FIELD_MODEL];
            tempData.icon = dicRow[FIELD_ICON];
            tempData.star = int.Parse(dicRow[FIELD_STAR]);
            // Enum.Parse takes a case-sensitive member name or a number. A number that matches no
            // defined member still parses.
            tempData.element = (ZalvanoElement)Enum.Parse(typeof(ZalvanoElement), dicRow[FIELD_ELEMENT]);
            // "1.5" reads as 1.5 even on a locale that writes decimals with a comma.
            tempData.atkmod = float.Parse(dicRow[FIELD_ATKMOD], CultureInfo.InvariantCulture);
            tempData.atkpen = float.Parse(dicRow[FIELD_ATKPEN], CultureInfo.InvariantCulture);
            tempData.skill1name = dicRow[FIELD_SKILLNAME_1];
            tempData.skill1des = dicRow[FIELD_SKILLDES_1];
            tempData.skill1icon = dicRow[FIELD_SKILLICON_1];
            // Both skill slots go through the same enum parse, so a bad value in either column
            // aborts the load.
            tempData.skill1type = (PartnerSkillType)Enum.Parse(typeof(PartnerSkillType), dicRow[FIELD_SKILLTYPE_1]);
            tempData.skill1value = float.Parse(dicRow[FIELD_SKILLVALUE_1], CultureInfo.InvariantCulture);
            tempData.skill1getrank = int.Parse(dicRow[FIELD_SKILLGETRANK_1]);
            tempData.skill2name = dicRow[FIELD_SKILLNAME_2];
            tempData.skill2des = dicRow[FIELD_SKILLDES_2];
            tempData.skill2icon = dicRow[FIELD_SKILLICON_2];
            tempData.skill2type = (PartnerSkillType)Enum.Parse(typeof(PartnerSkillType), dicRow[FIELD_SKILLTYPE_2]);
            tempData.skill2value = float.Parse(dicRow[FIELD_SKILLVALUE_2], CultureInfo.InvariantCulture);
            tempData.skill2getrank = int.Parse(dicRow[FIELD_SKILLGETRANK_2]);
            tempData.visible = int.Parse(dicRow[FIELD_VISABLE]);
            tempData.order = int.Parse(dicRow[FIELD_ORDER]);
            tempData.sourceDes = dicRow[FIELD_SOURCE_DES];
            tempData.tachie = dicRow[FIELD_TACHIE];
			
            // A duplicate cardid replaces the dictionary entry, but the list keeps both rows, so
            // both can come back from GetVisablePartnerData.
            dicTableData[tempData.cardid] = tempData;
            listTableData.Add(tempData);
        }
        UnityEngine.Debug.LogFormat("Setup: PartnerTable dicTableData.Count={0}", dicTableData.Count);
    }

    public List<PartnerData> GetVisablePartnerData()
    {
        // Only visible == 1 counts; 0, 2 and any other value are left out. Returns a new list in
        // input order, empty if none match.
        return listTableData.FindAll(x => x.visible == 1);
    }
}
