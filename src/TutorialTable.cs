/*
 * Builds TutorialData from tutorial rows, kept both by id and in a list. The arrow cell is
 * converted into the nested ArrowType enum, and two "x;y" cells are converted into Vector2
 * positions.
 */
using System.Collections.Generic;
using UnityEngine;

//處理教學 Table: tutorial.tsv

public class TutorialTable : TableBase
{
	private const string FIELD_ID = "id";
	private const string FIELD_TARGETNAME = "targetname";
	private const string FIELD_ARROW = "arrow";
	private const string FIELD_ARROW_POSTION = "arrowPosition";
	private const string FIELD_Window_POSTION = "windowPosition";
	private const string FIELD_TEXT = "text";


	public const string TABLE_NAME = "tutorial";



	/// <summary>
	/// The arrow cell must be one of these names (case-sensitive) or a numeric value.
	/// </summary>
	public enum ArrowType
	{
		none,
		up,
		down,
		left,
		right,
	}


	// 主體資料
	public Dictionary<int, TutorialData> dicTableData = new Dictionary<int, TutorialData>();
	public List<TutorialData> listTableData = new List<TutorialData>();


	public TutorialTable()
	{
	}


	 


	/// <summary> 安裝Table資料 </summary>
	public override void Setup(Dictionary<string, Dictionary<string, string>> dicTableObj)
	{
		foreach (KeyValuePair<string, Dictionary<string, string>> kvp in dicTableObj)
		{
			Dictionary<string, string> data = kvp.Value;

			TutorialData item = new TutorialData();
			item.id = int.Parse(data[FIELD_ID]);
			item.targetname = data[FIELD_TARGETNAME];
			item.text = data[FIELD_TEXT];
			item.arrow = (ArrowType)System.Enum.Parse(typeof(TutorialTable.ArrowType), data[FIELD_ARROW]);


			string[] arrowPositionCells = data[FIELD_ARROW_POSTION].Split(';');
			// A cell of "120;-40" becomes Vector2(120, -40). Each part goes through int.Parse, so
			// decimals throw, fewer than two parts throw IndexOutOfRangeException, and extra parts
			// are ignored.
			item.arrowPosition = new Vector2(int.Parse(arrowPositionCells[0]), int.Parse(arrowPositionCells[1]));


			string[] windowPositionCells = data[FIELD_Window_POSTION].Split(';');
			item.windowsPosition = new Vector2(int.Parse(windowPositionCells[0]), int.Parse(windowPositionCells[1]));




			// A repeated id replaces the dictionary entry while the list keeps both rows.
			dicTableData[item.id] = item;
			listTableData.Add(item);
		}   //foreach

		Debug.LogFormat("Setup: Chapter dicTableData.Count={0}", this.dicTableData.Count);
	}


}   // class
