/*
 * Loads section rows into SectionData records, converting the numeric and requirement-type fields
 * from strings, and keeps them both by id and in load order. GetSectionDataList returns the
 * sections that belong to one chapter.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


public class SectionData
{
	public int id;
	public string dialog;
	public int chapterId;
	public string title;
	public string name;
	public SectionTable.ReqType reqType;
	public int reqId;
	public int reqValue;
	public string unlockText;
}

public class SectionTable : TableBase
{
	public enum ReqType
	{
		read,
		partnerId,
	}
	
	private const string FIELD_ID 			= "id";
	private const string FIELD_DIALOG 		= "dialog";
	private const string FIELD_CHAPTER_ID	= "chapterId";
	private const string FIELD_TITLE 		= "title";
	private const string FIELD_NAME			= "name";
	private const string FIELD_REQ_TYPE		= "reqType";
	private const string FIELD_REQ_ID		= "reqId";
	private const string FIELD_REQ_VALUE	= "reqValue";
	private const string FIELD_UNLOCK_TEXT	= "unlockText";
	
	public const string TABLE_NAME = "section";
	
	/// <summary>
	/// Rows accumulate across Setup calls. A repeated id replaces the dictionary entry, while the
	/// list keeps every row.
	/// </summary>
	public Dictionary<int, SectionData> dicTableData = new Dictionary<int, SectionData>();
	public List<SectionData> listTableData = new List<SectionData>(); 
	
	public SectionTable()
	{
	}

	/// <summary>
	/// Each row's id field, not the outer key, sets the dictionary key. A malformed number, or a
	/// reqType other than read or partnerId, makes parsing throw.
	/// </summary>
	public override void Setup(Dictionary<string, Dictionary<string, string>> dicTableObj)
	{
		foreach(KeyValuePair<string, Dictionary<string, string>> kvp in dicTableObj)
		{
			Dictionary<string, string> rowData = kvp.Value;
			
			SectionData data = new SectionData();
			data.id			= int.Parse(rowData[FIELD_ID]);
			data.dialog		= rowData[FIELD_DIALOG];
			data.chapterId	= int.Parse(rowData[FIELD_CHAPTER_ID]);
			data.title		= rowData[FIELD_TITLE];
			data.name		= rowData[FIELD_NAME];
			data.reqType	= (ReqType)Enum.Parse(typeof(ReqType), rowData[FIELD_REQ_TYPE]);
			data.reqId		= int.Parse(rowData[FIELD_REQ_ID]);
			data.reqValue	= int.Parse(rowData[FIELD_REQ_VALUE]);
			data.unlockText	= rowData[FIELD_UNLOCK_TEXT];

			dicTableData[data.id]	= data;
			listTableData.Add(data);
		}
		
		Debug.LogFormat("Setup: Section dicTableData.Count={0}", dicTableData.Count);
	}

	/// <summary>
	/// Returns a new list in load order; StoryReviewUI reads element 0's reqId as the chapter's
	/// partner.
	/// </summary>
	public List<SectionData> GetSectionDataList(int p_chapterId){
		return listTableData.FindAll(x => (x.chapterId == p_chapterId));
	}

}
