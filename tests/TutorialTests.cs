/*
 * Exercises tutorial lessons and menu badges. For lessons, the overlay prefab and tutorial table
 * are registered, Start runs TutorialManager.StartTutorial as a MovementEffects coroutine, and
 * tests drive it by sending EventManager events or tapping buttons. They then wait until the
 * overlay shows a given text and has stopped blocking touches, or until the lesson's flag is in
 * ListTutorialFlag and the overlay is gone. For badges, SetupBadges builds one MenuUITip per
 * TipLocation, Init runs TipManager.Init to completion, and Badge reports which of the red and
 * green images are on.
 */
using System;
using System.Collections.Generic;
using MovementEffects;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using State = TutorialManager.TUTORIAL_STATE;

/// <summary>Jobs 24-25: tutorial lessons (TutorialManager, TutorialUI) and menu badges (TipManager -> MenuUITip).</summary>
public class TutorialTests : GameTest
{
    /// <summary>
    /// Holds the argument array of each event that Listen caught, in the order it was sent.
    /// </summary>
    readonly List<object[]> sent = new List<object[]>();

    /// <summary>The UIManager and the "UI/ui_tutorial" overlay prefab with blank parts; the tutorial table loaded.</summary>
    static void SetupTutorial()
    {
        BuildUIManager();
        OverlayPrefab();
    }

    internal static void OverlayPrefab()
    {
        GameObject go = new GameObject("ui_tutorial");
        Engine.RegisterResource("AssetBundles/UI/ui_tutorial", go);
        TutorialUI tuto = go.AddComponent<TutorialUI>();
        tuto.canvasGroup = go.AddComponent<CanvasGroup>();
        tuto.imgBlock = Child<Image>(go, "block");
        tuto.tutoText = Child<Text>(go, "text");
        tuto.rectBg = Child<RectTransform>(go, "bg");
        tuto.rectArrow = Child<RectTransform>(go, "arrow");
        tuto.rectArrow.gameObject.AddComponent<SpriteRenderer>();
        tuto.tutoBtn = Child<Button>(go, "tutoBtn");
        // The tutorial table is loaded together with the overlay, because every lesson looks up
        // its step rows.
        LoadTable<TutorialTable>("tutorial");
    }

    /// <summary>
    /// The overlay is looked up on every access, so it reads as null once the overlay has been
    /// destroyed.
    /// </summary>
    static TutorialUI Overlay => UnityEngine.Object.FindObjectOfType<TutorialUI>();

    static void Start(State state)
    {
        // StartTutorial is an iterator, so calling it alone runs none of its body; it has to be
        // handed to Timing.
        Timing.RunCoroutine(TutorialManager.instance.StartTutorial(state));
    }

    /// <summary>Plays until the overlay shows the text and has stopped blocking touches.</summary>
    static void RunUntilShown(string text)
    {
        // The test needs both the text and a non-blocking overlay, so that a tap sent next is not
        // swallowed by the block image.
        RunUntil(() => Overlay != null && Overlay.tutoText.text == text && !Overlay.imgBlock.raycastTarget);
    }

    static bool Saved(State state)
    {
        // Lessons are saved as the int value of their state.
        return ZalvanoPlayerData.instance.ListTutorialFlag.Contains((int)state);
    }

    static void Send(EventManager.EventID id, params object[] args)
    {
        EventManager.instance.SendEvent(id, args);
    }

    void Listen(EventManager.EventID id)
    {
        EventManager.instance.RegisterEvent(id, args => sent.Add(args));
    }

    /// <summary>
    /// Ten attack taps move the lesson to its second step without saving it. Ten more taps save it
    /// and close the overlay.
    /// </summary>
    [Fact]
    public void AttackLessonAdvancesOnTapsAndIsSaved()
    {
        SetupTutorial();
        Start(State.ATTACK);
        RunUntilShown("Tap the enemy to attack!");
        Assert.True(TutorialManager.instance.IsDoingTutorial());

        for (int i = 0; i < 10; i++) Send(EventManager.EventID.BattleTapAttack);
        RunUntilShown("Keep tapping to defeat it!");
        Assert.False(Saved(State.ATTACK));
        for (int i = 0; i < 10; i++) Send(EventManager.EventID.BattleTapAttack);

        RunUntil(() => Saved(State.ATTACK) && Overlay == null);
        Assert.False(TutorialManager.instance.IsDoingTutorial());
    }

