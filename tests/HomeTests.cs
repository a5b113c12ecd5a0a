using System;
using System.Collections.Generic;
using Assets.SimpleAndroidNotifications;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Jobs 15-16: the home screen (BP, navigation, appearance, chatter, lifecycle) and the offline reward.</summary>
public class HomeTests : GameTest
{
    /// <summary>
    /// Collects every logged exception with its stack, so a test can assert that nothing threw
    /// inside engine callbacks.
    /// </summary>
    internal static readonly List<string> Exceptions = new List<string>();

    /// <summary>
    /// The log hook is added once per test class, not once per instance, so each exception is
    /// recorded only once.
    /// </summary>
    static HomeTests()
    {
        Application.logMessageReceived += (text, stack, type) => { if (type == LogType.Exception) Exceptions.Add(text + stack); };
    }

    public HomeTests()
    {
        // xUnit builds a new instance for each test, so this drops exceptions recorded by earlier
        // tests.
        Exceptions.Clear();
    }

    HomeTopController home;
    HomeTopUI ui;
    readonly List<EventManager.EventID> sent = new List<EventManager.EventID>();

    static long Now { get { return ZalvanoPlayerData.GetUnixTimeNow; } }

    /// <summary>A prefab that UIManager.OpenUI loads at "AssetBundles/UI/name".</summary>
    internal static T UiPrefab<T>(string name) where T : Component
    {
        GameObject go = new GameObject(name);
        Engine.RegisterResource("AssetBundles/UI/" + name, go);
        go.AddComponent<RectTransform>();
        go.AddComponent<CanvasGroup>();
        return go.AddComponent<T>();
    }

    /// <summary>The scene's UIManager with the common dialog prefab, and the host's scenes and loading screens.</summary>
    internal static void BuildUi()
    {
        Startup.AddScenes();
        BuildUIManager();

        CommonInfoUI info = UiPrefab<CommonInfoUI>("ui_commonInfo");
        info.YesBtn = Child<Button>(info.gameObject, "yes");
        Child<Text>(info.YesBtn.gameObject, "text");
        info.NoBtn = Child<Button>(info.gameObject, "no");
        Child<Text>(info.NoBtn.gameObject, "text");
        Set(info, "textTitle", Child<Text>(info.gameObject, "title"));
        Set(info, "textDesc", Child<Text>(info.gameObject, "desc"));
    }

    static void Art(string path, bool tachie)
    {
        // The object is named after the part after the first '/', e.g. "Tachie/tachie_aria" gives
        // "tachie_aria". Its instance is then named "tachie_aria(Clone)", as the asserts expect.
        GameObject go = new GameObject(path.Substring(path.IndexOf('/') + 1));
        Engine.RegisterResource("AssetBundles/" + path, go);
        go.AddComponent<RectTransform>();
        // Tachie art gets the eye and mouth animators and the image that CharacterTachieController
        // refers to.
        if (tachie)
        {
            CharacterTachieController t = go.AddComponent<CharacterTachieController>();
            t.animatorEye_0 = Child<Animator>(go, "eye");
            t.animatorMouth_0 = Child<Animator>(go, "mouth");
            t.imageCharacter = Child<Image>(go, "image");
        }
    }

