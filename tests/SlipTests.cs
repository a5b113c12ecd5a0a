/*
 * Shared helpers build blank UI children, fill the common dialog prefabs and find the topmost open
 * UI, and each test class below uses them to build one component, drive it with engine frames and
 * check player data or what it shows. Most tests wire a component's public fields to empty
 * children first, then call the same methods its buttons or events would call. Waits use RunUntil
 * on a visible change, or Engine.Run with a never-true condition to run a fixed number of frames.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Shared parts for the slip tests: blank UI parts, the UIManager of the Bootup scene, prefabs.</summary>
public abstract class SlipTest : GameTest
{
    protected static T Part<T>(GameObject parent, string name = "part") where T : Component
    {
        GameObject child = new GameObject(name);
        // Passing false keeps the child's local position, rotation and scale rather than its world
        // ones.
        child.transform.SetParent(parent.transform, false);
        return child.AddComponent<T>();
    }

    /// <summary>A button with its own Image as target graphic, as in the prefabs.</summary>
    protected static Button Btn(GameObject parent)
    {
        Image image = Part<Image>(parent, "button");
        return image.gameObject.AddComponent<Button>();
    }

    /// <summary>The common dialog prefabs (UI/ui_commonInfo and UI/ui_commonCostInfo).</summary>
    protected static void CommonDialogPrefabs()
    {
        // CommonCostInfoUI is used as a CommonInfoUI, so one loop fills both prefabs; the cost
        // dialog also gets its cost image.
        foreach (CommonInfoUI ui in new CommonInfoUI[] { Prefab<CommonInfoUI>(CommonInfoUI.PATH_ASSET), Prefab<CommonCostInfoUI>(CommonCostInfoUI._PATH_ASSET) })
        {
            ui.YesBtn = Part<Button>(ui.gameObject, "Yes");
            // Each button gets a Text child to serve as its label.
            Part<Text>(ui.YesBtn.gameObject);
            ui.NoBtn = Part<Button>(ui.gameObject, "No");
            Part<Text>(ui.NoBtn.gameObject);
            Set(ui, "textTitle", Part<Text>(ui.gameObject, "title"));
            Set(ui, "textDesc", Part<Text>(ui.gameObject, "desc"));
            if (ui is CommonCostInfoUI cost)
                cost.imgCost = Part<Image>(ui.gameObject, "cost");
        }
    }

    protected static T TopUI<T>() where T : ZalvanoUIBase
    {
        // The last entry in UiDataList counts as the topmost UI; the as-cast gives null when the
        // list is empty or the top UI is another type, so a wait for a dialog stays false until
        // that exact type is on top.
        return UIManager.instance.UiDataList.LastOrDefault() as T;
    }
}

/// <summary>Job 14: icons load after a frame; a partner icon whose slot is gone by then is not kept.</summary>
public class LoadOwnerSlipTests : SlipTest
{
    [Fact]
    public void IconLoadedForADestroyedSlotIsDropped()
    {
        PartnerData partner = LoadTable<PartnerTable>("partner").dicTableData[701];
        GameObject iconPrefab = new GameObject("partner_icon");
        // The icon path is built from the partner's icon field, so the load finds this prefab.
        Engine.RegisterResource("AssetBundles/PartnerIcon/" + partner.icon, iconPrefab);
        iconPrefab.AddComponent<Image>();

        GameObject go = new GameObject("PartnerIconUI");
        PartnerIconUI slot = go.AddComponent<PartnerIconUI>();
        slot.iamgeElement = Part<Image>(go);
        slot.iamgeStar = Part<Image>(go);
        // Five empty sprite slots, one per element or star index the slot may look up.
        slot.listElement = new Sprite[5];
        slot.listStar = new Sprite[5];
        slot.Setup(partner);
        // The slot is destroyed before the icon has loaded; the frames that follow let the load
        // finish.
        Object.Destroy(go);
        Engine.Run(() => false, 5);

        // Unity names instantiated copies with "(Clone)", so none existing means the late icon was
        // discarded.
        Assert.Null(GameObject.Find("partner_icon(Clone)"));
    }
}

/// <summary>Job 15: the home screen counts BP back one point per bpRecoverTime.</summary>
public class HomeTopSlipTests : SlipTest
{
    [Fact]
    public void BpShownIsMaxLessThePointsStillRecovering()
    {
        GameObject go = new GameObject("HomeTopUI");
        HomeTopUI home = go.AddComponent<HomeTopUI>();
        home.textBpRecover = Part<Text>(go);
        home.textNowBp = Part<Text>(go);
        // One BP object per bpMax point; the test counts how many end active.
        home.objBP = Enumerable.Range(0, ZalvanoDefineScriptableObject.instance.bpMax).Select(i => new GameObject("bp" + i)).ToArray();
        // One frame lets the home screen start and register for its events.
        Engine.Step();

        ZalvanoPlayerData data = ZalvanoPlayerData.instance;
        data.BP = 0;
        // 2.5 intervals still to recover: two points and a half are missing.
        data.BpRecoverTime = ZalvanoPlayerData.GetUnixTimeNow + ZalvanoDefineScriptableObject.instance.bpRecoverTime * 5 / 2;
        // The event makes the home screen recompute BP from the recovery time just set.
        EventManager.instance.SendEvent(EventManager.EventID.HomeTopUpdateBp);

        Assert.Equal(data.BP_MAX - 3, data.BP);
        Assert.Equal((data.BP_MAX - 3).ToString(), home.textNowBp.text);
        Assert.Equal(data.BP_MAX - 3, home.objBP.Count(o => o.activeSelf));
    }
}

/// <summary>Job 13: the bag lists weapons sorted, and bag space is bought with Violet.</summary>
public class BagSlipTests : SlipTest
{
    private BagUI OpenBagOnWeapons(params int[] levels)
    {
        LoadTable<ItemTable>("item");
        LoadTable<WeaponTable>("weapon");
        LoadTable<WeaponStatTable>("weapon_stat");
        ZalvanoPlayerData data = ZalvanoPlayerData.instance;
        for (int i = 0; i < levels.Length; i++)
            data.ListEquipData.Add(new ZalvanoEquipData(1001, levels[i]) { uid = 9000 + i });

        BuildUIManager();
        GameObject go = new GameObject("BagUI");
        // The bag is wired while inactive so its start-up runs only after every field is set.
        go.SetActive(false);
        go.AddComponent<CanvasGroup>();
        BagUI bag = go.AddComponent<BagUI>();
        bag.buttonWeapon = Btn(go);
        bag.buttonItem = Btn(go);
        bag.buttonDestroy = Btn(go);
        bag.content = Part<RectTransform>(go, "content");
        bag.gridLayoutGroup = Part<GridLayoutGroup>(go);
        bag.textWeaponInfo = Part<Text>(go);
        bag.dropdown = Part<Dropdown>(go);
        bag.dropdown.captionText = Part<Text>(bag.dropdown.gameObject);
        bag.textSpaceItem = Part<Text>(go);
        bag.textSpaceWepon = Part<Text>(go);
        bag.topBarItem = new GameObject("topBarItem");
        bag.topBarWeapon = new GameObject("topBarWeapon");
        GameObject cell = new GameObject("cell");
        // The cell is a hidden template that the bag copies for each entry.
        cell.SetActive(false);
        bag.bagUIItem = cell.AddComponent<BagUIItem>();
        bag.bagUIItem.image = Part<Image>(cell);
        bag.bagUIItem.weaponInfo = new GameObject("weaponInfo");
        bag.bagUIItem.weaponInfo.transform.SetParent(cell.transform, false);
        bag.bagUIItem.textWeaponInfo = Part<Text>(bag.bagUIItem.weaponInfo);
        go.SetActive(true);
        // The bag is ready once its canvas group is interactable and at least one cell exists.
        RunUntil(() => go.GetComponent<CanvasGroup>().interactable && bag.listBagUIItem.Count > 0);

        // Switching to the weapon tab rebuilds the list, so the method waits for interactability
        // again.
        bag.OnClickWeaponBtn();
        RunUntil(() => go.GetComponent<CanvasGroup>().interactable);
        return bag;
    }

    [Fact]
    public void WeaponTabListsWeaponsInTheChosenOrder()
    {
        BagUI bag = OpenBagOnWeapons(1, 3, 2);

        string[] shown = bag.listBagUIItem.Take(3).Select(c => c.textWeaponInfo.text).ToArray();
        // Levels 1, 3 and 2 come out as 3, 2, 1: highest level first.
        Assert.Equal(new[] { "LV 3", "LV 2", "LV 1" }, shown);
    }

    [Fact]
    public void BuyingBagSpaceTakesItsVioletPrice()
    {
        BagUI bag = OpenBagOnWeapons(1);
        // The dialog prefabs are filled before the click because buying opens the cost dialog,
        // then an info dialog after Yes.
        CommonDialogPrefabs();
        ZalvanoPlayerData data = ZalvanoPlayerData.instance;
        data.Violet = 120;
        int space = data.bagSpace;
        // x is the space added and y the Violet price; with a cost of (5, 100), space grows by 5
        // and Violet drops from 120 to 20.
        Vector2 cost = ZalvanoDefineScriptableObject.instance.bagSpaceCost;

        bag.OnClickAddSpaceBtn();
        RunUntil(() => TopUI<CommonCostInfoUI>() != null);
        TopUI<CommonCostInfoUI>().OnClickYesBtn();
        RunUntil(() => TopUI<CommonInfoUI>() != null);

        Assert.Equal(space + (int)cost.x, data.bagSpace);
        Assert.Equal(120 - (long)cost.y, (long)data.Violet);
    }
}

/// <summary>Job 19: a chest draw is paid in Violet and refused when the player is short.</summary>
public class ShopChestSlipTests : SlipTest
{
    private ShopChestUI MakeChest()
    {
        GameObject go = new GameObject("ShopChestUI");
        go.AddComponent<CanvasGroup>();
        ShopChestUI chest = go.AddComponent<ShopChestUI>();
        chest.btnSkip = Part<Button>(go);
        chest.animatorImageLvup = Part<Animator>(go);
        chest.chestMobAnimator = Part<Animator>(go);
        chest.chest_layout1 = Part<Animator>(go);
        chest.chest_layout2 = Part<Animator>(go);
        chest.auras = new Sprite[5];
        chest.stars = new[] { new GameObject("star") };
        chest.touch = new GameObject("touch");
        chest.aura1 = Part<Image>(go);
        chest.aura2 = Part<Image>(go);
        chest.RewardCopyBg_weapon = Part<Image>(go);
        chest.RewardCopyBg_partner = Part<SpriteRenderer>(go);
        chest.rewardName = Part<Text>(go);
        chest.gharaAgainBtn = Part<Button>(go);
        chest.rewardPos = Part<RectTransform>(go);
        // Only the parts the draw touches are filled; the star array holds one plain object.
        return chest;
    }

    [Fact]
    public void DrawWithoutEnoughVioletClosesAndTakesNothing()
    {
        BuildUIManager();
        ZalvanoPlayerData data = ZalvanoPlayerData.instance;
        int gacha = ZalvanoDefineScriptableObject.instance.gachaCost;
        int closed = 0;

        // One paid draw leaves 0 Violet; the "again" animation end must then close, not draw.
        data.Violet = gacha;
        ShopChestUI chest = MakeChest();
        // The callback counts closings; each finished or refused draw should call it once.
        chest.Setup(false, 1, () => closed++);
        // A non-empty reward name means the paid draw has run.
        RunUntil(() => chest.rewardName.text != "");
        Assert.Equal(0L, (long)data.Violet);
        Assert.Equal(1, data.chestCount);
        // Calls the end-of-animation handler directly, as the animation would.
        chest.HideLayout2AnimDone();
        // Thirty frames give a second draw the chance to happen; Violet, chest count and closings
        // show it did not.
        Engine.Run(() => false, 30);
        Assert.Equal(0L, (long)data.Violet);
        Assert.Equal(1, data.chestCount);
        Assert.Equal(1, closed);

        // A new draw opened with too little Violet closes at once.
        ShopChestUI second = MakeChest();
        second.Setup(false, 1, () => closed++);
        // No reward wait is needed: with 0 Violet the second chest should close during these
        // frames without drawing.
        Engine.Run(() => false, 30);
        Assert.Equal(0L, (long)data.Violet);
        Assert.Equal(1, data.chestCount);
        Assert.Equal(2, closed);
    }
}

/// <summary>Job 27: logging in from the cloud save screen.</summary>
public class SettingsSaveSlipTests : SlipTest
{
    [Fact]
    public void SuccessfulLoginKeepsTheScreenOpenWithNoFailureDialog()
    {
        BuildUIManager();
        CommonDialogPrefabs();
        // Gives the connecting screen's prefab an Animator, so each copy the UI opens has one.
        Prefab<InterConectUI>("UI/ui_inter_conect").gameObject.AddComponent<Animator>();
        GameObject go = new GameObject("SettingsSaveUI");
        go.AddComponent<CanvasGroup>();
        SettingsSaveUI save = go.AddComponent<SettingsSaveUI>();
        save.imageBg = Part<RectTransform>(go);
        save.textNetworkConnecting = new GameObject("connecting");
        save.textLastSaveTime = Part<Text>(go);

        // The login answers run through the pump, on this thread, between frames.
        TaskPump pump = new TaskPump();
        // The pump's steps are, in order: a condition that a common dialog is on top, a click on
        // its Yes, and a condition that the login manager reports logged in.
        pump.Play(() => TopUI<CommonInfoUI>() != null);
        pump.Run(() => TopUI<CommonInfoUI>().OnClickYesBtn());
        pump.Play(() => ZalvanoLoginManager.instance.IsLogined);
        // Ten frames give the queued steps and the screen's own updates time to run.
        for (int i = 0; i < 10; i++)
            pump.Frame();

        Assert.Null(TopUI<CommonInfoUI>());
        // Unity's == treats a destroyed component as null, so this checks the screen survived the
        // login.
        Assert.True(save != null);
    }
}

/// <summary>Job 23: the story review banners show their lock state.</summary>
public class StoryReviewSlipTests : SlipTest
{
    [Fact]
    public void LockedChapterShowsItsLockObjects()
    {
        ChapterTable chapters = LoadTable<ChapterTable>("chapter");
        SectionTable sections = LoadTable<SectionTable>("section");
        // Chapter 1 is shown with no progress data, the null second argument, and its sections
        // from the table.
        ChapterData main = chapters.dicTableData[1];

        GameObject go = new GameObject("StoryReviewUiUnit");
        StoryReviewUiUnit unit = go.AddComponent<StoryReviewUiUnit>();
        unit.Bg = Part<Image>(go);
        unit.textTagName = Part<Text>(go);
        unit.textTitleName = Part<Text>(go);
        unit.textLocker = Part<Text>(go);
        unit.imgTitleBg = Part<RectTransform>(go);
        unit.imgStoryTop = Part<Image>(go);
        unit.bannerGrey = Part<Image>(go);
        unit.objUnitType = new[] { new GameObject("main"), new GameObject("sub") };
        unit.objLock = new[] { new GameObject("lock") };
        unit.objunLock = new[] { new GameObject("unlock") };

        unit.setup(main, null, sections.GetSectionDataList(main.id));
        // One frame lets the unit apply its lock state.
        Engine.Step();

        Assert.True(unit.objLock[0].activeSelf);
        Assert.False(unit.objunLock[0].activeSelf);
    }
}

/// <summary>Jobs 5 and 11: the hero's element buffs follow the main weapon after a swap.</summary>
public class CharacterSlipTests : SlipTest
{
    [Fact]
    public void MainWeaponWithoutElementDropsTheDoubleHitChance()
    {
        // Weapon 2002 has an ice double hit as its first skill.
        ZalvanoPlayerData data = ZalvanoPlayerData.instance;
        ZalvanoCharacterData hero = data.GetCurrentCharacterData();
        // Two weapons with distinct uids: 2002 with the ice skill and 1001 without an element.
        data.ListEquipData.Add(new ZalvanoEquipData(2002, 1) { uid = 7001 });
        data.ListEquipData.Add(new ZalvanoEquipData(1001, 1) { uid = 7002 });
        // Slot 0 is the main weapon that the character reads its element from.
        hero.SetEquip(0, 7001);

        // The character is made after the equip so its start-up reads weapon 2002.
        CharacterControllerBase character = new GameObject("Character").AddComponent<CharacterControllerBase>();
        RunUntil(() => character.element == ZalvanoElement.ice);
        Assert.True(character.battleWeaponElementDoubleAtkBuff > 0f);

        hero.SetEquip(0, 7002);
        // Only after this event does the character read the new main weapon; its element and
        // double hit chance must both clear.
        EventManager.instance.SendEvent(EventManager.EventID.UpdateCharacterData);

        Assert.Equal(ZalvanoElement.none, character.element);
        Assert.Equal(0f, character.battleWeaponElementDoubleAtkBuff);
    }
}

/// <summary>Jobs 5 and 18: Violet picked up or bought is credited by the counter the UIManager carries.</summary>
public class VioletSlipTests : SlipTest
{
    [Fact]
    public void PickedUpVioletIsCreditedToThePlayer()
    {
        BuildUIManager();
        ZalvanoPlayerData.instance.Violet = 10;
        GameObject go = new GameObject("VioletDropout");
        go.AddComponent<Animator>();
        VioletDropout violet = go.AddComponent<VioletDropout>();
        // The drop flies toward this empty target.
        violet.coinFlyTarget = new GameObject("target").transform;

        // The drop is worth 5 Violet; the null second argument is passed as is.
        violet.Setup(5, null);
        violet.FlyToTarget();
        // The drop deactivates itself once it arrives, and the credit must have happened by then:
        // 10 + 5 = 15.
        RunUntil(() => !go.activeSelf);

        Assert.Equal(15L, (long)ZalvanoPlayerData.instance.Violet);
    }
}
