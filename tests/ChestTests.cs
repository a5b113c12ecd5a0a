using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Screens of jobs 19-22: the UIManager as the Bootup scene holds it, and blank parts.</summary>
public abstract class RealmsScreenTest : GameTest
{
    protected static T Part<T>(GameObject parent, string name) where T : Component
    {
        GameObject child = new GameObject(name);
        child.transform.SetParent(parent.transform);
        return child.GetComponent<T>() ?? child.AddComponent<T>();
    }

    protected static T[] Parts<T>(GameObject parent, string name, int count) where T : Component
    {
        return Enumerable.Range(0, count).Select(i => Part<T>(parent, name + i)).ToArray();
    }

    protected static GameObject[] Objects(GameObject parent, string name, int count)
    {
        return Parts<Transform>(parent, name, count).Select(t => t.gameObject).ToArray();
    }

    /// <summary>CommonInfoUI / CommonCostInfoUI prefab: title, text and the two buttons with their labels.</summary>
    protected static void InfoPrefab<T>(string path) where T : CommonInfoUI
    {
        T info = Prefab<T>(path);
        typeof(CommonInfoUI).GetField("textTitle", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(info, Part<Text>(info.gameObject, "title"));
        typeof(CommonInfoUI).GetField("textDesc", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(info, Part<Text>(info.gameObject, "desc"));
        info.YesBtn = Part<Button>(info.gameObject, "yes");
        Part<Text>(info.YesBtn.gameObject, "label");
        info.NoBtn = Part<Button>(info.gameObject, "no");
        Part<Text>(info.NoBtn.gameObject, "label");
    }
}

/// <summary>Job 19: the chest gacha opened from the shop's chest banner (the Violet pack window).</summary>
public class ChestTests : RealmsScreenTest
{
    ShopUI shop;
    ShopPackWindowUI window;
    ShopChestUI chest;

    /// <summary>
    /// The shop screen "UI/ui_shop" with its banner rows and its hidden pack window, the chest screen
    /// prefab "UI/ui_chest" and the reward icons it loads (WeaponIcon/ with an Image, BattlePartner/
    /// with a SpriteRenderer).
    /// </summary>
    void BuildShop()
    {
        BuildUIManager();
        ShopChestUI prefab = Prefab<ShopChestUI>("UI/ui_chest");
        GameObject p = prefab.gameObject;
        prefab.chestMobAnimator = Part<Animator>(p, "mob");
        prefab.chest_layout1 = Part<Animator>(p, "layout1");
        prefab.chest_layout2 = Part<Animator>(p, "layout2");
        prefab.animatorImageLvup = Part<Animator>(p, "lvup");
        prefab.auras = new Sprite[5];
        prefab.stars = Objects(p, "star", 5);
        prefab.touch = Part<Transform>(p, "touch").gameObject;
        prefab.aura1 = Part<Image>(p, "aura1");
        prefab.aura2 = Part<Image>(p, "aura2");
        prefab.RewardCopyBg_weapon = Part<Image>(p, "copyWeapon");
        prefab.RewardCopyBg_partner = Part<SpriteRenderer>(p, "copyPartner");
        prefab.rewardName = Part<Text>(p, "name");
        prefab.gharaAgainBtn = Part<Button>(p, "again");
        prefab.btnSkip = Part<Button>(p, "skip");
        prefab.rewardPos = Part<Transform>(p, "rewardPos");
        foreach (string icon in new[] { "wpn_1001", "wpn_2001", "wpn_2002" })
        {
            GameObject go = new GameObject(icon);
            Engine.RegisterResource("AssetBundles/WeaponIcon/" + icon, go);
            go.AddComponent<Image>();
        }
        foreach (string icon in new[] { "pt_701", "pt_702" })
        {
            GameObject go = new GameObject(icon);
            Engine.RegisterResource("AssetBundles/BattlePartner/" + icon, go);
            go.AddComponent<SpriteRenderer>();
            go.AddComponent<PartnerAnimController>();
        }

        ShopUI shopPrefab = Prefab<ShopUI>("UI/ui_shop");
        shopPrefab.listShopItemUI = Parts<ShopItemUIBase>(shopPrefab.gameObject, "row", 4);
        window = Part<ShopPackWindowUI>(shopPrefab.gameObject, "packWindow");
        GameObject w = window.gameObject;
        window.canvasGroup = w.AddComponent<CanvasGroup>();
        window.bannerPos = Part<Transform>(w, "banner");
        window.layouts = Objects(w, "layout", 2);
        window.ImgViolet = Part<Image>(w, "violet");
        Part<Text>(window.ImgViolet.gameObject, "cost");
        window.textName = Part<Text>(w, "name");
        window.textLine1 = Part<Text>(w, "line1");
        window.textLine2 = Part<Text>(w, "line2");
        window.textPrice = Part<Text>(w, "price");
        w.SetActive(false);
        shopPrefab.packWindow = window;
        UIManager.instance.OpenUI<ShopUI>("UI/ui_shop", ui => window = (shop = ui).packWindow);
        RunUntil(() => TutorialManager.instance.TargetUIloadingComplete);
    }

    /// <summary>The chest offer: the shop's "costViolet" banner opens the pack window on it.</summary>
    void OpenChestOffer()
    {
        shop.listShopItemUI[1].OnClickBanner();
        RunUntil(() => window.gameObject.activeSelf);
        Assert.Equal(ZalvanoDefineScriptableObject.instance.gachaCost.ToString(), window.ImgViolet.GetComponentInChildren<Text>().text);
    }

    void Buy()
    {
        OpenChestOffer();
        window.OnClickPackWindowBtnBuy();
        RunUntil(() => (chest = Object.FindObjectOfType<ShopChestUI>()) != null && chest.rewardName.text != string.Empty);
    }

    /// <summary>Table rows with their weights set so that a plain draw gives row 2 and a protect draw row 4.</summary>
    static void WeighChestRows()
    {
        foreach (ChestData row in LoadTable<ChestTable>(ChestTable.TABLE_NAME).listTableData)
            row.weight = row.id == 2 ? 100000 : row.id == 4 ? 1 : 0;
        Random.InitState(7);
    }

    [Fact]
    public void PaidDrawSpendsVioletGrantsTheShownRewardAndSaves()
    {
        ZalvanoPlayerData data = ZalvanoPlayerData.instance;
        data.Violet = 500;
        int weapons = data.ListEquipData.Count;
        BuildShop();
        OpenChestOffer();
        window.OnClickPackWindowBtnClose();                          // a closed pack window is left hidden
        RunUntil(() => !window.gameObject.activeSelf);
        Buy();

        Assert.Equal(300L, (long)data.Violet);
        Assert.Equal(1, data.chestCount);
        ChestData row = LoadTable<ChestTable>(ChestTable.TABLE_NAME).GetChestGroupList(1).Single(r => chest.rewardName.text ==
            (r.type == DropgroupType.weapon ? LoadTable<WeaponTable>("weapon").dicTableData[r.itemId].name
                                            : LoadTable<ItemTable>("item").dicTableData[r.itemId].name + " X " + r.count));
        if (row.type == DropgroupType.weapon)
            Assert.Equal(row.itemId, data.ListEquipData.Last().id);
        else
            Assert.Equal(row.count, data.GetItemCount(row.itemId));
        Assert.Equal(weapons + (row.type == DropgroupType.weapon ? 1 : 0), data.ListEquipData.Count);

        ZalvanoPlayerData.LoadFromPlayerPrefs();
        Assert.Equal(300L, (long)ZalvanoPlayerData.instance.Violet);
        Assert.Equal(1, ZalvanoPlayerData.instance.chestCount);
    }

    /// <summary>
    /// With chestCountProtect 20: the draw after 18 counts is plain (count 19), the next one ("again")
    /// picks from the protect rows only and resets the count to 0.
    /// </summary>
    [Fact]
    public void PityDrawPicksAProtectRowAndResetsTheCount()
    {
        ZalvanoPlayerData data = ZalvanoPlayerData.instance;
        data.Violet = 1000;
        data.chestCount = ZalvanoDefineScriptableObject.instance.chestCountProtect - 2;
        WeighChestRows();
        BuildShop();
        Buy();
        Assert.Equal("Bronze Sword", chest.rewardName.text);
        Assert.Equal(ZalvanoDefineScriptableObject.instance.chestCountProtect - 1, data.chestCount);

        chest.OnClickGharaAgainBtn();
        chest.HideLayout2AnimDone();
        RunUntil(() => data.chestCount == 0);
        Assert.Equal("Frost Edge", chest.rewardName.text);
        Assert.Equal(2002, data.ListEquipData.Last().id);
        Assert.Equal(600L, (long)data.Violet);
    }

    /// <summary>In the free-chest tutorial step the draw costs nothing, comes from the protect rows, counts, and allows no "again".</summary>
    [Fact]
    public void TutorialDrawIsFreeFromProtectRows()
    {
        ZalvanoPlayerData data = ZalvanoPlayerData.instance;
        data.Violet = 1000;
        WeighChestRows();
        BuildShop();
        TutorialManager.instance.tutorialStep = TutorialManager.TUTORIAL_STEP.STEP_FREE_CHEST_2;
        Buy();

        Assert.Equal("Frost Edge", chest.rewardName.text);
        Assert.Equal(1000L, (long)data.Violet);
        Assert.Equal(1, data.chestCount);
        Assert.False(chest.gharaAgainBtn.interactable);
    }
}