    /// <summary>The "HomeTop" scene: HomeTopController with HomeTopUI and blank parts, backdrops and tachie art as resources.</summary>
    void BuildHome()
    {
        LoadTable<CharacterTable>("character");
        LoadTable<SkillTable>("skill");
        LoadTable<WeaponTable>("weapon");
        LoadTable<WeaponStatTable>("weapon_stat");
        LoadTable<PartnerTable>("partner");
        LoadTable<PartnerRankupTable>("partner_rankup");
        LoadTable<PartnerCollectTable>("partner_collect");
        LoadTable<IndexSetTable>("indexSet");
        LoadTable<OfflineRewardTable>("offline_reward");
        BuildUi();
        Art("BattleBG/bg_town", false);
        Art("BattleBG/bg_forest", false);
        Art("Tachie/tachie_zalvano", true);
        Art("Tachie/tachie_aria", true);

        GameObject root = new GameObject("HomeTop");
        // The root stays inactive while its fields are wired. Unity defers Awake and OnEnable on
        // an inactive object, so they only run at SetActive(true), with every reference already
        // set.
        root.SetActive(false);
        ui = root.AddComponent<HomeTopUI>();
        ui.BgPos = Child<Transform>(root, "bg");
        ui.TachiePos = Child<Transform>(root, "tachie");
        ui.FadeBg = Child<RectTransform>(root, "fade");
        ui.textBpRecover = Child<Text>(root, "bpRecover");
        ui.textQuestProgress = Child<Text>(root, "quest");
        ui.textCharaDialog = Child<Text>(root, "dialog");
        ui.textCharaDialog.gameObject.AddComponent<ZalvanoTypewriterEffect>();
        ui.textNowBp = Child<Text>(root, "bp");
        // There is one icon per point of bpMax. ActiveBpIcons counts the ones shown.
        ui.objBP = new GameObject[ZalvanoDefineScriptableObject.instance.bpMax];
        for (int i = 0; i < ui.objBP.Length; i++)
            ui.objBP[i] = Child<Transform>(root, "bp" + i).gameObject;
        ui.needFadeObjs = new[] { Child<RectTransform>(root, "hud") };
        ui.dialogAnimator = Child<Animator>(root, "bubble");
        ui.ReturnBtn = Child<Transform>(root, "return").gameObject;
        home = root.AddComponent<HomeTopController>();
        home.homeTopUI = ui;
        root.SetActive(true);
        // Every event id gets a recorder, so tests can check which events the home screen sent.
        foreach (EventManager.EventID id in Enum.GetValues(typeof(EventManager.EventID)))
        {
            EventManager.EventID ev = id;
            EventManager.instance.RegisterEvent(ev, args => sent.Add(ev));
        }
        // Building is done once loading has finished and the click lock is released.
        RunUntil(() => ui.isLoadingComplete && !ui.isClick);
    }

    int ActiveBpIcons { get { return Array.FindAll(ui.objBP, o => o.activeSelf).Length; } }

    [Fact]
    public void HomeScreenBuildsWithRecoveredBpAndReturnsToBattle()
    {
        // BP is 1 and its full-recovery time is 10 s in the past, so opening the screen must
        // refill BP to BP_MAX.
        ZalvanoPlayerData.instance.BP = 1;
        ZalvanoPlayerData.instance.BpRecoverTime = Now - 10;
        BuildHome();

        // With no saved appearance, the town backdrop and the zalvano tachie are shown.
        Assert.Equal("bg_town(Clone)", ui.BgPos.GetChild(0).name);
        Assert.Equal("tachie_zalvano(Clone)", ui.TachiePos.GetChild(0).name);
        Assert.Equal(ZalvanoPlayerData.instance.BP_MAX, ZalvanoPlayerData.instance.BP);
        Assert.Equal(ZalvanoPlayerData.instance.BP_MAX.ToString(), ui.textNowBp.text);
        Assert.Equal(ZalvanoPlayerData.instance.BP_MAX, ActiveBpIcons);
        Assert.True(ui.ReturnBtn.activeSelf);

        ui.OnClickReturnBattleBtn();
        RunUntil(() => SceneManager.instance.CurrentSceneName == SceneManager.SCENE_NAME_BATTLE);
        Assert.True(TutorialManager.instance.IsCompleteTutorial(TutorialManager.TUTORIAL_STATE.RETURN_BATTLE));
        Assert.Empty(Exceptions);
    }

