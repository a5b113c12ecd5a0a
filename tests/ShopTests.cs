/*
 * Drives the ad reward popup and the shop screen through their button handlers, steps the engine
 * until the expected screen or state appears, and checks player data and the events sent.
 * BuildAdsUI or OpenShop must run first in a test: they load tables, fill prefabs with blank parts
 * and register listeners whose calls are collected in sent. The paying tests set
 * StandardPurchasingModule.TestStorePays around the purchase and reset it in a finally block;
 * without it the purchase is refused. Player data is reloaded from PlayerPrefs to show that grants
 * were saved, not only held in memory.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

/// <summary>Jobs 17-18: the ad reward popup and the shop (Violet and packs bought through IAPManager).</summary>
public class ShopTests : GameTest
{
    /// <summary>
    /// Each entry is the event ID followed by the event's own arguments, in the order the events
    /// arrived; tests read it by index, so stray events would shift the positions.
    /// </summary>
    readonly List<object[]> sent = new List<object[]>();

    /// <summary>
    /// xUnit makes a new instance per test, so clearing here leaves only this test's exceptions for
    /// the closing Assert.Empty checks.
    /// </summary>
    public ShopTests()
    {
        HomeTests.Exceptions.Clear();
    }

    /// <summary>
    /// Registers one recording handler per ID on the shared EventManager; IDs not listed here are
    /// never recorded.
    /// </summary>
    void Listen(params EventManager.EventID[] ids)
    {
        foreach (EventManager.EventID id in ids)
        {
            EventManager.EventID ev = id;
            // A send of BattleDropOutAdsSp with 15000 is stored as { BattleDropOutAdsSp, 15000 },
            // which is the exact array the tests compare against.
            EventManager.instance.RegisterEvent(ev, args => { var l = new List<object> { ev }; l.AddRange(args); sent.Add(l.ToArray()); });
        }
    }

    // ---- Job 17: ads reward ----

    const int SeedAdmobFirst = 1, SeedUnityAdsFirst = 2;

    /// <summary>The ad reward popup and the connecting screen; AdsManager is left for the game to make.</summary>
    void BuildAdsUI()
    {
        LoadTable<CharacterTable>("character");
        HomeTests.BuildUi();
        AdsUI prefab = HomeTests.UiPrefab<AdsUI>("ui_ads");
        // The popup's fields are pointed at blank children so its code has Text and GameObject
        // targets to write into.
        prefab.textRewardSp = Child<Text>(prefab.gameObject, "reward");
        prefab.textYesBtn = Child<Text>(prefab.gameObject, "yes");
        prefab.uiRewardSp = Child<Transform>(prefab.gameObject, "got").gameObject;
        prefab.textGetSp = Child<Text>(prefab.uiRewardSp, "sp");
        // The reward panel starts hidden; WatchAd treats its becoming active as the sign that the
        // ad's answer has been handled.
        prefab.uiRewardSp.SetActive(false);
        // Gives the connecting screen's prefab an Animator, so each copy the UI opens has one.
        HomeTests.UiPrefab<InterConectUI>("ui_inter_conect").gameObject.AddComponent<Animator>();
        // Closing the popup sends these two events; the tests read them as sent[0] and sent[1].
        Listen(EventManager.EventID.BattleDropOutAdsSp, EventManager.EventID.StartCountdownAdsChest);
    }

    AdsUI OpenAdsUI()
    {
        // Opening goes through UIManager, so the popup exists only after some frames; RunUntil
        // waits until it is the topmost AdsUI.
        UIManager.instance.OpenUI<AdsUI>("UI/ui_ads");
        RunUntil(() => Top<AdsUI>() != null);
        // One more frame runs before the popup is handed back, so the caller's clicks come after
        // it has had a frame open.
        Engine.Step();
        return Top<AdsUI>();
    }

    AdsUI WatchAd()
    {
        AdsUI ads = OpenAdsUI();
        ads.OnClickYesBtn();
        RunUntil(() => ads.uiRewardSp.activeSelf);
        // By the time the reward is shown, the connecting screen must already have closed.
        Assert.False(SettingsKit.IsOpen<InterConectUI>());
        return ads;
    }

    /// <summary>
    /// The session's first ad, AdsManager made by the click. The first turn is random (seeded here): AdMob's
    /// pays x5; Unity Ads' only starts Unity Ads and answers failure (x1), and the next ad, AdMob's, pays x5.
    /// </summary>
    [Theory]
    [InlineData(SeedAdmobFirst)]
    [InlineData(SeedUnityAdsFirst)]
    public void FirstAdOfTheSessionGivesFiveTimesTheSpOnEitherNetworksTurn(int seed)
    {
        BuildAdsUI();
        // Seeding Unity's Random fixes which network gets the first turn, so each InlineData case
        // follows one path.
        UnityEngine.Random.InitState(seed);
        AdsUI ads = WatchAd();
        // The offer shows the base amount before any multiplier.
        Assert.Equal("X 3000", ads.textRewardSp.text);            // level 1: at least 3000
        if (seed == SeedUnityAdsFirst)
        {
            // The refused first answer still pays the base amount once; closing and clearing sent
            // makes indices 0 and 1 refer to the second ad's close.
            Assert.Equal("X 3000", ads.textGetSp.text);
            ads.OnClickCloseBtn();
            sent.Clear();
            ads = WatchAd();
        }
        // 15000 is five times the 3000 base.
        Assert.Equal("X 15000", ads.textGetSp.text);
        // The reward time is stored in ticks, so it must lie between now and one minute earlier.
        Assert.InRange(DateTime.UtcNow.Ticks - (long)ZalvanoPlayerData.instance.LastAdsRewardTime, 0, TimeSpan.TicksPerMinute);

        ads.OnClickCloseBtn();
        Assert.Equal(new object[] { EventManager.EventID.StartCountdownAdsChest }, sent[0]);
        Assert.Equal(new object[] { EventManager.EventID.BattleDropOutAdsSp, 15000 }, sent[1]);
        Assert.Empty(HomeTests.Exceptions);
    }

    [Fact]
    public void AdWithinSixHoursOfTheLastRewardOrDeclinedGivesOnceTheSp()
    {
        // 5.9 hours ago is inside the six-hour window, so no multiplier applies.
        long last = DateTime.UtcNow.AddHours(-5.9).Ticks;
        ZalvanoPlayerData.instance.LastAdsRewardTime = last;
        BuildAdsUI();
        UnityEngine.Random.InitState(SeedAdmobFirst);
        AdsUI ads = WatchAd();
        Assert.Equal("X 3000", ads.textGetSp.text);
        // A reward inside the window leaves the stored time unchanged, so the window is not pushed
        // forward.
        Assert.Equal(last, (long)ZalvanoPlayerData.instance.LastAdsRewardTime);
        ads.OnClickNoBtn();                                        // one choice only
        ads.OnClickCloseBtn();
        // sent[1] is the SP drop event, carrying 3000, the base paid once.
        Assert.Equal(new object[] { EventManager.EventID.BattleDropOutAdsSp, 3000 }, sent[1]);

        ads = OpenAdsUI();
        // Declining without watching still pays the base amount.
        ads.OnClickNoBtn();
        Assert.Equal("X 3000", ads.textGetSp.text);
    }

    // ---- Job 18: shop ----

    ShopUI shop;
    const string Violet1200 = "com.pridefen.eternalsenia2.violet_1200";
    const string Starter = "com.pridefen.eternalsenia2.starterbundle";
    const string MoonMoon = "com.pridefen.eternalsenia2.moonmoonbundle_2";

    /// <summary>The shop screen with blank parts: one banner row per shop row, the pack window and the Violet item template.</summary>
    void OpenShop()
    {
        LoadTable<CharacterTable>("character");
        LoadTable<SkillTable>("skill");
        LoadTable<ItemTable>("item");
        LoadTable<WeaponTable>("weapon");
        LoadTable<WeaponStatTable>("weapon_stat");
        LoadTable<PartnerTable>("partner");
        LoadTable<PartnerRankupTable>("partner_rankup");
        LoadTable<PartnerCollectTable>("partner_collect");
        LoadTable<IndexSetTable>("indexSet");
        // Nothing waits on this coroutine; OpenShop's final RunUntil lets it run alongside the
        // shop's own start-up.
        MovementEffects.Timing.RunCoroutine(TipManager.instance.Init());   // as the scene's start does
        HomeTests.BuildUi();
        // The icon registered for partner 702 lets the partner granted by a pack load its image;
        // the purchase test checks partner 702 afterwards.
        GameObject icon = new GameObject("pt_icon_702");
        Engine.RegisterResource("AssetBundles/PartnerIcon/pt_icon_702", icon);
        icon.AddComponent<RectTransform>();
        HomeTests.UiPrefab<ThankYouUI>("ui_thankyou");
        // The skill unlock popup's fields are filled by name, since the pack test waits on
        // UIManager's unlock list.
        SkillUnlockUI unlock = HomeTests.UiPrefab<SkillUnlockUI>("ui_skillunlock");
        foreach (string f in new[] { "m_title", "m_name", "m_desc" })
            Set(unlock, f, Child<Text>(unlock.gameObject, f));
        Set(unlock, "currentIcon", Child<Image>(unlock.gameObject, "icon"));
        // The unpaid test reads the last ShopUiPurchasing event to check it carried false.
        Listen(EventManager.EventID.ShopUiPurchasing);

        GameObject root = new GameObject("ui_shop");
        // The root stays inactive while its fields are wired; Unity runs a component's start-up
        // only once its object is active, here at the SetActive(true) below.
        root.SetActive(false);
        shop = root.AddComponent<ShopUI>();
        // The order fixes the row indices used below: 0 opens the Violet list, 2 and 3 open packs
        // through PackWindow.
        shop.listShopItemUI = new ShopItemUIBase[] { Child<ShopItemUIBase>(root, "violet"), Child<ShopItemUIBase>(root, "chest"), Child<ShopItemUI_1>(root, "moonmoon"), Child<ShopItemUIBase>(root, "starter") };
        shop.layoutPack = Child<Transform>(root, "pack").gameObject;
        shop.layoutViolet = Child<Transform>(root, "violetLayout").gameObject;
        shop.imageBlocker = Child<Transform>(root, "blocker").gameObject;
        shop.shopVioletItemUIContent = Child<Transform>(root, "content");
        ShopVioletItemUI item = Child<ShopVioletItemUI>(root, "item");
        item.textName = Child<Text>(item.gameObject, "name");
        item.textDes = Child<Text>(item.gameObject, "des");
        item.textPrice = Child<Text>(item.gameObject, "price");
        item.tagHot = Child<Transform>(item.gameObject, "hot").gameObject;
        item.tagSale = Child<Transform>(item.gameObject, "sale").gameObject;
        // The template is hidden; the listing fills shopVioletItemUIContent with copies of it.
        item.gameObject.SetActive(false);
        shop.shopVioletItemUI = item;
        ShopPackWindowUI pack = Child<ShopPackWindowUI>(root, "window");
        pack.bannerPos = pack.transform;
        pack.imageIconglow = pack.transform;
        pack.canvasGroup = pack.gameObject.AddComponent<CanvasGroup>();
        pack.layouts = new[] { Child<Transform>(pack.gameObject, "l0").gameObject, Child<Transform>(pack.gameObject, "l1").gameObject };
        pack.btn_buy = Child<Button>(pack.gameObject, "buy");
        pack.ImgViolet = Child<Image>(pack.gameObject, "imgViolet");
        // GetField finds only public instance fields by these exact names; a missing name would
        // return null and throw here.
        foreach (string f in new[] { "textName", "textSP", "textViolet", "textPrice", "textLine1", "textLine2" })
            typeof(ShopPackWindowUI).GetField(f).SetValue(pack, Child<Text>(pack.gameObject, f));
        // The pack window starts hidden, and PackWindow waits for it to become active.
        pack.gameObject.SetActive(false);
        shop.packWindow = pack;
        root.SetActive(true);
        // Purchases are attempted only after the tutorial's target UI has loaded and IAPManager
        // reports it is initialised.
        RunUntil(() => TutorialManager.instance.TargetUIloadingComplete && IAPManager.instance.IsInitialized);
    }

    ShopVioletItemUI VioletItem(string id)
    {
        // Row 0 opens the Violet listing; the wait expects exactly three items in it.
        shop.listShopItemUI[0].OnClickBanner();
        RunUntil(() => shop.shopVioletItemUIContent.childCount == 3);
        foreach (Transform t in shop.shopVioletItemUIContent)
            if (t.GetComponent<ShopVioletItemUI>().textName.text == id)
                return t.GetComponent<ShopVioletItemUI>();
        return null;
    }

    ShopPackWindowUI PackWindow(int row)
    {
        shop.listShopItemUI[row].OnClickBanner();
        RunUntil(() => shop.packWindow.gameObject.activeSelf);
        return shop.packWindow;
    }

    [Fact]
    public void PaidVioletIsCreditedSavedAndThanked()
    {
        OpenShop();
        long violet = ZalvanoPlayerData.instance.Violet;
        // The flag is reset in finally so a failure here cannot let later tests pay.
        StandardPurchasingModule.TestStorePays = true;
        try
        {
            VioletItem("1200 Violet").OnCLickItemBtn();
        }
        finally
        {
            StandardPurchasingModule.TestStorePays = false;
        }
        Assert.Equal(violet + 1200, (long)ZalvanoPlayerData.instance.Violet);
        // A paid purchase also sets CanSkipAd.
        Assert.True(ZalvanoPlayerData.instance.CanSkipAd);
        RunUntil(() => Top<ThankYouUI>() != null);
        // The click blocker is off again once the thank-you screen is up.
        Assert.False(shop.imageBlocker.activeSelf);
        // Reloading from PlayerPrefs shows that the Violet and the flag were saved.
        ZalvanoPlayerData.LoadFromPlayerPrefs();
        Assert.Equal(violet + 1200, (long)ZalvanoPlayerData.instance.Violet);
        Assert.True(ZalvanoPlayerData.instance.CanSkipAd);
        Assert.Empty(HomeTests.Exceptions);
    }

    [Fact]
    public void UnpaidPurchasesAreRefusedWithTheFailureDialogAndGrantNothing()
    {
        OpenShop();
        long violet = ZalvanoPlayerData.instance.Violet;
        VioletItem("100 Violet").OnCLickItemBtn();
        RunUntil(() => Top<CommonInfoUI>() != null);
        // The purchase's last ShopUiPurchasing event carries false.
        Assert.Equal(new object[] { EventManager.EventID.ShopUiPurchasing, false }, sent[sent.Count - 1]);
        Top().OnClickYesBtn();
        // The condition is never true, so this simply runs 20 frames to let the dialog close
        // before the pack click.
        Engine.Run(() => false, 20);

        PackWindow(3).OnClickPackWindowBtnBuy();
        RunUntil(() => Top<CommonInfoUI>() != null);
        // The refusal dialog's description text is read by field name.
        Assert.Equal("PaymentDeclined", ((Text)Get(Top(), "textDesc")).text);
        Assert.Equal(violet, (long)ZalvanoPlayerData.instance.Violet);
        // None of a pack's contents (SP, item 2, flag) may have been granted.
        Assert.Equal(0L, (long)ZalvanoPlayerData.instance.SP);
        Assert.Equal(0, ZalvanoPlayerData.instance.GetItemCount(2));
        Assert.False(ZalvanoPlayerData.instance.CanSkipAd);
        Assert.Empty(HomeTests.Exceptions);
    }

    static CommonInfoUI Top() { return Top<CommonInfoUI>(); }

    [Fact]
    public void PaidPacksGrantTheirContentsAndFlagsAndSaveThem()
    {
        OpenShop();
        long violet = ZalvanoPlayerData.instance.Violet;
        int weapons = ZalvanoPlayerData.instance.ListEquipData.Count;
        StandardPurchasingModule.TestStorePays = true;
        try
        {
            PackWindow(3).OnClickPackWindowBtnBuy();
            RunUntil(() => Top<ThankYouUI>() != null);
            // The thank-you screen is closed and the pack window allowed to hide before the next
            // row is clicked, so PackWindow waits for a fresh opening.
            Top<ThankYouUI>().OnClickCloseBtn();
            RunUntil(() => !shop.packWindow.gameObject.activeSelf);
            PackWindow(2).OnClickPackWindowBtnBuy();
        }
        finally
        {
            StandardPurchasingModule.TestStorePays = false;
        }
        // Granting partner 702 queues one unlock popup; waiting for it means the second pack has
        // been fully granted.
        RunUntil(() => UIManager.instance.unlockUiList.Count == 1);
        ZalvanoPlayerData.LoadFromPlayerPrefs();
        ZalvanoPlayerData data = ZalvanoPlayerData.instance;
        // The sums cover both packs together: 800 Violet, 6000 SP, 5 of item 2 and one weapon.
        Assert.Equal(violet + 500 + 300, (long)data.Violet);
        Assert.Equal(5000L + 1000L, (long)data.SP);
        Assert.Equal(5, data.GetItemCount(2));
        Assert.Equal(weapons + 1, data.ListEquipData.Count);
        Assert.True(data.MoonMoon);
        Assert.Equal(702, data.CurrentPartnerID);
        Assert.NotNull(data.GetUnlockPartnerData(702));
        Assert.Empty(HomeTests.Exceptions);
    }
}
