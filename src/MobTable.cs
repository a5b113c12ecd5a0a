/*
 * Parses mob rows into MobData and keeps them only in a dictionary keyed by mobid. Each row yields
 * two semicolon-separated drop-group id lists, float stat modifiers and enum-valued element and
 * hpbar columns.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Globalization;

public class MobTable : TableBase
{
	private const string FIELD_MOBID = "mobid";
	private const string FIELD_MOBNAME = "mobname";
	private const string FIELD_MODEL = "model";
	private const string FIELD_DROPGROUPID = "dropGroupId";
	private const string FIELD_DROPGROUPID_FIRST = "dropGroupIdFirst";
	private const string FIELD_HP_MOD = "hpMod";
	private const string FIELD_ATK_MOD = "atkMod";
	private const string FIELD_DEF_MOD = "defMod";
	private const string FIELD_SDEF_MOD = "sdefMod";
	private const string FIELD_SP_MOD = "spMod";
	private const string FIELD_SPNUM_MOD = "spNumMod";
	private const string FIELD_ASPD = "aspd";
	private const string FIELD_ELEMENT = "element";
	private const string FIELD_HPBAR = "hpbar";
	private const string FIELD_HPBARNUM = "hpbarNum";

	public const string TABLE_NAME = "mob";   //目前沒有其他地方共通使用, 定義在此方便用


	// 主體資料
	public Dictionary<int, MobData> dicTableData = new Dictionary<int, MobData>();

	public MobTable()
    {
	}



	/// <summary> 安裝Table資料 </summary>
	public override void Setup(Dictionary<string, Dictionary<string, string>> dicTableObj)
	{
		foreach (KeyValuePair<string, Dictionary<string, string>> kvp in dicTableObj)
		{
			Dictionary<string, string> data = kvp.Value;

			MobData item = new MobData();
			item.mobid = int.Parse(data[FIELD_MOBID]);
			item.mobname = data[FIELD_MOBNAME];
			item.model = data[FIELD_MODEL];
			// A cell such as "101;102" becomes [101, 102]. An empty cell splits into one empty
			// string, which int.Parse rejects, so each row needs at least one id.
			string[] arrayDropGroupId = data[FIELD_DROPGROUPID].Split(';');
			item.dropGroupId = new int[arrayDropGroupId.Length];
			for (int i = 0; i < arrayDropGroupId.Length; i++)
			{
				item.dropGroupId[i] = int.Parse(arrayDropGroupId[i]);
			}
			// The same variable is reused for the first-drop list, which is parsed the same way.
			arrayDropGroupId = data[FIELD_DROPGROUPID_FIRST].Split(';');
			item.dropGroupIdFirst = new int[arrayDropGroupId.Length];
			for (int i = 0; i < arrayDropGroupId.Length; i++)
			{
				item.dropGroupIdFirst[i] = int.Parse(arrayDropGroupId[i]);
			}
			// The table writes decimals with a point ("1.5"), read the same whatever the device locale.
			item.hpMod = float.Parse(data[FIELD_HP_MOD], CultureInfo.InvariantCulture);
			item.atkMod = float.Parse(data[FIELD_ATK_MOD], CultureInfo.InvariantCulture);
			item.defMod = float.Parse(data[FIELD_DEF_MOD], CultureInfo.InvariantCulture);
			item.sdefMod = float.Parse(data[FIELD_SDEF_MOD], CultureInfo.InvariantCulture);
			item.spMod = float.Parse(data[FIELD_SP_MOD], CultureInfo.InvariantCulture);
			// spNumMod is read as an integer, unlike the float modifiers around it.
			item.spNumMod = int.Parse(data[FIELD_SPNUM_MOD]);
			item.aspd = float.Parse(data[FIELD_ASPD], CultureInfo.InvariantCulture);
			// The element and hpbar cells must name a member of their enum (case-sensitive) or
			// give its number; anything else throws.
			item.element = (ZalvanoElement)System.Enum.Parse(typeof(ZalvanoElement), data[FIELD_ELEMENT]);
			item.hpbar = (MobHpBarType)System.Enum.Parse(typeof(MobHpBarType), data[FIELD_HPBAR]);
			item.hpbarNum = int.Parse(data[FIELD_HPBARNUM]);

			// A repeated mobid replaces the earlier row.
			dicTableData[item.mobid] = item;
		}   //foreach

		Debug.Log("Setup: MobTable dicTableData.Count=" + this.dicTableData.Count);
	}




}   // class