    [Fact]
    public void LevelUpLessonLocksOtherButtonsOpensTheCharacterMenuThenClearsOnTheLevelUp()
    {
        GearKit.Menu();
        GearKit.SkillUnlockPrefab();
        // The flag is removed so the lesson is not skipped as already done.
        ZalvanoPlayerData.instance.ListTutorialFlag.Remove((int)State.CHARACTER_LV_UP);
        ZalvanoPlayerData.instance.SP = 100;
        OverlayPrefab();
        MenuUIv3 menu = SettingsKit.BuildMenu();
        menu.uiCharacter = GearKit.Screen<CharacterUI>();
        menu.uiCharacter.btnAddExpPress.gameObject.AddComponent<Image>();
        // The menu button is wired to OnClickCharacterBtn in the same way the prefab does it.
        Clickable(Child<Transform>(menu.gameObject, "btnCharacter").gameObject, menu, "OnClickCharacterBtn");
        // This button is not on the lesson path. The test expects the lesson to lock it while
        // running and unlock it at the end.
        Button other = new GameObject("btnOther").AddComponent<Button>();

        Start(State.CHARACTER_LV_UP);
        RunUntilShown("Open the character menu.");
        Assert.False(other.interactable);
        // Button.OnPointerClick acts only when the button is active and interactable, so this
        // click also proves the lesson left this button usable.
        GameObject.Find("btnCharacter").GetComponent<Button>().OnPointerClick(new UnityEngine.EventSystems.PointerEventData(null));
        RunUntilShown("Hold the button to spend SP and level up.");
        Assert.True(menu.uiCharacter.gameObject.activeSelf);
        Assert.False(other.interactable);
        // Thirty frames without the hold do not save the lesson.
        for (int i = 0; i < 30; i++) Engine.Step();
        Assert.False(Saved(State.CHARACTER_LV_UP));

        menu.uiCharacter.OnPressDownBtnAddExp();           // the hold on the level-up button
        RunUntil(() => Saved(State.CHARACTER_LV_UP) && Overlay == null);
        Assert.True(other.interactable);
    }

    /// <summary>A button's onClick as the prefab sets it (a persistent call), so Instantiate's clones keep theirs.</summary>
    class PrefabClick : MonoBehaviour
    {
        public MonoBehaviour target;
        public string method;
        public object[] args;
        /// <summary>
        /// The listener is added in Awake, so each clone made by Instantiate registers its own
        /// listener. The method is looked up by name on every click; if no public method of that
        /// name exists, GetMethod returns null and the click throws.
        /// </summary>
        void Awake() { GetComponent<Button>().onClick.AddListener(() => target.GetType().GetMethod(method).Invoke(target, args)); }
    }

    internal static void Clickable(GameObject holder, MonoBehaviour target, string method, params object[] args)
    {
        // A Button is added only if none is there, so an existing one keeps its settings.
        if (holder.GetComponent<Button>() == null)
            holder.AddComponent<Button>();
        PrefabClick click = holder.AddComponent<PrefabClick>();
        click.target = target;
        click.method = method;
        click.args = args;
    }

    static void PlayLesson(State state)
    {
        Start(state);
        TapThrough(state);
    }

    /// <summary>
    /// Plays the lesson as a player: once a step is shown, the button under the object its table row
    /// names is tapped; steps with no target run on their own. Ends when the lesson is saved and closed.
    /// </summary>
    internal static void TapThrough(State state)
    {
        Dictionary<int, TutorialData> rows = TableManager.instance.GetLoadedTable<TutorialTable>("tutorial").dicTableData;
        // Remembers the last step tapped, so each step is tapped once even though the condition is
        // checked on every frame.
        int tapped = 0;
        RunUntil(() =>
        {
            int step = (int)TutorialManager.instance.tutorialStep;
            TutorialData row;
            // A tap is made only when all of these hold: the step is new and has a row, the
            // overlay shows that row's text, it is no longer blocking, and the row names a target.
            if (step != tapped && rows.TryGetValue(step, out row) && Overlay != null && !Overlay.imgBlock.raycastTarget && Overlay.tutoText.text == row.text && row.targetname != "")
            {
                // GameObject.Find returns only active objects, so the named target must be active
                // when its step is shown.
                Button target = GameObject.Find(row.targetname).GetComponentInChildren<Button>();
                // The target name is the assertion message, so a failure names the button that was
                // locked.
                Assert.True(target.interactable, row.targetname);
                target.OnPointerClick(new UnityEngine.EventSystems.PointerEventData(null));
                tapped = step;
            }
            return Saved(state) && Overlay == null && !TutorialManager.instance.IsDoingTutorial();
        }, 6000);
    }

