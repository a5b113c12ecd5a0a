/*
 * Wraps Unity IAP in a singleton that survives scene loads. Start waits for the two shop tables to
 * load one after the other, registers their product ids and starts the store, and OnInitialized
 * keeps the controller that every later call needs. At most one purchase is tracked at a time,
 * held in purchasingProductId and purchaseCallback. ProcessPurchase or OnPurchaseFailed clear that
 * pair before calling back. A request refused before it reaches the store is answered at once
 * through AnswerPurchase.
 */
using System;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using MovementEffects;
using UnityEngine;
using UnityEngine.Purchasing;

/// <summary>
/// In-app purchases. On Start it loads the shop tables and registers their store products: every
/// "shop" row except the Violet-paid ids, typed by its productType, and every "shop_violet" row as
/// a consumable. A purchase answers its callback once, with Success only when the store has paid.
/// AddItem/AddPartner/AddWeapon grant a pack's contents; "0" or an empty cell means none.
/// </summary>
public class IAPManager : MonoBehaviour, IStoreListener
{
	private const string SHOP_ID_VIOLET = "violet";

	private const string SHOP_ID_COST_VIOLET = "costViolet";

	/// <summary>
	/// Set by Awake, or by the instance getter, which creates the object when none exists.
	/// </summary>
	private static IAPManager m_instance = null;

	private IStoreController storeController;

	private string purchasingProductId;

	/// <summary>
	/// A non-null callback marks a purchase as in flight, and InitiatePurchase refuses new ones
	/// while it is set.
	/// </summary>
	private Action<string, Product, ResultCode> purchaseCallback;

	public static IAPManager instance
	{
		get
		{
			if (m_instance == null)
			{
				// AddComponent runs Awake at once, so Awake has already set m_instance to this
				// component before the getter assigns it.
				m_instance = new GameObject("IAPManager").AddComponent<IAPManager>();
			}
			return m_instance;
		}
	}

	public bool IsInitialized
	{
		get
		{
			return storeController != null;
		}
	}

	private void Awake()
	{
		// A second IAPManager destroys its own GameObject and leaves the first in place.
		if (m_instance != null && m_instance != this)
		{
			Debug.LogWarning("IAPManager has been instantiated.");
			Destroy(base.gameObject);
			return;
		}
		DontDestroyOnLoad(base.gameObject);
		m_instance = this;
		base.gameObject.name = "IAPManager";
	}

	private void Start()
	{
		// CancelWith ties the coroutine to this GameObject, so destroying it stops initialization
		// partway.
		Timing.RunCoroutine(MECExtensionMethods.CancelWith(StartInitialize(), base.gameObject));
	}

	private IEnumerator<float> StartInitialize()
	{
		// Each WaitUntilDone pauses until its table has loaded, so both tables are ready before
		// any product is read.
		yield return Timing.WaitUntilDone(Timing.RunCoroutine(TableManager.instance.StartLoadTable<ShopTable>("shop")));
		yield return Timing.WaitUntilDone(Timing.RunCoroutine(TableManager.instance.StartLoadTable<ShopVioletTable>("shop_violet")));
		ConfigurationBuilder builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
		// Each id is registered only once. An id found in both tables keeps its shop productType,
		// and the shop_violet loop skips it because ids.Add returns false.
		HashSet<string> ids = new HashSet<string>();
		ShopTable shopTable = TableManager.instance.GetLoadedTable<ShopTable>("shop");
		if (shopTable != null)
		{
			foreach (ShopData data in shopTable.GetAllShopData())
			{
				if (data.id != SHOP_ID_VIOLET && data.id != SHOP_ID_COST_VIOLET && ids.Add(data.id))
				{
					builder.AddProduct(data.id, data.productType);
				}
			}
		}
		ShopVioletTable shopVioletTable = TableManager.instance.GetLoadedTable<ShopVioletTable>("shop_violet");
		if (shopVioletTable != null)
		{
			foreach (string id in shopVioletTable.dicTableData.Keys)
			{
				if (ids.Add(id))
				{
					builder.AddProduct(id, ProductType.Consumable);
				}
			}
		}
		// The store answers with OnInitialized or OnInitializeFailed, and IsInitialized stays
		// false until OnInitialized stores the controller.
		UnityPurchasing.Initialize(this, builder);
	}

	/// <summary>
	/// The store's products, in the order they were registered; empty before initialization.
	/// </summary>
	public List<Product> GetProductList()
	{
		if (!IsInitialized)
		{
			return new List<Product>();
		}
		return new List<Product>(storeController.products.all);
	}