    [Fact]
    public void BpIsLeftAloneWhileAFullRecoveryIsPendingAndCountsDownToTheNextPoint()
    {
        // UpdateBpState's in-between steps are not checked here (their BP value is SLIPS' mend).
        int interval = ZalvanoDefineScriptableObject.instance.bpRecoverTime;
        ZalvanoPlayerData.instance.BP = 0;
        // BP is 0 and full recovery is 5 s short of BP_MAX whole intervals away, so no point has
        // come back yet.
        ZalvanoPlayerData.instance.BpRecoverTime = Now + interval * ZalvanoPlayerData.instance.BP_MAX - 5;
        BuildHome();

        Assert.Equal(0, ZalvanoPlayerData.instance.BP);
        Assert.Equal(0, ActiveBpIcons);
        Assert.Equal("UI_HOME_TOP_BP_RECOVER", ui.textBpRecover.text);   // the countdown line (no text table loaded)

        // With the recovery time now past, the update event refills BP and clears the countdown
        // line.
        ZalvanoPlayerData.instance.BpRecoverTime = Now - 1;
        EventManager.instance.SendEvent(EventManager.EventID.HomeTopUpdateBp);
        Assert.Equal(ZalvanoPlayerData.instance.BP_MAX, ZalvanoPlayerData.instance.BP);
        Assert.Equal("", ui.textBpRecover.text);
    }

    [Fact]
    public void NavigationButtonsOpenTheirScreensAndAFullBagOffersSpaceInstead()
    {
        UiPrefab<FieldOfGodUI>("ui_field_of_god");
        UiPrefab<MainStoryUI>("ui_mainStory");
        UiPrefab<StoryReviewUI>("ui_story_review");
        UiPrefab<CommonCostInfoUI>("ui_commonCostInfo");
        BuildHome();

        ui.OnClickTheFieldOfGodBtn();
        RunUntil(() => Top<FieldOfGodUI>() != null);
        // Each button sets isClick, and the opened screens stay open, so the lock is cleared by
        // hand before the next press.
        ui.isClick = false;
        ui.OnClickMainQuestBtn();
        RunUntil(() => Top<MainStoryUI>() != null);
        ui.isClick = false;
        ui.OnClickcReviewStoryBtn();
        RunUntil(() => Top<StoryReviewUI>() != null);
        ui.isClick = false;

        // With no bag space, the main-quest button offers the space dialog instead of the story
        // screen.
        ZalvanoPlayerData.instance.bagSpace = 0;
        ui.OnClickMainQuestBtn();
        RunUntil(() => Top<CommonCostInfoUI>() != null);
    }

    /// <summary>MenuUI's story button opens the chooser again after the character button closed it.</summary>
    [Fact]
    public void MenuStoryButtonReopensTheChooserClosedByTheCharacterButton()
    {
        BuildUi();
        UiPrefab<SelectStoryMenuUI>("ui_menu_select_story");
        UiPrefab<ZalvanoUIBase>("ui_skill_enhance");
        MenuUI menu = new GameObject("Menu").AddComponent<MenuUI>();

        menu.OnClickStory();
        RunUntil(() => Top<SelectStoryMenuUI>() != null);
        menu.OnClickCharacter();
        // The character button's screen is registered as a plain ZalvanoUIBase, so it is told
        // apart by its name.
        RunUntil(() => Top<ZalvanoUIBase>() != null && Top<ZalvanoUIBase>().name.StartsWith("ui_skill_enhance"));
        menu.OnClickStory();
        RunUntil(() => Top<SelectStoryMenuUI>() != null);
    }