    /// <summary>
    /// The weapon lesson that BattleScene waits for after a weapon drop: the menu's weapon button opens
    /// the equipment panel, the empty slot the swap list, its row equips the weapon and the panel reloads.
    /// </summary>
    [Fact]
    public void WeaponLessonOpensEachScreenByItsTargetAndEnds()
    {
        GearKit.Menu();
        ZalvanoPlayerData.instance.ListTutorialFlag.Remove((int)State.WEAPON_LV_UP);
        OverlayPrefab();
        LoadTable<TutorialTable>("tutorial");
        MenuUIv3 menu = SettingsKit.BuildMenu();
        menu.uiEquip = WeaponTests.EquipPanel();
        Clickable(Child<Transform>(menu.gameObject, "btnEquip").gameObject, menu, "OnClickEquipBtn");
        // Each of the five slot buttons calls OnClickEquipSlotBtn with its own index.
        for (int i = 0; i < 5; i++)
            Clickable(menu.uiEquip.listEquipItemUI[i].gameObject, menu.uiEquip, "OnClickEquipSlotBtn", i);
        WeaponChangeUIScrollItem row = WeaponTests.WeaponChangePrefab();
        Clickable(row.btnEquip.gameObject, row, "OnClickEquipBtn");
        ZalvanoPlayerData.instance.AddWeapon(1001);

        PlayLesson(State.WEAPON_LV_UP);
        // After the lesson, slot 0 holds the uid of the first owned weapon.
        Assert.Equal(ZalvanoPlayerData.instance.ListEquipData[0].uid, ZalvanoPlayerData.instance.GetCurrentCharacterData().CurrentEquipList[0]);
        Assert.True(menu.uiEquip.gameObject.activeSelf);
    }

    [Fact]
    public void SkillLessonClearsOnlyOnTheGeneralSkillButton()
    {
        SetupTutorial();
        Start(State.SKILL_BTN);
        RunUntilShown("Use a skill when you have enough TP.");
        // Argument 1 is not the general skill button, so after thirty frames the first text is
        // still shown.
        Send(EventManager.EventID.BattleSkillStart, 1);
        for (int i = 0; i < 30; i++) Engine.Step();
        Assert.Equal("Use a skill when you have enough TP.", Overlay.tutoText.text);

        // Argument 0 moves the lesson on to its next step.
        Send(EventManager.EventID.BattleSkillStart, 0);
        RunUntilShown("Skills have a cooldown.");
        RunUntil(() => Saved(State.SKILL_BTN) && Overlay == null);
    }

    [Fact]
    public void MoonMoonLessonRunsOnTimersAndStartsTheTenMinuteTrial()
    {
        SetupTutorial();
        // The listener is set up before the lesson starts, so the event sent during the lesson is
        // caught.
        Listen(EventManager.EventID.SettingsEnableMoonMoon);
        Start(State.FREE_MOON_MOON);
        RunUntilShown("MoonMoon's blessing!");
        RunUntilShown("Enjoy!");
        Assert.Equal(new object[] { true, true }, sent[0]);
        // The lesson set the end time before this value was computed, so the test allows a window
        // of five units below it.
        long expected = ZalvanoPlayerData.ToUnixTime(DateTime.UtcNow.AddMinutes(10));
        Assert.InRange(ZalvanoPlayerData.instance.tutorialMoonMoonEndingTime, expected - 5, expected);
        RunUntil(() => Saved(State.FREE_MOON_MOON) && Overlay == null);
    }

