/*
 * Turns the raw "shop_violet" rows into ShopVioletData objects keyed by their id column.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using System;
using System.Collections.Generic;
using UnityEngine;

public class ShopVioletTable : TableBase
{
	private const string FIELD_ID = "id";

	private const string FIELD_NAME = "name";

	private const string FIELD_DESCRIPTION = "description";

	private const string FIELD_VIOLET = "violet";

	private const string FIELD_SKIP_ADS = "skipAds";

	private const string FIELD_TAG = "tag";

	public const string TABLE_NAME = "shop_violet";

	public Dictionary<string, ShopVioletData> dicTableData = new Dictionary<string, ShopVioletData>();

	/// <summary>
	/// Each row needs all six columns. The violet value must parse as an int, skipAds as a bool,
	/// and tag as a ShopVioletDataTag member name, or the call throws. A repeated id keeps the last
	/// row read.
	/// </summary>
	public override void Setup(Dictionary<string, Dictionary<string, string>> dicTableObj)
	{
		foreach (KeyValuePair<string, Dictionary<string, string>> item in dicTableObj)
		{
			Dictionary<string, string> value = item.Value;
			ShopVioletData shopVioletData = new ShopVioletData();
			shopVioletData.id = value["id"];
			shopVioletData.name = value["name"];
			shopVioletData.description = value["description"];
			shopVioletData.violet = int.Parse(value["violet"]);
			shopVioletData.skipAds = bool.Parse(value["skipAds"]);
			shopVioletData.tag = (ShopVioletDataTag)Enum.Parse(typeof(ShopVioletDataTag), value["tag"]);
			dicTableData[shopVioletData.id] = shopVioletData;
		}
		Debug.LogFormat("Setup: ShopVioletTable dicTableData.Count={0}", dicTableData.Count);
	}
}