    /// <summary>
    /// Builds the appearance dialog with one template unit per tab, opens it, and clicks the
    /// character entry with the given id. An id that is not listed leaves picked null and throws.
    /// </summary>
    IndexSetUiUnit OpenAppearanceAndPick(int indexSetId)
    {
        IndexSetUI set = UiPrefab<IndexSetUI>("ui_index_set");
        foreach (string tab in new[] { "Chara", "Bg" })
        {
            IndexSetUiUnit unit = Child<IndexSetUiUnit>(set.gameObject, "unit" + tab);
            unit.iconPos = unit.transform;
            unit.imgBg = Child<Image>(unit.gameObject, "bg");
            unit.textBgName = Child<Text>(unit.gameObject, "name");
            unit.imgTip = Child<Transform>(unit.gameObject, "tip").gameObject;
            // Templates stay inactive, so only the entries cloned under the content are counted.
            unit.gameObject.SetActive(false);
            Transform content = Child<Transform>(set.gameObject, "content" + tab);
            GameObject view = Child<Transform>(set.gameObject, "view" + tab).gameObject;
            if (tab == "Chara") { set.unitChara = unit; set.contentChara = content; set.scrollViewChara = view; }
            else { set.unitBg = unit; set.contentBg = content; set.scrollViewBg = view; }
        }
        ui.OnClickcChangeSettingBtn();
        // Two character entries are expected from the loaded indexSet table.
        RunUntil(() => Top<IndexSetUI>() != null && Top<IndexSetUI>().contentChara.childCount == 2);
        IndexSetUiUnit picked = null;
        foreach (Transform t in Top<IndexSetUI>().contentChara)
            if (t.GetComponent<IndexSetUiUnit>().m_IndexSetData.id == indexSetId)
                picked = t.GetComponent<IndexSetUiUnit>();
        picked.OnClickUnit();
        // The condition never holds, so all 20 frames are run to let the preview settle.
        Engine.Run(() => false, 20);
        return picked;
    }

    [Fact]
    public void AppearanceChangeSavesAnUnlockedCharacterAndRevertsALockedOne()
    {
        BuildHome();
        OpenAppearanceAndPick(3);                       // Aria needs partner 701: locked
        Top<IndexSetUI>().OnClickSaveSettingBtn();
        Engine.Run(() => false, 30);
        // Saving a locked character keeps the stored id 1 and the zalvano tachie.
        Assert.Equal(1, PlayerPrefs.GetInt(HomeTopUI.PLAYER_PREFS_CHARA_ID));
        Assert.Equal("tachie_zalvano(Clone)", ui.TachiePos.GetChild(ui.TachiePos.childCount - 1).name);

        ZalvanoPlayerData.instance.UnlockPartner(701);
        OpenAppearanceAndPick(3);
        // Picking already swaps the tachie to the preview, before saving.
        Assert.Equal("tachie_aria(Clone)", ui.TachiePos.GetChild(ui.TachiePos.childCount - 1).name);
        Top<IndexSetUI>().OnClickSaveSettingBtn();
        Engine.Run(() => false, 30);
        Assert.Equal(3, PlayerPrefs.GetInt(HomeTopUI.PLAYER_PREFS_CHARA_ID));
        Assert.Equal(2, PlayerPrefs.GetInt(HomeTopUI.PLAYER_PREFS_BG_ID));
        // After saving, only one tachie is left under TachiePos.
        Assert.Equal(1, ui.TachiePos.childCount);
        Assert.Empty(Exceptions);
    }

    [Fact]
    public void ChatterSpeaksTheCharactersClearedLinesNeverTheSameTwiceInARow()
    {
        // Only lines of cleared areas up to id 2 may be spoken. These are the two strings below.
        ZalvanoPlayerData.instance.ClearAreaMaxId = 2;
        BuildHome();
        // last starts null, so the first round cannot fail the repeat check.
        string last = null;
        // Twenty rounds give a repeat of the previous line many chances to show.
        for (int i = 0; i < 20; i++)
        {
            ui.OnClickTachieBtn();
            Assert.True(ui.isClick);
            RunUntil(() => !ui.isClick);
            Assert.Contains(ui.textCharaDialog.text, new[] { "Ready when you are.", "The forest awaits beyond the gate." });
            Assert.NotEqual(last, ui.textCharaDialog.text);
            last = ui.textCharaDialog.text;
        }
    }