    [Fact]
    public void LessonsAlreadySavedOrNotNeededOrStartedDuringAnotherShowNothing()
    {
        SetupTutorial();
        // A lesson that is already saved shows no overlay, even after ten frames.
        ZalvanoPlayerData.instance.ListTutorialFlag.Add((int)State.ATTACK);
        Start(State.ATTACK);
        for (int i = 0; i < 10; i++) Engine.Step();
        Assert.Null(Overlay);

        // With partner 701 set as current, the summon lesson saves itself without showing the
        // overlay.
        ZalvanoPlayerData.instance.CurrentPartnerID = 701;
        Start(State.SUMMON_PARTNER);
        RunUntil(() => Saved(State.SUMMON_PARTNER));
        Assert.Null(Overlay);
        Assert.False(TutorialManager.instance.IsDoingTutorial());

        Start(State.PROGRESS);
        RunUntilShown("The bar shows your area progress.");
        // Starting a second lesson while one is showing lets the first one finish and leaves the
        // second unsaved.
        Start(State.BOSS_BATTLE);
        RunUntil(() => Saved(State.PROGRESS) && Overlay == null);
        Assert.False(Saved(State.BOSS_BATTLE));
    }

    [Fact]
    public void RatingLessonAsksAndOpensTheStorePageOnYes()
    {
        SetupTutorial();
        GameObject go = new GameObject("ui_commonInfo");
        Engine.RegisterResource("AssetBundles/UI/ui_commonInfo", go);
        go.AddComponent<CanvasGroup>();
        CommonInfoUI info = go.AddComponent<CommonInfoUI>();
        info.YesBtn = Child<Button>(go, "yes");
        Child<Text>(info.YesBtn.gameObject, "text");
        info.NoBtn = Child<Button>(go, "no");
        Child<Text>(info.NoBtn.gameObject, "text");
        // textTitle and textDesc are private instance fields, so they are assigned through
        // reflection.
        typeof(CommonInfoUI).GetField("textTitle", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(info, Child<Text>(go, "title"));
        typeof(CommonInfoUI).GetField("textDesc", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(info, Child<Text>(go, "desc"));
        List<string> logs = new List<string>();
        // Every log message is kept; the store link shows up as a logged OpenURL message that the
        // test waits for.
        Application.LogCallback log = (message, trace, type) => logs.Add(message);
        Application.logMessageReceived += log;
        try
        {
            Start(State.RATING);
            RunUntil(() => UnityEngine.Object.FindObjectOfType<CommonInfoUI>() != null);
            // The lesson is saved once the question is shown, before any answer.
            RunUntil(() => Saved(State.RATING));
            UnityEngine.Object.FindObjectOfType<CommonInfoUI>().OnClickYesBtn();
            RunUntil(() => logs.Contains("Application.OpenURL: http://play.google.com/store/apps/details?id=" + Application.identifier));
        }
        finally
        {
            Application.logMessageReceived -= log;
        }
    }

    // ---- Job 25: badges ----

    /// <summary>One badge per menu location, as the menu prefab holds them; the tables TipManager reads loaded.</summary>
    static Dictionary<TipManager.TipLocation, MenuUITip> SetupBadges()
    {
        LoadTable<CharacterTable>("character");
        LoadTable<SkillTable>("skill");
        LoadTable<PartnerTable>("partner");
        LoadTable<PartnerRankupTable>("partner_rankup");
        LoadTable<PartnerCollectTable>("partner_collect");
        LoadTable<WeaponTable>("weapon");
        LoadTable<WeaponStatTable>("weapon_stat");
        LoadTable<IndexSetTable>("indexSet");
        Dictionary<TipManager.TipLocation, MenuUITip> badges = new Dictionary<TipManager.TipLocation, MenuUITip>();
        GameObject menu = new GameObject("menu");
        foreach (TipManager.TipLocation location in Enum.GetValues(typeof(TipManager.TipLocation)))
        {
            GameObject go = new GameObject(location.ToString());
            // The object stays inactive while its fields are assigned. Awake and OnEnable then run
            // only at SetActive(true), when the images are already set.
            go.SetActive(false);
            go.transform.SetParent(menu.transform);
            MenuUITip tip = go.AddComponent<MenuUITip>();
            tip.tipLocation = location;
            tip.imageTip_green = Child<Transform>(go, "green").gameObject;
            tip.imageTip_red = Child<Transform>(go, "red").gameObject;
            go.SetActive(true);
            badges[location] = tip;
        }
        return badges;
    }

    static string Badge(MenuUITip tip)
    {
        bool red = tip.imageTip_red.activeSelf, green = tip.imageTip_green.activeSelf;
        // Reports "both", "red", "green" or "none", depending on which badge images are active.
        return red && green ? "both" : red ? "red" : green ? "green" : "none";
    }

    static void Init()
    {
        bool done = false;
        // Done wraps Init so that the flag is set only after Init has run to its end.
        Timing.RunCoroutine(Done(TipManager.instance.Init(), () => done = true));
        RunUntil(() => done);
    }

    static IEnumerator<float> Done(IEnumerator<float> routine, Action then)
    {
        // WaitUntilDone holds this coroutine until the inner one has finished; only then is the
        // callback run.
        yield return Timing.WaitUntilDone(Timing.RunCoroutine(routine));
        then();
    }

    [Fact]
    public void InitShowsEveryBadgeThatIsDueAndHidesThemOnceNothingIs()
    {
        var badges = SetupBadges();
        ZalvanoPlayerData data = ZalvanoPlayerData.instance;
        data.GetCurrentCharacterData().Level = 10;   // ads reward from level 10, never watched
        data.SP = 100000;                            // enough to level up and to enhance
        // A stored 0 marks the rune as new. The later setting to 1 clears it.
        PlayerPrefs.SetInt("zalvano_tips_rune_new_2", 0);
        data.AddItemCount(702, 3);                   // enough cards to summon MoonMoon (star 2)
        data.AddWeapon(1001);                        // owned, not equipped, slots free
        PlayerPrefs.SetInt("zalvano_tips_home_top_setting701", 0);

        Init();
        Assert.Equal("red", Badge(badges[TipManager.TipLocation.BTN_CHARACTER]));
        Assert.Equal("red", Badge(badges[TipManager.TipLocation.CHARACTER_UI_RUNE]));
        Assert.Equal("red", Badge(badges[TipManager.TipLocation.BTN_PARTNER]));
        Assert.Equal("red", Badge(badges[TipManager.TipLocation.BTN_WEAPON]));
        Assert.Equal("red", Badge(badges[TipManager.TipLocation.BTN_SETTING]));
        Assert.Equal("red", Badge(badges[TipManager.TipLocation.BTN_INDEX]));

        // Each condition is undone in turn, and the ads reward is stamped as now, so a second Init
        // must turn every badge off.
        data.SP = 0;
        PlayerPrefs.SetInt("zalvano_tips_rune_new_2", 1);
        data.AddItemCount(702, -3);
        data.ListEquipData.Clear();
        data.LastAdsRewardTime = DateTime.UtcNow.Ticks;
        PlayerPrefs.SetInt("zalvano_tips_home_top_setting701", 1);
        Init();
        foreach (MenuUITip tip in badges.Values)
            Assert.Equal("none", Badge(tip));
    }

    [Fact]
    public void CharacterBadgeIsGreenForALevelUpAndRedWhileARuneIsNew()
    {
        var badges = SetupBadges();
        MenuUITip character = badges[TipManager.TipLocation.BTN_CHARACTER];
        ZalvanoPlayerData data = ZalvanoPlayerData.instance;
        data.GetCurrentCharacterData().Exp = 4;
        data.SP = 5;                                  // level 1 costs 10: 6 more needed
        Init();
        Assert.Equal("none", Badge(character));
        data.SP = 6;
        // The check is run directly, and one frame lets the badge image update.
        TipManager.instance.CheckCharacterLvTip();
        Engine.Step();
        Assert.Equal("green", Badge(character));

        // The rune unlock screen stores the rune as new under its skill id and opens the badge.
        PlayerPrefs.SetInt(string.Format(TipManager.instance.KEY_TIP_RUNE_NEW, 7), 0);
        // CheckAllRuneTip returns true while any rune is new. Red then replaces green, because
        // Badge would report "both" if green stayed on.
        Assert.True(TipManager.instance.CheckAllRuneTip(true));
        Assert.Equal("red", Badge(character));
        Assert.Equal("red", Badge(badges[TipManager.TipLocation.CHARACTER_UI_RUNE]));

        PlayerPrefs.SetInt(string.Format(TipManager.instance.KEY_TIP_RUNE_NEW, 7), 1);
        Assert.False(TipManager.instance.CheckAllRuneTip(true));
        Engine.Step();
        Assert.Equal("green", Badge(character));
    }

    [Fact]
    public void WeaponBadgeIsGreenWhenAnEquippedWeaponCanBeEnhancedAndRedForAFreeSlotWithSpareGear()
    {
        var badges = SetupBadges();
        MenuUITip weapon = badges[TipManager.TipLocation.BTN_WEAPON];
        ZalvanoPlayerData data = ZalvanoPlayerData.instance;
        ZalvanoEquipData sword = new ZalvanoEquipData(1001, 1) { uid = 1 };
        data.ListEquipData.Add(sword);
        data.GetCurrentCharacterData().SetEquip(0, 1);
        data.SP = 150;
        sword.exp = 50;                               // level 1 needs 200
        Init();
        Assert.Equal("green", Badge(weapon));

        sword.level = 5;                              // max level of 1001
        // At max level with no spare weapon, the badge is off.
        TipManager.instance.CheckWeaponTipState();
        Assert.Equal("none", Badge(weapon));

        // A second weapon that is not equipped, while a slot is free, turns the badge red.
        data.ListEquipData.Add(new ZalvanoEquipData(2001, 1) { uid = 2 });
        TipManager.instance.CheckWeaponTipState();
        Assert.Equal("red", Badge(weapon));
    }

    [Fact]
    public void PartnerBadgeIsGreenForARankUpAndRedForAPendingCollectionReward()
    {
        var badges = SetupBadges();
        MenuUITip partner = badges[TipManager.TipLocation.BTN_PARTNER];
        ZalvanoPlayerData data = ZalvanoPlayerData.instance;
        data.UnlockPartner(701);                      // rank 1, star 1: 2 cards to rank up
        data.CurrentPartnerCollectID = 2;             // needs one partner of rank 2: not yet
        data.AddItemCount(701, 2);
        Init();
        Assert.Equal("green", Badge(partner));

        // With one card fewer than the rank-up needs, the badge goes off.
        data.AddItemCount(701, -1);
        TipManager.instance.CheckPartnerCardState();
        Engine.Step();
        Assert.Equal("none", Badge(partner));

        data.CurrentPartnerCollectID = 1;             // one partner of rank 1: reward ready
        TipManager.instance.CheckPartnerCardState();
        Engine.Step();
        Assert.Equal("red", Badge(partner));
    }

    [Fact]
    public void FirstSummonTurnsThePartnerBadgeGreenForTheRankUpAndRaisesTheHomeSettingBadge()
    {
        var badges = SetupBadges();
        ZalvanoPlayerData.instance.AddItemCount(701, 4);   // star 1: summon 2 cards, rank 1 -> 2 another 2
        PartnerInfoUI info = PartnerTests.OpenInfo(PartnerTests.Items(PartnerTests.OpenPartners())[0]);
        // Before the summon, enough cards to summon turn the badge red.
        Assert.Equal("red", Badge(badges[TipManager.TipLocation.BTN_PARTNER]));
        Assert.Equal("none", Badge(badges[TipManager.TipLocation.BTN_INDEX]));

        // After the summon, the remaining cards are enough for a rank-up, which is green. The
        // partner's home appearance is new, so the index badge turns red.
        info.OnClickSummonBtn();
        Engine.Step();
        Assert.Equal("green", Badge(badges[TipManager.TipLocation.BTN_PARTNER]));
        Assert.Equal("red", Badge(badges[TipManager.TipLocation.BTN_INDEX]));   // Aria's home appearance is new
        Assert.True(TipManager.instance.CheckSingleHomeTopSettingTip(701));
    }

    [Fact]
    public void AdsBadgeWaitsSixHoursAfterTheLastRewardFromLevelTen()
    {
        var badges = SetupBadges();
        MenuUITip ads = badges[TipManager.TipLocation.BTN_SETTING];
        ZalvanoPlayerData data = ZalvanoPlayerData.instance;
        // A last reward time of 0 still shows nothing, because the level is below 10.
        data.LastAdsRewardTime = 0;
        Init();
        Assert.Equal("none", Badge(ads));               // level 1: no ads reward yet

        data.GetCurrentCharacterData().Level = 10;
        // Five hours after the last reward is too early, and six hours and one minute is enough;
        // the cut-off lies between the two.
        data.LastAdsRewardTime = DateTime.UtcNow.AddHours(-5).Ticks;
        Assert.False(TipManager.instance.CheckAdsRewardTime());
        Assert.Equal("none", Badge(ads));
        data.LastAdsRewardTime = DateTime.UtcNow.AddHours(-6).AddMinutes(-1).Ticks;
        Assert.True(TipManager.instance.CheckAdsRewardTime());
        Assert.Equal("red", Badge(ads));
    }
}
