/*
 * Fills the shop's item slots from the shop table when the UI starts, and can switch to a second
 * layout that lists in-app products. Purchasing events show or hide a blocker over the shop. The
 * violet amount window is told to show when the violet layout opens, and to hide when that layout
 * or the shop closes or the object is destroyed. The violet list is built once: the UI waits for
 * IAPManager to initialize and the shop_violet table to load, then adds one item per frame for
 * each product whose id has a table row.
 */
#pragma warning disable 0168
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MovementEffects;
using UnityEngine.Purchasing;

public class ShopUI : ZalvanoUIBase
{
    public const string PATH_ASSET = "UI/ui_shop";

    public ShopItemUIBase[] listShopItemUI;

    public GameObject layoutPack;

    public GameObject layoutViolet;
    public ShopPackWindowUI packWindow;

    public Transform shopVioletItemUIContent;
    public ShopVioletItemUI shopVioletItemUI;

    public GameObject imageBlocker;

    /// <summary>
    /// Set before the first wait, so a reopen during or after the build does not add the products a
    /// second time.
    /// </summary>
    private bool isStartSetupVioletLayout;

    private ShopData tmpShopData;

    public bool OpenMoonMoonPackLayout = false;

    private bool isBattleBoss;

    public bool IsBattleBoss
    {
        get
        {
            return isBattleBoss;
        }

        set
        {
            isBattleBoss = value;
        }
    }

    void Start()
    {
        // Paired with the unregister in OnDestroy, so the blocker handler lives exactly as long as
        // this object.
        EventManager.instance.RegisterEvent(EventManager.EventID.ShopUiPurchasing, OnShopUiPurchasing);

        SetupShopLayout();
    }

    protected override void OnDestroy()
    {
        // Hides the violet amount window even when the shop is destroyed without going through a
        // close button.
        EventManager.instance.SendEvent(EventManager.EventID.UpdateVioletAmountWindow, false);

        base.OnDestroy();
        EventManager.instance.UnRegisterEvent(EventManager.EventID.ShopUiPurchasing, OnShopUiPurchasing);
    }

    public void SetupShopLayout()
    {
        Timing.RunCoroutine(StartSetupShopLayout());
    }

    public void SetupVioletLayout()
    {
        Timing.RunCoroutine(StartSetupVioletLayout());
    }

    IEnumerator<float> StartSetupShopLayout()
    {
        yield return Timing.WaitUntilDone(Timing.RunCoroutine(TableManager.instance.StartLoadTable<ShopTable>("shop")));
        ShopTable shopTable = TableManager.instance.GetLoadedTable<ShopTable>("shop");

        List<ShopData> listShopData = shopTable.GetAllShopData();
        foreach (ShopData item in listShopData)
        {
            Debug.LogError(item.id);
        }
        // Rows fill slots in table order, so listShopItemUI needs at least as many entries as the
        // table has rows.
        for (int i = 0; i < listShopData.Count; i++)
        {
            listShopItemUI[i].Setup(this, listShopData[i]);
        }


        TutorialManager.instance.TargetUIloadingComplete = true; //튜토리얼 UI로딩 완료 체크
    }

    IEnumerator<float> StartSetupVioletLayout()
    {
        // The pack and violet layouts are mutually exclusive; OnClickCloseVioletLayout reverses
        // this swap.
        layoutPack.SetActive(false);
        layoutViolet.SetActive(true);
        EventManager.instance.SendEvent(EventManager.EventID.UpdateVioletAmountWindow, true);

        if (isStartSetupVioletLayout == false)
        {
            isStartSetupVioletLayout = true;

            yield return Timing.WaitUntilDone(Timing.RunCoroutine(StartWaitIAPManagerInit()));

            yield return Timing.WaitUntilDone(Timing.RunCoroutine(TableManager.instance.StartLoadTable<ShopVioletTable>("shop_violet")));
            Dictionary<string, ShopVioletData> shopVioletTable = TableManager.instance.GetLoadedTable<ShopVioletTable>("shop_violet").dicTableData;

            List<Product> productList = IAPManager.instance.GetProductList();
            foreach (Product item in productList)
            {
                ShopVioletData shopVioletData = null;
                // Products without a matching shop_violet row are skipped. Each match gets its own
                // copy of the template, parented without keeping world position and activated
                // explicitly.
                if (shopVioletTable.TryGetValue(item.definition.id, out shopVioletData) == true)
                {
                    ShopVioletItemUI itemUI = Instantiate(shopVioletItemUI);
                    itemUI.transform.SetParent(shopVioletItemUIContent, false);
                    itemUI.gameObject.SetActive(true);

                    itemUI.Setup(shopVioletData, item);
                    yield return Timing.WaitForOneFrame;
                }
            }
        }
    }

    /// <summary>
    /// Polls once per frame until IAPManager reports it is initialized.
    /// </summary>
    IEnumerator<float> StartWaitIAPManagerInit()
    {
        while (IAPManager.instance.IsInitialized == false)
        {
            yield return Timing.WaitForOneFrame;
        }
    }

    public void SetupPackWindowLayout(ShopData data)
    {
        packWindow.Setup(data, this);
    }

    public void OnClickCloseVioletLayout()
    {
        SoundManager.instance.PlaySound(SOUNDFX_BTN_SOUND_CLICK);
        layoutPack.SetActive(true);
        layoutViolet.SetActive(false);
        EventManager.instance.SendEvent(EventManager.EventID.UpdateVioletAmountWindow, false);
    }

    void OnShopUiPurchasing(params object[] args)
    {
        // The first argument must be a bool; true shows the blocker while a purchase is in
        // progress.
        bool isBlock = (bool)args[0];
        imageBlocker.SetActive(isBlock);
    }

    public override void OnClickCloseBtn()
    {
        SoundManager.instance.PlaySound(SOUNDFX_BTN_SOUND_CLICK);
        EventManager.instance.SendEvent(EventManager.EventID.UpdateVioletAmountWindow, false);
        base.OnClickCloseBtn();
    }
}