    [Fact]
    public void EscapeAsksBeforeQuittingAndTheQuitSavesTheLeaveTime()
    {
        BuildHome();
        EventManager.instance.SendEvent(EventManager.EventID.MenuUiClickEscape);
        RunUntil(() => Top<CommonInfoUI>() != null);
        Top<CommonInfoUI>().OnClickNoBtn();
        Engine.Run(() => false, 20);
        // Answering no keeps the game running.
        Assert.False(Engine.quitRequested);

        EventManager.instance.SendEvent(EventManager.EventID.MenuUiClickEscape);
        RunUntil(() => Top<CommonInfoUI>() != null);
        Top<CommonInfoUI>().OnClickYesBtn();
        // Steps at most 20 frames, stopping as soon as quitting is requested.
        for (int i = 0; i < 20 && !Engine.quitRequested; i++)
            Engine.Step();
        Assert.True(Engine.quitRequested);
        Engine.Step();                                   // the frame that sends OnApplicationQuit
        ZalvanoPlayerData.LoadFromPlayerPrefs();
        // The saved leave time lies within the last 5 s.
        Assert.InRange(ZalvanoPlayerData.instance.leaveUnixTime, Now - 5, Now);
    }

    // ---- Job 16: offline reward ----

    [Fact]
    public void OfflineMinutesBecomeSpClaimedFromTheOfflineRewardPopup()
    {
        OfflineRewardUI prefab = UiPrefab<OfflineRewardUI>("ui_offline_reward");
        prefab.textRewardSp = Child<Text>(prefab.gameObject, "sp");
        prefab.textPartnerTotalAtk = Child<Text>(prefab.gameObject, "atk");
        ZalvanoPlayerData.instance.UnlockPartner(701);       // rank 1, star 1: ATK 10 -> 1 SP a minute
        // 90 minutes away at 1 SP a minute gives 90 SP.
        ZalvanoPlayerData.instance.LastOfflineRewardTime = DateTime.UtcNow.AddMinutes(-90).Ticks;
        BuildHome();
        Assert.Contains(EventManager.EventID.MenuUiEnableOfflineRewardBtn, sent);
        Assert.Equal(90, ZalvanoPlayerData.instance.TotalOfflineRewardSP);

        UIManager.instance.OpenUI<OfflineRewardUI>("UI/ui_offline_reward");
        RunUntil(() => Top<OfflineRewardUI>() != null);
        // One more frame lets the popup fill its text.
        Engine.Step();
        Assert.Equal("X 90", Top<OfflineRewardUI>().textRewardSp.text);
        Top<OfflineRewardUI>().OnClickYesBtn();

        Assert.Equal(90L, (long)ZalvanoPlayerData.instance.SP);
        Assert.Equal(0, ZalvanoPlayerData.instance.TotalOfflineRewardSP);
        // Reloading from prefs shows that the claim was saved, not only changed in memory.
        ZalvanoPlayerData.LoadFromPlayerPrefs();
        Assert.Equal(0, ZalvanoPlayerData.instance.TotalOfflineRewardSP);
        Assert.Empty(Exceptions);
    }

    [Fact]
    public void OfflineSpIsCappedByTheTableAndClaimableFromTenMinutesWorth()
    {
        LoadTable<OfflineRewardTable>("offline_reward");
        ZalvanoPlayerData data = ZalvanoPlayerData.instance;   // ATK 250: row 2, 2 SP a minute, cap 1500
        // 2000 minutes at 2 SP a minute would be 4000, but the table caps it at 1500. The time is
        // then reset to 0.
        data.LastOfflineRewardTime = DateTime.UtcNow.AddMinutes(-2000).Ticks;
        Assert.True(data.CalculateOfflineReward(250));
        Assert.Equal(1500, data.TotalOfflineRewardSP);
        Assert.Equal(0, data.LastOfflineRewardTime);
        Assert.False(data.CalculateOfflineReward(250));          // the same absence is not counted twice
        Assert.Equal(1500, data.TotalOfflineRewardSP);

        data.TotalOfflineRewardSP = 0;
        // 4 minutes gives 8 SP, under ten minutes' worth (20), so it is not claimable yet.
        data.LastOfflineRewardTime = DateTime.UtcNow.AddMinutes(-4).Ticks;
        Assert.False(data.CalculateOfflineReward(250));
        Assert.Equal(8, data.TotalOfflineRewardSP);
        Assert.False(data.CheckOfflineReward(250));
        // 6 more minutes add 12, for 20 in all, which reaches ten minutes' worth.
        data.LastOfflineRewardTime = DateTime.UtcNow.AddMinutes(-6).Ticks;
        Assert.True(data.CalculateOfflineReward(250));
        Assert.True(data.CheckOfflineReward(250));

        // At ATK 0 an hour adds nothing, and the earlier 20 SP stay.
        data.LastOfflineRewardTime = DateTime.UtcNow.AddMinutes(-60).Ticks;
        Assert.False(data.CalculateOfflineReward(0));            // no partners: nothing accrues
        Assert.Equal(20, data.TotalOfflineRewardSP);
    }

