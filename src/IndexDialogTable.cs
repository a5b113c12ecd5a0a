/*
 * Turns the rows of the indexDialog table into IndexDialogData records, stored both by id and in
 * row order. HomeTopUI calls GetSelectDialogDataList to get the lines a character can say once the
 * player has cleared far enough.
 */
using System.Collections.Generic;
using UnityEngine;
using MovementEffects;

/// <summary>
/// IndexDialogTable.cs
/// </summary>
public class IndexDialogTable : TableBase
{
    #region CSV Setting (插入CSV欄位名稱和Table名稱)、

    private const string FIELD_ID = "id";		// indexDialog.csv欄位：int
    private const string FIELD_INDEX_SET_ID = "indexSetId";		// indexDialog.csv欄位：int
    private const string FIELD_REQ_AREA_ID = "reqAreaId";		// indexDialog.csv欄位：int
    private const string FIELD_WEIGHT = "weight";		// indexDialog.csv欄位：int
    private const string FIELD_TEXT = "text";		// indexDialog.csv欄位：string
    private const string FIELD_ANIM_MOUTH_SPEAK = "anim_mouth_speak";
    private const string FIELD_ANIM_MOUTH = "anim_mouth";		// indexDialog.csv欄位：string
    private const string FIELD_ANIM_EYE = "anim_eye";		// indexDialog.csv欄位：string

    // 讀取的Table名稱
    public const string TABLE_NAME = "indexDialog";
    #endregion

    /// <summary>
    /// Keyed by id; a duplicate id keeps the later row here, while listTableData keeps both rows.
    /// </summary>
    public Dictionary<int, IndexDialogData> dicTableData = new Dictionary<int, IndexDialogData>();
    public List<IndexDialogData> listTableData = new List<IndexDialogData>();

    /// <summary>
    /// 解析表格資料
    /// </summary>
    /// <param name="dicTableObj">字典資料格式：Dictionary[行編號][欄位名稱] = 值</param>
    public override void Setup(Dictionary<string, Dictionary<string, string>> dicTableObj)
    {
        // A missing column throws KeyNotFoundException, and a non-numeric value in an int column
        // makes int.Parse throw FormatException.
        foreach (KeyValuePair<string, Dictionary<string, string>> item in dicTableObj)
        {
            Dictionary<string, string> tempData = item.Value;

            IndexDialogData tempIndexDialogData = new IndexDialogData();
            tempIndexDialogData.id = int.Parse(tempData[FIELD_ID]);
            tempIndexDialogData.indexSetId = int.Parse(tempData[FIELD_INDEX_SET_ID]);
            tempIndexDialogData.reqAreaId = int.Parse(tempData[FIELD_REQ_AREA_ID]);
            tempIndexDialogData.weight = int.Parse(tempData[FIELD_WEIGHT]);
            tempIndexDialogData.text = tempData[FIELD_TEXT];
            tempIndexDialogData.anim_mouth_speak = tempData[FIELD_ANIM_MOUTH_SPEAK];
            tempIndexDialogData.anim_mouth = tempData[FIELD_ANIM_MOUTH];
            tempIndexDialogData.anim_eye = tempData[FIELD_ANIM_EYE];
            dicTableData[tempIndexDialogData.id] = tempIndexDialogData;
            listTableData.Add(tempIndexDialogData);
        }

        Debug.LogFormat("Setup: IndexDialog dicTableData.Count={0}", dicTableData.Count);
    }

    /// <summary>
    /// Returns a new list of rows for this index set id whose reqAreaId is at most ClearAreaMaxId,
    /// in row order. It is empty when nothing matches, and HomeTopUI then ignores taps on the
    /// character.
    /// </summary>
    public List<IndexDialogData> GetSelectDialogDataList(int p_indexSetId)
    {
        return listTableData.FindAll(x => x.indexSetId == p_indexSetId && ZalvanoPlayerData.instance.ClearAreaMaxId >= x.reqAreaId);
    }
}
