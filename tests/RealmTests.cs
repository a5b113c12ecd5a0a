/*
 * Tests the main story map picker, the god realm challenge and the realms found by killing enemies
 * in battle. Every test starts from BuildHome, which adds the scenes, UIManager, the two confirm
 * dialogs, boss objects and the game tables. Each screen is assembled by hand from named child
 * parts (Part, Parts, Objects). The tests then click through it and step the engine until the
 * battle scene loads or a dialog is on top. Player data set before a screen opens drives locks,
 * costs and progress, and the asserts read back area ids, BP, Violet and the realm lists. The
 * realm tests also record three event IDs into sent to see which ones the finder raised.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Jobs 20-22: main story map select, god realm challenge, realms found in battle.</summary>
public class RealmTests : RealmsScreenTest
{
    /// <summary>
    /// Event IDs raised during the realm tests, in order; only the three registered in
    /// BuildRealmFinder are recorded.
    /// </summary>
    readonly List<EventManager.EventID> sent = new List<EventManager.EventID>();

    /// <summary>UIManager, the scenes and loading screen (as the start adds them), the info dialogs and the tables the screens read.</summary>
    void BuildHome()
    {
        Startup.AddScenes();
        BuildUIManager();
        InfoPrefab<CommonInfoUI>("UI/ui_commonInfo");
        InfoPrefab<CommonCostInfoUI>("UI/ui_commonCostInfo");
        foreach (string boss in new[] { "boss_dragon", "boss_fairy", "boss_realm" })
        {
            GameObject go = new GameObject(boss);
            // Each boss object is registered under AssetBundles/Battle and given a SpriteRenderer
            // and an Animator before a screen asks for it.
            Engine.RegisterResource("AssetBundles/Battle/" + boss, go);
            go.AddComponent<SpriteRenderer>();
            go.AddComponent<Animator>();
        }
        // Each table is loaded under the key that the screens and tests look it up by.
        LoadTable<MapTable>("map");
        LoadTable<AreaTable>("area");
        LoadTable<ItemTable>("item");
        LoadTable<WeaponTable>("weapon");
        LoadTable<GodRealmTable>("godRealm");
        LoadTable<TutorialTable>("tutorial");
    }

    static void ConfirmDialog()
    {
        RunUntil(() => Top<CommonInfoUI>() != null);
        // Waits for the confirmation dialog and accepts it.
        Top<CommonInfoUI>().OnClickYesBtn();
    }

    static void RunUntilBattleLoaded()
    {
        // Battle counts as loaded once the scene manager's current scene name is the battle scene
        // name.
        RunUntil(() => SceneManager.instance.CurrentSceneName == SceneManager.SCENE_NAME_BATTLE);
    }

    // ---- Job 20: main story ----

    MainStoryUI BuildMainStory()
    {
        GameObject template = new GameObject("unit");
        // The template stays inactive; the screen copies it into content, one unit per map.
        template.SetActive(false);
        MainStoryUiUnit unit = template.AddComponent<MainStoryUiUnit>();
        unit.bannerPos = Part<Transform>(template, "banner");
        unit.itemCardPos = Part<Transform>(template, "items");
        unit.textMapName = Part<Text>(template, "name");
        unit.textLevel = Part<Text>(template, "level");
        unit.textLocker = Part<Text>(template, "locker");
        unit.objLock = Objects(template, "lock", 1);
        // The lock overlay starts hidden, so a visible one means the screen locked that map.
        unit.objLock[0].SetActive(false);
        unit.objunLock = Objects(template, "unlock", 1);
        // Three progress objects, indexed by ClearProgress.
        unit.objProgress = Objects(template, "progress", 3);
        unit.imgTop = Part<Image>(template, "top");
        unit.imgTag = Part<Image>(template, "tag");

        GameObject go = new GameObject("ui_mainStory");
        MainStoryUI ui = go.AddComponent<MainStoryUI>();
        ui.unit = unit;
        ui.content = Part<Transform>(go, "content");
        ui.tags_active = Objects(go, "tagActive", 3);
        // Parts<Outline> creates the tab name objects, and each one gets a Text for its label.
        ui.tags_name = Parts<Outline>(go, "tagName", 3).Select(o => o.gameObject.AddComponent<Text>()).ToArray();
        return ui;
    }

    static MainStoryUiUnit[] ShownMaps(MainStoryUI ui, int count)
    {
        // Maps are filled in over several steps, so this waits until the expected number of units
        // exist and every one has a name.
        RunUntil(() => ui.content.childCount == count && ui.content.GetComponentsInChildren<MainStoryUiUnit>().All(u => u.textMapName.text != string.Empty));
        return ui.content.GetComponentsInChildren<MainStoryUiUnit>();
    }

    [Fact]
    public void MainStoryBannerSetsTheChosenAreaAndLoadsBattle()
    {
        ZalvanoPlayerData data = ZalvanoPlayerData.instance;
        // ClearMap 1 sets only bit 0, so the first map is cleared and the second is open. Area 1
        // at progress 40 makes the first map show as in progress.
        data.ClearMap = 1;
        data.CurrentAreaID = 1;
        data.LastAreaProgress = 40;
        BuildHome();
        MainStoryUI ui = BuildMainStory();
        ui.Setup(GameDifficulty.normal);
        MainStoryUiUnit[] maps = ShownMaps(ui, 2);
        Assert.True(maps[0].objProgress[(int)MainStoryUiUnit.ClearProgress.ING].activeSelf);

        // Picking the second map asks for confirmation, then sets both the current and the last
        // area to 3 and resets progress to 0 before battle loads.
        maps[1].OnClickBanner();
        ConfirmDialog();
        RunUntilBattleLoaded();
        Assert.Equal(3, data.CurrentAreaID);
        Assert.Equal(3, data.LastAreaID);
        Assert.Equal(0, data.LastAreaProgress);
    }

    /// <summary>
    /// A map opens when its reqMapId bit is set in ClearMap; a difficulty tab opens when the last map of
    /// the one before is cleared. Locked banners and tabs do not act.
    /// </summary>
    [Fact]
    public void MapsAndTabsUnlockFromClearMapBits()
    {
        ZalvanoPlayerData data = ZalvanoPlayerData.instance;
        BuildHome();
        MainStoryUI ui = BuildMainStory();
        ui.Setup(GameDifficulty.normal);
        MainStoryUiUnit[] maps = ShownMaps(ui, 2);
        // With nothing cleared, only the first map is open.
        Assert.False(maps[0].objLock[0].activeSelf);
        Assert.True(maps[1].objLock[0].activeSelf);
        // A locked banner opens no screen, even after ten steps.
        maps[1].OnClickBanner();
        Engine.Run(() => false, 10);
        Assert.Empty(UIManager.instance.UiDataList);

        // The hard tab is still locked: an info dialog opens and the tab choice is not saved.
        ui.OnClickTagBtn((int)GameDifficulty.hard);
        RunUntil(() => Top<CommonInfoUI>() != null);
        Assert.False(PlayerPrefs.HasKey("zalvano_main_story_ui_tag"));

        // Bits 0 and 1 mark both normal maps cleared, which opens the hard tab.
        data.ClearMap = (1 << 0) | (1 << 1);
        ui.Setup(GameDifficulty.normal);
        ShownMaps(ui, 2);
        ui.OnClickTagBtn((int)GameDifficulty.hard);
        // An open tab is saved to prefs under zalvano_main_story_ui_tag.
        Assert.Equal((int)GameDifficulty.hard, PlayerPrefs.GetInt("zalvano_main_story_ui_tag"));
        // The hard tab shows a single map, and it starts open.
        Assert.False(ShownMaps(ui, 1)[0].objLock[0].activeSelf);
    }

    // ---- Job 21: god realm ----

    FieldOfGodUI BuildFieldOfGod()
    {
        GameObject template = new GameObject("banner");
        template.SetActive(false);
        FieldOfGodUiUnit unit = template.AddComponent<FieldOfGodUiUnit>();
        unit.bannerPos = Part<Transform>(template, "banner");
        unit.CharaPos = Part<Transform>(template, "chara");
        unit.textBossName = Part<Text>(template, "boss");
        unit.textTag = Part<Text>(template, "tag");
        unit.textLocker = Part<Text>(template, "locker");
        unit.textDifficulty = Part<Text>(template, "difficulty");
        unit.bgAndTag = Parts<Image>(template, "bg", 2);
        unit.cost = Objects(template, "cost", 5);
        unit.objLock = Objects(template, "lock", 1);
        unit.objLock[0].SetActive(false);
        unit.objunLock = Objects(template, "unlock", 1);
        unit.bannerGrey = Part<Image>(template, "grey");

        // The detail screen is the prefab that opens on top when a banner is clicked.
        GodRealmUI detail = Prefab<GodRealmUI>("UI/ui_god_realm");
        GameObject d = detail.gameObject;
        detail.bossName = Part<Text>(d, "boss");
        detail.spAmount = Part<Text>(d, "sp");
        detail.bpCost = Part<Text>(d, "bp");
        detail.stars = Objects(d, "star", 5);
        detail.aura = Part<SpriteRenderer>(d, "aura").gameObject;
        detail.bossPos = Part<Transform>(d, "bossPos");
        detail.realmItemIcon = Parts<RealmItemIcon>(d, "reward", 3);

        GameObject go = new GameObject("ui_field_of_god");
        FieldOfGodUI ui = go.AddComponent<FieldOfGodUI>();
        ui.unit = unit;
        ui.content = Part<Transform>(go, "content");
        ui.tags_active = Objects(go, "tagActive", 2);
        ui.tags_name = Parts<Outline>(go, "tagName", 2).Select(o => o.gameObject.AddComponent<Text>()).ToArray();
        return ui;
    }

    static FieldOfGodUiUnit ShownGodRealm(FieldOfGodUI ui)
    {
        // Each tab shows a single realm unit; this waits until its boss name is filled.
        RunUntil(() => ui.content.childCount == 1 && ui.content.GetComponentInChildren<FieldOfGodUiUnit>().textBossName.text != string.Empty);
        return ui.content.GetComponentInChildren<FieldOfGodUiUnit>();
    }

    static GodRealmUI OpenGodRealm(FieldOfGodUI ui, GodRealmTab tab)
    {
        // Switches tab and clicks the tab's banner, then waits until the detail screen has filled
        // in its boss name.
        ui.OnClickTagBtn((int)tab);
        ShownGodRealm(ui).OnClickBanner();
        RunUntil(() => Top<GodRealmUI>() != null && Top<GodRealmUI>().bossName.text != string.Empty);
        return Top<GodRealmUI>();
    }

    [Fact]
    public void GodRealmChallengeSpendsBpSelectsTheRealmAndLoadsBattle()
    {
        ZalvanoPlayerData data = ZalvanoPlayerData.instance;
        // Area 3 is what LastAreaID must hold once the realm takes over CurrentAreaID.
        data.CurrentAreaID = 3;
        BuildHome();
        GodRealmUI detail = OpenGodRealm(BuildFieldOfGod(), GodRealmTab.areaboss);

        // With enough BP the challenge starts at once, with no dialog.
        detail.OnClickChallageBtn();
        RunUntilBattleLoaded();
        // BP drops to 4 and the recovery time is set about an hour ahead; 3590 to 3600 seconds
        // leaves room for the steps run.
        Assert.Equal(4, data.BP);
        Assert.InRange(data.BpRecoverTime - ZalvanoPlayerData.GetUnixTimeNow, 3590, 3600);
        Assert.Equal(1, data.SelectGodRealmIdx);
        // Realm index 1 of the area-boss tab leads to area 60.
        Assert.Equal(60, data.CurrentAreaID);
        Assert.Equal(3, data.LastAreaID);
        // The god realm tutorial is marked in the tutorial flags.
        Assert.Contains((int)TutorialManager.TUTORIAL_STATE.GOD_REALM, data.ListTutorialFlag);
    }

    /// <summary>
    /// The fairy realm needs god realm 1 cleared; short of BP, the missing points are bought with
    /// Violet (bpRecovberCost.y each) and all BP held is paid; too little Violet leaves "yes" off.
    /// </summary>
    [Fact]
    public void GodRealmLocksAndBpBoughtWithViolet()
    {
        ZalvanoPlayerData data = ZalvanoPlayerData.instance;
        BuildHome();
        FieldOfGodUI ui = BuildFieldOfGod();
        ui.OnClickTagBtn((int)GodRealmTab.fairy);
        // The fairy tab starts locked, and its banner opens nothing.
        FieldOfGodUiUnit locked = ShownGodRealm(ui);
        Assert.True(locked.objLock[0].activeSelf);
        locked.OnClickBanner();
        Engine.Run(() => false, 10);
        Assert.Empty(UIManager.instance.UiDataList);

        // Bit 1 of ClearGodRealm marks god realm 1 cleared, which opens the fairy realm.
        data.ClearGodRealm = 1 << 1;
        data.BP = 1;
        data.Violet = 50;
        GodRealmUI detail = OpenGodRealm(ui, GodRealmTab.fairy);
        Assert.False(ShownGodRealm(ui).objLock[0].activeSelf);
        // One BP is too few, so a cost dialog appears; 50 Violet cannot cover the missing points,
        // so yes stays disabled.
        detail.OnClickChallageBtn();
        RunUntil(() => Top<CommonCostInfoUI>() != null);
        Assert.False(Top<CommonCostInfoUI>().YesBtn.interactable);

        Top<CommonCostInfoUI>().OnClickNoBtn();
        data.Violet = 250;
        detail.OnClickChallageBtn();
        // With 250 Violet the reopened dialog enables yes; the test waits for that before
        // accepting.
        RunUntil(() => Top<CommonCostInfoUI>() != null && Top<CommonCostInfoUI>().YesBtn.interactable);
        Top<CommonCostInfoUI>().OnClickYesBtn();
        RunUntilBattleLoaded();
        // Violet drops from 250 to 150, the one BP held is paid so BP ends at 0, and realm index 2
        // leads to area 61.
        Assert.Equal(150L, (long)data.Violet);
        Assert.Equal(0, data.BP);
        Assert.Equal(2, data.SelectGodRealmIdx);
        Assert.Equal(61, data.CurrentAreaID);
    }

    // ---- Job 22: realms ----

    RealmFinder BuildRealmFinder()
    {
        BuildHome();
        // The interval and realm tables are needed only by the realm finder.
        LoadTable<IntervalTable>("interval");
        LoadTable<RealmTable>("realm");
        Prefab<RealmTouchUI>("UI/ui_realmTouch");
        RealmUI realm = Prefab<RealmUI>("UI/ui_realm");
        GameObject r = realm.gameObject;
        realm.realmName = Part<Text>(r, "realm");
        realm.bossName = Part<Text>(r, "boss");
        realm.spAmount = Part<Text>(r, "sp");
        realm.textDisappear = Part<Text>(r, "disappear");
        realm.bossCopyBg = Part<SpriteRenderer>(r, "copy");
        realm.aura = Part<SpriteRenderer>(r, "aura");
        realm.bossPos = Part<Transform>(r, "bossPos");
        realm.animator = r.AddComponent<Animator>();
        realm.realmItemIcons = Parts<RealmItemIcon>(r, "reward", 3);
        realm.dots = Parts<RealmRandomDot>(r, "dot", 10);
        realm.stars = Objects(r, "star", 5);
        realm.arrows = Objects(r, "arrow", 2);

        // Each handler records its own id into sent.
        foreach (EventManager.EventID id in new[] { EventManager.EventID.BattleJumpToRealmArea, EventManager.EventID.OnEnableRealmBtn, EventManager.EventID.RealmClearTimeOver })
            EventManager.instance.RegisterEvent(id, args => sent.Add(id));
        RealmFinder finder = new GameObject("BattleScene").AddComponent<RealmFinder>();
        finder.Setup();
        return finder;
    }

    /// <summary>Kills counted up to the rolled amount open the touch screen, then the realm panel.</summary>
    RealmUI KillUntilRealmFound(RealmFinder finder)
    {
        // Sends one RealmCounter event per kill until the finder reports that the rolled amount is
        // reached.
        while (!finder.CheckReachKillAmount())
            EventManager.instance.SendEvent(EventManager.EventID.RealmCounter);
        RunUntil(() => Top<RealmTouchUI>() != null);
        // Triggers the touch screen's animation end by hand, which opens the realm panel, then
        // waits until the panel's expiry text is set.
        Top<RealmTouchUI>().OnAnimatorEnd();
        RunUntil(() => Top<RealmUI>() != null && Top<RealmUI>().textDisappear.text != string.Empty);
        return Top<RealmUI>();
    }

    [Fact]
    public void KillsFindARealmAndChallengeNowJumpsToItsArea()
    {
        ZalvanoPlayerData data = ZalvanoPlayerData.instance;
        RealmFinder finder = BuildRealmFinder();
        // With argument 1 the finder enters interval 1 (CurrentIntervalInfo[0]) and keeps exactly
        // one realm id.
        finder.OnRealmAcitve(1);
        int realmId = Assert.Single(data.ListRealmId);
        Assert.Equal(1, data.CurrentIntervalInfo[0]);

        RealmUI panel = KillUntilRealmFound(finder);
        RealmData realm = TableManager.instance.GetLoadedTable<RealmTable>("realm").dicTableData[realmId];
        Assert.Equal(realm.realmName, panel.realmName.text);
        // The single remaining-time entry is an expiry stamp realm.time minutes ahead, with 10
        // seconds allowed for the steps run since.
        Assert.InRange(Assert.Single(data.ListRealmRemainTime) - ZalvanoPlayerData.GetUnixTimeNow, (long)realm.time * 60 - 10, (long)realm.time * 60);

        // Challenge now raises BattleJumpToRealmArea, marks the finder as challenging and selects
        // index 0 and the realm's area.
        panel.OnClickChallengeNow();
        Assert.Equal(EventManager.EventID.BattleJumpToRealmArea, sent.Last());
        Assert.True(finder.isChallenge);
        Assert.Equal(0, finder.selectIdx);
        Assert.Equal(realm.areaId, finder.selectRealmAreaId);
    }

    [Fact]
    public void ChallengeNowWithAFullBagOffersSpaceOnTwoLines()
    {
        ZalvanoPlayerData data = ZalvanoPlayerData.instance;
        RealmFinder finder = BuildRealmFinder();
        RunUntil(() => LocalizationManager.instance.IsInitialized);
        finder.OnRealmAcitve(1);
        RealmUI panel = KillUntilRealmFound(finder);
        // With zero bag space, challenge now turns into an offer to expand the bag.
        data.bagSpace = 0;

        panel.OnClickChallengeNow();
        RunUntil(() => Top<CommonCostInfoUI>() != null);
        // The title is a private field of CommonInfoUI, read by reflection from the cost dialog on
        // top.
        Text title = (Text)typeof(CommonInfoUI).GetField("textTitle", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(Top<CommonCostInfoUI>());
        // The table's newline is resolved, so the message spans two lines, and no challenge
        // starts.
        Assert.Equal("The bag is full.\nExpand it for 50 Violet?", title.text);
        Assert.False(finder.isChallenge);
    }

    /// <summary>
    /// The interval, star and realm rolls follow the table weights; the kill count is the interval's
    /// count x 0.8..1.21; no roll while an interval runs, outside any interval, or with three realms kept.
    /// </summary>
    [Fact]
    public void RealmRollsFollowTheWeights()
    {
        ZalvanoPlayerData data = ZalvanoPlayerData.instance;
        RealmFinder finder = BuildRealmFinder();
        IntervalTable intervals = TableManager.instance.GetLoadedTable<IntervalTable>("interval");
        // Only index 2 of interval 2's star weights is non-zero, so the star roll is fixed and the
        // assert expects realm 3.
        intervals.dicTableData[2].star = new[] { 0, 0, 1, 0, 0 };
        finder.OnRealmAcitve(8);
        Assert.Equal(new List<int> { 3 }, data.ListRealmId);
        Assert.Equal(2, data.CurrentIntervalInfo[0]);
        // Index 2 of the interval info holds the rolled kill count.
        Assert.InRange(data.CurrentIntervalInfo[2], 12, 18);

        // A second call while the interval runs adds no realm.
        finder.OnRealmAcitve(8);
        Assert.Single(data.ListRealmId);

        // After the interval info is cleared, 50 falls outside every interval, so still no realm
        // is rolled.
        data.CurrentIntervalInfo = new[] { -1, -1, -1 };
        finder.OnRealmAcitve(50);
        Assert.Single(data.ListRealmId);

        // With three realms kept, nothing is rolled and the interval stays cleared at -1.
        data.ListRealmId = new List<int> { 1, 2, 3 };
        finder.OnRealmAcitve(8);
        Assert.Equal(3, data.ListRealmId.Count);
        Assert.Equal(-1, data.CurrentIntervalInfo[0]);
    }

    /// <summary>
    /// Realms are kept until their expiry: expired ones are dropped at the next area (unless a realm is
    /// being played), an open panel closes when its realm expires, and "later" keeps the realm.
    /// </summary>
    [Fact]
    public void RealmsExpireAndChallengeLaterKeepsThem()
    {
        ZalvanoPlayerData data = ZalvanoPlayerData.instance;
        RealmFinder finder = BuildRealmFinder();
        long now = ZalvanoPlayerData.GetUnixTimeNow;
        // Realm 1 has already expired; realm 2 has ten minutes left.
        data.ListRealmId = new List<int> { 1, 2 };
        data.ListRealmRemainTime = new List<long> { now - 1, now + 600 };
        // While a realm is selected for play, expired realms are kept.
        data.SelectRealmIdx = 0;
        finder.OnRealmAcitve(50);
        Assert.Equal(2, data.ListRealmId.Count);
        // -1 means no realm is selected; the expired realm and its time are then removed together,
        // so both lists keep the same positions.
        data.SelectRealmIdx = -1;
        finder.OnRealmAcitve(50);
        Assert.Equal(new List<int> { 2 }, data.ListRealmId);
        Assert.Equal(new List<long> { now + 600 }, data.ListRealmRemainTime);
        // A shorter realm found after a longer one expires first: only it goes.
        data.ListRealmId = new List<int> { 2, 1 };
        data.ListRealmRemainTime = new List<long> { now + 600, now - 1 };
        finder.OnRealmAcitve(50);
        Assert.Equal(new List<int> { 2 }, data.ListRealmId);
        Assert.Equal(new List<long> { now + 600 }, data.ListRealmRemainTime);

        // A newly found realm joins realm 2, which gives two stored times.
        finder.OnRealmAcitve(1);
        RealmUI panel = KillUntilRealmFound(finder);
        // Later closes the panel without a challenge, re-enables the realm button and keeps the
        // realm's time.
        panel.OnClickChallageLater();
        Assert.False(finder.isChallenge);
        Assert.Contains(EventManager.EventID.OnEnableRealmBtn, sent);
        Assert.Equal(2, data.ListRealmRemainTime.Count);

        // Both stored times are now in the past.
        data.ListRealmRemainTime = new List<long> { now - 1, now - 1 };
        // Reopening the panel by event makes it notice the expiry, raise RealmClearTimeOver and
        // close.
        EventManager.instance.SendEvent(EventManager.EventID.RealmUIOpen, RealmUI.AnimatorState.DEFAULT);
        RunUntil(() => sent.Contains(EventManager.EventID.RealmClearTimeOver) && Top<RealmUI>() == null);
        Assert.Single(data.ListRealmId);
        Assert.Empty(data.ListRealmRemainTime);
    }
}