    [Fact]
    public void ClockRollbackFlagsTheCheaterAndVoidsTheReward()
    {
        LoadTable<OfflineRewardTable>("offline_reward");
        ZalvanoPlayerData data = ZalvanoPlayerData.instance;
        data.TotalOfflineRewardSP = 500;
        // A last reward time 26 h ahead of now looks like a clock moved back. It sets the cheater
        // flag, voids the SP, and is saved.
        data.LastOfflineRewardTime = DateTime.UtcNow.AddHours(26).Ticks;   // a day and 2 h back
        Assert.False(data.CalculateOfflineReward(250));
        Assert.True(data.IsCheater);
        Assert.False(data.CheckOfflineReward(250));
        Assert.Equal(0, data.GetOfflineRewardSp());
        ZalvanoPlayerData.LoadFromPlayerPrefs();
        Assert.True(ZalvanoPlayerData.instance.IsCheater);
    }

    [Fact]
    public void PauseSchedulesRemindersAndSavesResumeCancelsThemAndCatchesAClockMovedBack()
    {
        ZalvanoPlayerData.instance.UnlockPartner(701);           // row 1: 1 SP a minute, cap 600
        // The ads reward was taken an hour ago, and BP is full in 3600 s.
        ZalvanoPlayerData.instance.LastAdsRewardTime = DateTime.UtcNow.AddHours(-1).Ticks;
        ZalvanoPlayerData.instance.BpRecoverTime = Now + 3600;
        BuildHome();

        Engine.Pause(true);
        List<NotificationParams> reminders = NotificationManager.Scheduled;
        // Reminders come in this order. First is the offline cap, 600 SP at 1 a minute, which is
        // 600 minutes. Next is one about 5 h ahead. Last is the BP refill 60 minutes ahead.
        Assert.Equal(3, reminders.Count);
        Assert.Equal(TimeSpan.FromMinutes(600), reminders[0].Delay);
        Assert.InRange(reminders[1].Delay.TotalMinutes, 299, 300);
        Assert.InRange(reminders[2].Delay.TotalMinutes, 59, 60);
        ZalvanoPlayerData.LoadFromPlayerPrefs();
        Assert.NotEqual(0, ZalvanoPlayerData.instance.LastOfflineRewardTime);
        Assert.InRange(ZalvanoPlayerData.instance.leaveUnixTime, Now - 5, Now);

        // A leave time 600 s ahead makes the resume look like a clock moved back.
        ZalvanoPlayerData.instance.leaveUnixTime = Now + 600;
        Engine.Pause(false);
        Assert.Empty(NotificationManager.Scheduled);
        Assert.True(ZalvanoPlayerData.instance.IsCheater);
        Assert.Contains(EventManager.EventID.HomeTopUpdateBp, sent);

        // Reminders are switched off and the cheater flag is cleared, so the empty list is due to
        // the setting alone.
        PlayerPrefs.SetInt("zalvano_settings_notification", 0);
        ZalvanoPlayerData.instance.IsCheater = false;
        Engine.Pause(true);
        Assert.Empty(NotificationManager.Scheduled);
    }
}
