/*
 * Loads chapter rows into ChapterData records, converting the numeric and tab fields from strings,
 * and keeps them both by id and in load order. GetChapterDataList then filters that ordered list
 * by visibility and tab.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


public class ChapterData
{
	public int id;
	public string title;
	public string name;
	public int order;
	public int visible;
	public ChapterTable.Tab tab;
	public string unlockText;
	public string banner;
	public string chara;
}

public class ChapterTable : TableBase
{
	public enum Tab
	{
		main,
		sub,
	}

	private const string FIELD_ID 			= "id";
	private const string FIELD_TITLE 		= "title";
	private const string FIELD_NAME			= "name";
	private const string FIELD_ORDER		= "order";
	private const string FIELD_VISIBLE		= "visible";
	private const string FIELD_TAB			= "tab";
	private const string FIELD_UNLOCK_TEXT	= "unlockText";
	private const string FIELD_BANNER		= "banner";
	private const string FIELD_CHARA		= "chara";

	public const string TABLE_NAME = "chapter";
	
	/// <summary>
	/// Both collections grow on every Setup call. A repeated id replaces the dictionary entry, but
	/// the list keeps every row.
	/// </summary>
	public Dictionary<int, ChapterData> dicTableData = new Dictionary<int, ChapterData>();
	public List<ChapterData> listTableData = new List<ChapterData>(); 
	
	public ChapterTable()
	{
	}

	/// <summary>
	/// The outer key is ignored, and each row's own id field sets the dictionary key. int.Parse and
	/// Enum.Parse throw on malformed text, and the tab must be spelled exactly as main or sub.
	/// </summary>
	public override void Setup(Dictionary<string, Dictionary<string, string>> dicTableObj)
	{
		foreach(KeyValuePair<string, Dictionary<string, string>> kvp in dicTableObj)
		{
			Dictionary<string, string> rowData = kvp.Value;
			
			ChapterData data = new ChapterData();
			data.id				= int.Parse(rowData[FIELD_ID]);
			data.title			= rowData[FIELD_TITLE];
			data.name			= rowData[FIELD_NAME];
			data.order			= int.Parse(rowData[FIELD_ORDER]);
			data.visible		= int.Parse(rowData[FIELD_VISIBLE]);
			data.tab			= (Tab)Enum.Parse(typeof(Tab), rowData[FIELD_TAB]);
			data.unlockText		= rowData[FIELD_UNLOCK_TEXT];
			data.banner			= rowData[FIELD_BANNER];
			data.chara			= rowData[FIELD_CHARA];

			dicTableData[data.id]	= data;
			listTableData.Add(data);
		}
		
		Debug.LogFormat("Setup: Chapter dicTableData.Count={0}", dicTableData.Count);
	}



	/// <summary>
	/// Returns a new list in load order holding rows whose visible value is exactly 1 and whose tab
	/// matches, so any other visible value hides a chapter.
	/// </summary>
	public List<ChapterData> GetChapterDataList(Tab p_tab){
		return listTableData.FindAll(x => (x.visible == 1 && x.tab == p_tab));
	}
	
}