	public void InitiatePurchase(string productId, Action<string, Product, ResultCode> callback)
	{
		if (!IsInitialized)
		{
			AnswerPurchase(callback, productId, null, ResultCode.NotInitialized);
			return;
		}
		// The pending purchase keeps its callback, and this request is answered with the code
		// mapped from ExistingPurchasePending.
		if (purchaseCallback != null)
		{
			AnswerPurchase(callback, productId, null, ToResultCode(PurchaseFailureReason.ExistingPurchasePending));
			return;
		}
		Product product = storeController.products.WithID(productId);
		if (product == null || !product.availableToPurchase)
		{
			AnswerPurchase(callback, productId, product, ToResultCode(PurchaseFailureReason.ProductUnavailable));
			return;
		}
		// These are stored before the store call because the store reports back through
		// ProcessPurchase or OnPurchaseFailed.
		purchasingProductId = productId;
		purchaseCallback = callback;
		storeController.InitiatePurchase(product);
	}

	/// <summary>
	/// Adds a pack item, written "itemId" or "itemId;count".
	/// </summary>
	public void AddItem(ObscuredString item)
	{
		// For example, "105;3" adds 3 of item 105 and "105" adds 1. A null item becomes "", which
		// ParseId turns into 0, so nothing is added.
		string[] cells = ((string)item ?? string.Empty).Split(';');
		int itemId = ParseId(cells[0]);
		if (itemId <= 0)
		{
			return;
		}
		int count = 1;
		// A count cell that isn't an integer, such as "105;x", is logged and nothing is added.
		if (cells.Length > 1 && !int.TryParse(cells[1], out count))
		{
			Debug.LogError("IAPManager.AddItem: bad count, item=" + (string)item);
			return;
		}
		ZalvanoPlayerData.instance.AddItemCount(itemId, count);
	}

	public void AddPartner(ObscuredString partner)
	{
		int cardId = ParseId(partner);
		if (cardId > 0)
		{
			ZalvanoPlayerData.instance.UnlockPartner(cardId);
			TipManager.instance.SaveHomeSettingTarget(cardId);
		}
	}

	public void AddWeapon(ObscuredString weapon)
	{
		int weaponId = ParseId(weapon);
		if (weaponId > 0)
		{
			ZalvanoPlayerData.instance.AddWeapon(weaponId);
		}
	}

	public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
	{
		Debug.Log("IAPManager.OnInitialized: products=" + controller.products.all.Length);
		storeController = controller;
	}

	public void OnInitializeFailed(InitializationFailureReason error)
	{
		Debug.LogError("IAPManager.OnInitializeFailed: " + error);
	}

	public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
	{
		Product product = e.purchasedProduct;
		Debug.Log("IAPManager.ProcessPurchase: id=" + product.definition.id);
		// Only the pending id gets the callback. The pair is cleared first, so the callback can
		// start another purchase.
		if (product.definition.id == purchasingProductId)
		{
			Action<string, Product, ResultCode> callback = purchaseCallback;
			purchasingProductId = null;
			purchaseCallback = null;
			if (callback != null)
			{
				callback(product.definition.id, product, ResultCode.Success);
			}
		}
		else
		{
			Debug.LogError("IAPManager.ProcessPurchase: no purchase was started for id=" + product.definition.id);
		}
		// Complete is returned in both branches, including for ids that no purchase started here.
		return PurchaseProcessingResult.Complete;
	}

	public void OnPurchaseFailed(Product product, PurchaseFailureReason reason)
	{
		// When the store gives no product, the pending id is reported instead.
		string id = product != null ? product.definition.id : purchasingProductId;
		Action<string, Product, ResultCode> callback = purchaseCallback;
		purchasingProductId = null;
		purchaseCallback = null;
		AnswerPurchase(callback, id, product, ToResultCode(reason));
	}

	private void AnswerPurchase(Action<string, Product, ResultCode> callback, string id, Product product, ResultCode code)
	{
		// Every caller passes a failure, so each answer is logged as an error.
		Debug.LogError("IAPManager: purchase failed, id=" + id + ", code=" + code);
		if (callback != null)
		{
			callback(id, product, code);
		}
	}

	/// <summary>
	/// The ResultCode member of the same name as the store's reason, or Unknown.
	/// </summary>
	private static ResultCode ToResultCode(PurchaseFailureReason reason)
	{
		ResultCode code;
		// The reason is matched to ResultCode by member name, so ResultCode needs a member spelled
		// the same for each reason it should report. A parse that lands on Success is turned into
		// Unknown.
		if (Enum.TryParse(reason.ToString(), out code) && code != ResultCode.Success)
		{
			return code;
		}
		return ResultCode.Unknown;
	}

	private static int ParseId(string cell)
	{
		int id;
		// The cell is trimmed, so " 12 " gives 12. Null, empty, "0" and non-numeric cells all give
		// 0, which every caller treats as nothing to grant.
		if (string.IsNullOrEmpty(cell) || !int.TryParse(cell.Trim(), out id))
		{
			return 0;
		}
		return id;
	}
}
