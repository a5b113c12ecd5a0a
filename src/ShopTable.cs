/*
 * Turns the raw "shop" rows, which are string fields keyed by column name, into ShopData objects
 * keyed by id. It also returns them as lists sorted by ascending order, either all of them or only
 * the visible store products.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;

public class ShopTable : TableBase
{
	private const string FIELD_ID = "id";

	private const string FIELD_ORDER = "order";

	private const string FIELD_VISABLE = "visable";

	private const string FIELD_BANNER = "banner";

	private const string FIELD_PRODUCTTYPE = "productType";

	private const string FIELD_SP = "sp";

	private const string FIELD_VIOLET = "violet";

	private const string FIELD_ITEM_0 = "item_0";

	private const string FIELD_PARTNER_0 = "partner_0";

	private const string FIELD_WEAPON_0 = "weapon_0";

	public const string TABLE_NAME = "shop";

	public const string ID_VIOLET = "violet";

	public const string ID_COST_VIOLET = "costViolet";

	public const string PREFIX_SHOPID = "com.pridefen.eternalsenia2";

	public Dictionary<string, ShopData> dicTableData = new Dictionary<string, ShopData>();

	/// <summary>
	/// Every row must have all ten columns. A missing key, or a value that int.Parse, bool.Parse or
	/// Enum.Parse rejects, throws and ends the loop. The outer keys are ignored, and a row whose id
	/// repeats an earlier one replaces it.
	/// </summary>
	public override void Setup(Dictionary<string, Dictionary<string, string>> dicTableObj)
	{
		foreach (KeyValuePair<string, Dictionary<string, string>> item in dicTableObj)
		{
			Dictionary<string, string> value = item.Value;
			ShopData shopData = new ShopData();
			shopData.id = value["id"];
			shopData.order = int.Parse(value["order"]);
			shopData.visable = bool.Parse(value["visable"]);
			shopData.banner = value["banner"];
			shopData.productType = (ProductType)Enum.Parse(typeof(ProductType), value["productType"]);
			shopData.sp = int.Parse(value["sp"]);
			shopData.violet = int.Parse(value["violet"]);
			shopData.item_0 = value["item_0"];
			shopData.partner_0 = value["partner_0"];
			shopData.weapon_0 = value["weapon_0"];
			dicTableData[shopData.id] = shopData;
		}
		Debug.LogFormat("Setup: ShopTable dicTableData.Count={0}", dicTableData.Count);
	}

	public List<ShopData> GetAllShopData()
	{
		List<ShopData> shopList = new List<ShopData>();
		foreach (KeyValuePair<string, ShopData> pair in dicTableData)
		{
			shopList.Add(pair.Value);
		}
		// List.Sort is not stable, so rows with equal order values may come back in any relative
		// sequence.
		shopList.Sort((ShopData x, ShopData y) => x.order.CompareTo(y.order));
		return shopList;
	}

	public ShopData GetShopData(string shopID)
	{
		ShopData shopData = null;
		// An unknown id returns null instead of throwing.
		dicTableData.TryGetValue(shopID, out shopData);
		return shopData;
	}

	public List<ShopData> GetAllVisableShopData()
	{
		List<ShopData> shopList = new List<ShopData>();
		foreach (KeyValuePair<string, ShopData> pair in dicTableData)
		{
			ShopData shopData = pair.Value;
			// Only rows that are visible and whose id starts with the store prefix are listed. For
			// example, the "violet" row is left out even when it is visible.
			if (shopData.visable && shopData.id.StartsWith("com.pridefen.eternalsenia2"))
			{
				shopList.Add(shopData);
			}
		}
		shopList.Sort((ShopData x, ShopData y) => x.order.CompareTo(y.order));
		return shopList;
	}
}
