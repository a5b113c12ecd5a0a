using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>Jobs 5-8: the battle (area, mobs, tap attack, loot; skills; fairy and partner; bosses, death, retire).</summary>
public class BattleTests : GameTest
{
    BattleScene scene;
    readonly List<object[]> sent = new List<object[]>();

    /// <summary>
    /// The "Battle" scene as the build holds it, as small as the flow allows: the UIManager and
    /// loading screen, BattleScene with blank parts on its serialized fields, the hero, and the mob
    /// models (Battle/model) and backgrounds (BattleBG/background) registered as resources.
    /// </summary>
    void BuildBattle(int areaID)
    {
        foreach (TutorialManager.TUTORIAL_STATE t in Enum.GetValues(typeof(TutorialManager.TUTORIAL_STATE)))
            ZalvanoPlayerData.instance.ListTutorialFlag.Add((int)t);
        ZalvanoPlayerData.instance.CurrentAreaID = areaID;
        ZalvanoPlayerData.instance.LastAreaID = areaID;
        Startup.AddScenes();

        BuildUIManager();

        foreach (string model in new[] { "mob_slime", "mob_goblin", "boss_guardian", "boss_king", "boss_realm", "mob_wolf" })
        {
            if (Resources.Load("AssetBundles/Battle/" + model) != null)
                continue;                                 // a boss model the test made
            GameObject mob = new GameObject(model);
            Engine.RegisterResource("AssetBundles/Battle/" + model, mob);
            mob.AddComponent<Animator>();
        }
        foreach (string bg in new[] { "bg_field", "bg_forest", "bg_snow", "bg_tower", "bg_realm" })
        {
            GameObject go = new GameObject(bg);
            Engine.RegisterResource("AssetBundles/BattleBG/" + bg, go);
            go.AddComponent<RectTransform>();
            go.AddComponent<DynamicBackground>().bg_1 = Child<RectTransform>(go, "bg_1");
        }

        GameObject root = new GameObject("BattleScene");
        root.SetActive(false);
        scene = root.AddComponent<BattleScene>();
        scene.sceneCameraBackOffset = Child<Transform>(root, "camera").gameObject;
        scene.canvasBack = Child<Transform>(root, "canvasBack");
        scene.offsetZalvano = Child<Transform>(root, "zalvano").gameObject;
        scene.partnerOffset = Child<Transform>(root, "partner");
        scene.mobGroup = Child<Transform>(root, "mobGroup");
        scene.mobOffset = Child<Transform>(root, "mobOffset").gameObject;
        scene.imageFadeinout = Child<Image>(root, "fade");

        BattleDamageEffect damage = Child<BattleDamageEffect>(root, "damage");
        damage.animator = damage.gameObject.AddComponent<Animator>();
        damage.textDamage = Child<Text>(damage.gameObject, "text");
        damage.listNumberFont = new Font[6];
        scene.battleDamageEffect = damage.gameObject;
        BattleElementInhabitEffect inhibit = Child<BattleElementInhabitEffect>(root, "inhibit");
        inhibit.animator = inhibit.gameObject.AddComponent<Animator>();
        inhibit.image = Child<Image>(inhibit.gameObject, "image");
        inhibit.listSpriteWeak = new Sprite[5];
        inhibit.listSpriteReduce = new Sprite[5];
        scene.battleElementInhabitEffect = inhibit.gameObject;

        scene.spOffset = Dropout<CoinDropout>(root, "sp").transform.parent;
        scene.chestOffset = Dropout<ChestDropout>(root, "chest").transform.parent.gameObject;
        scene.weaponOffset = Dropout<ItemDropout>(root, "weapon").transform.parent.gameObject;
        scene.cardOffset = Dropout<ItemDropout>(root, "card").transform.parent.gameObject;
        scene.mineOffset = Dropout<ItemDropout>(root, "mine").transform.parent.gameObject;

        FairyAnimController fairy = Child<FairyAnimController>(root, "fairy");
        fairy.animatorFairy = fairy.gameObject.AddComponent<Animator>();
        fairy.srFairy = Child<SpriteRenderer>(fairy.gameObject, "fairy");
        fairy.srWing = Child<SpriteRenderer>(fairy.gameObject, "wing");
        fairy.srPotion = Child<SpriteRenderer>(fairy.gameObject, "potion");
        fairy.goButton = Child<Transform>(fairy.gameObject, "button").gameObject;
        scene.fairyAnimController = fairy;

        ZalvanoController hero = Child<ZalvanoController>(scene.offsetZalvano, "hero");
        hero.animator = hero.gameObject.AddComponent<Animator>();
        hero.swordLight2 = Child<Transform>(hero.gameObject, "swordLight2").gameObject;
        scene.characterControllerBase = hero;
        root.SetActive(true);
    }

    static T Dropout<T>(GameObject root, string name) where T : CoinDropout
    {
        GameObject offset = new GameObject(name);
        offset.transform.SetParent(root.transform);
        T drop = Child<T>(offset, "drop");
        drop.gameObject.AddComponent<Animator>();
        offset.SetActive(false);
        return drop;
    }

    BattleMobData Mob { get { return (BattleMobData)Get(scene, "currentBattleMobData"); } }
    bool CanAttack { get { return (bool)Get(scene, "canAttackMob"); } }
    CharacterControllerBase Hero { get { return scene.characterControllerBase; } }

    /// <summary>Builds the scene on the area and plays until its first mob has come on.</summary>
    void StartOnArea(int areaID)
    {
        BuildBattle(areaID);
        RunUntil(() => Mob != null && Mob.mob_offset.activeSelf);
        // No clips in the stand-in: the mob's entrance animation would call this event handler.
        Mob.OnAnimMobShow();
        RunUntil(() => CanAttack);
    }

    /// <summary>Records the events of these ids as they are sent.</summary>
    void Listen(params EventManager.EventID[] ids)
    {
        foreach (EventManager.EventID id in ids)
        {
            EventManager.EventID ev = id;
            EventManager.instance.RegisterEvent(ev, args => { var l = new List<object> { ev }; l.AddRange(args); sent.Add(l.ToArray()); });
        }
    }

    /// <summary>Taps until the current mob is dead and plays its death animation's event.</summary>
    BattleMobData KillMob()
    {
        BattleMobData mob = Mob;
        RunUntil(() => { scene.OnClickTapAttack(); return mob.currentHp <= 0; });
        RunUntil(() => mob.animator.currentState == "die");
        // No clips in the stand-in: the mob's death animation would call this event handler.
        mob.OnAnimMobDie();
        return mob;
    }

    [Fact]
    public void TapAttackKillsAreaMobAndLootsSpAndFirstDrop()
    {
        StartOnArea(1);
        Listen(EventManager.EventID.MenuUiUpdateMap);
        BattleMobData mob = Mob;
        Assert.Contains(mob.mobid, new[] { 1, 2 });        // area 1 -> mob group 1 -> mobs 1, 2
        Assert.InRange(mob.level, 1, 2);                  // area minLv..maxLv
        Assert.Equal(mob.hp, mob.currentHp);

        Hero.battleCri = 0;
        int hp = mob.currentHp, tp = Hero.battleTP;
        scene.OnClickTapAttack();
        Assert.InRange(hp - mob.currentHp, 9, 11);        // atk 10 x defMod 1 x none element x 0.9..1.1
        Assert.Equal(tp + 1, Hero.battleTP);              // battleAtkTp

        long sp = ZalvanoPlayerData.instance.SP;
        KillMob();
        RunUntil(() => Mob != null && Mob != mob);
        Assert.Equal(sp + mob.sp, (long)ZalvanoPlayerData.instance.SP);
        Assert.Equal(2, ZalvanoPlayerData.instance.GetItemCount(1));  // first-kill drop group 2: item 1 x2
        Assert.Contains(mob.mobid, ZalvanoPlayerData.instance.ListNoFirstDropMobID);
        Assert.Equal(1f / 3, (float)sent[sent.Count - 1][2]);         // one wave of three
    }

    [Fact]
    public void LastWaveOfMinionAreaMovesOnToNextArea()
    {
        StartOnArea(1);
        for (int wave = 0; wave < 3; wave++)
        {
            BattleMobData mob = KillMob();
            RunUntil(() => Mob != null && Mob != mob);
            Mob.OnAnimMobShow();
        }
        Assert.Equal(2, ZalvanoPlayerData.instance.CurrentAreaID);
        Assert.Equal(2, ZalvanoPlayerData.instance.LastAreaID);
        Assert.Equal(3, Mob.mobid);                       // area 2 -> mob group 2 -> boss guardian
    }

    [Fact]
    public void BossChangeAreaClearsMapAndGoesToNextMap()
    {
        StartOnArea(6);
        GameObject clear = new GameObject("QuestClearUI");
        clear.AddComponent<CanvasGroup>();
        QuestClearUI clearUI = clear.AddComponent<QuestClearUI>();
        clearUI.skeletonGraphic = clear.AddComponent<Spine.Unity.SkeletonGraphic>();
        clearUI.blackAnim = clear.AddComponent<Animator>();

        BattleMobData boss = KillMob();
        RunUntil(() => Mob != null && Mob != boss, 6000);
        Assert.Equal(1L << 1, ZalvanoPlayerData.instance.ClearMap);   // map 1 cleared
        Assert.Equal(7, ZalvanoPlayerData.instance.CurrentAreaID);   // first area of map 2
        Assert.Contains(Mob.mobid, new[] { 2, 8 });                   // area 7 -> mob group 3
    }

    readonly HashSet<string> shownLines = new HashSet<string>();

    /// <summary>The battle menu with blank parts and its touch panel hidden, as the battle starts it.</summary>
    static MenuUIv3 TouchMenu()
    {
        MenuUIv3 menu = GearKit.Fill(SettingsKit.BuildMenu());
        menu.battleTpSlider = GearKit.Screen<BattleTpSlider>();
        menu.battleTpSlider.gameObject.SetActive(true);
        menu.uiEventTouch.gameObject.SetActive(false);
        return menu;
    }

    /// <summary>
    /// Waits for the battle menu to show the touch panel that opens a story dialog, touches it,
    /// then taps the dialog along until the condition holds.
    /// </summary>
    void TouchAndReadDialogUntil(MenuUIv3 menu, Func<bool> until, int maxFrames = 3000)
    {
        RunUntil(() => menu.uiEventTouch.gameObject.activeSelf);
        menu.OnClickEventTouchUI();
        RunUntil(() =>
        {
            DialogManager2 dm = UnityEngine.Object.FindObjectOfType<DialogManager2>();
            if (dm != null)
            {
                shownLines.Add(dm.text_message.text);
                dm.OnClickDialogButton();
            }
            return until();
        }, maxFrames);
    }

    [Fact]
    public void ForestPathPlaysItsStoryBeforeTheFirstMobAndMarksItRead()
    {
        StoryTests.RegisterDialog();
        MenuUIv3 menu = TouchMenu();
        BuildBattle(3);
        TouchAndReadDialogUntil(menu, () => ZalvanoPlayerData.instance.ListReadedStoryID.Contains("main_02"));
        Assert.Null(Mob);                                 // the story comes before the mob
        Assert.Contains("Too quiet...", shownLines);
        RunUntil(() => Mob != null);
        Assert.Contains(Mob.mobid, new[] { 1, 2 });
    }

    [Fact]
    public void TowerTopClearPlaysTheEndingAndItsStaffRoll()
    {
        StoryTests.RegisterDialog();
        EdStaffRollUI roll = Prefab("UI/ui_ed_staff_roll", go => go.AddComponent<EdStaffRollUI>());
        roll.rect = Child<RectTransform>(roll.gameObject, "credits");
        MenuUIv3 menu = TouchMenu();
        StartOnArea(10);
        Mob.currentHp = 1;                                // the Tower King, one tap from defeat
        KillMob();
        TouchAndReadDialogUntil(menu, () => UnityEngine.Object.FindObjectOfType<EdStaffRollUI>() != null);
        Assert.Contains("We made it, Zalvano.", shownLines);
        Assert.IsType<EdStaffRollUI>(UIManager.instance.UiDataList[UIManager.instance.UiDataList.Count - 1]);

        RunUntil(() => ZalvanoPlayerData.instance.ListReadedStoryID.Contains("main_03"), 20 * 30 + 60);   // after the roll
    }

    /// <summary>Sets the player's rune per skill slot (0 = locked) before the battle starts.</summary>
    static void SetRunes(params int[] runes)
    {
        runes.CopyTo(ZalvanoPlayerData.instance.GetCurrentCharacterData().CurrentSkillRuneList, 0);
    }

    BattleSkillButton SkillButton()
    {
        return new GameObject("skillButton").AddComponent<BattleSkillButton>();
    }

    [Fact]
    public void SkillButtonSpendsTpStartsCooldownAndHitsWithRune()
    {
        SetRunes(3, 0, 0, 0);                             // skill 0 with add_cri_damage (+50% on crit)
        StartOnArea(1);
        Listen(EventManager.EventID.MenuUiUpdateSkillCooldown);
        Hero.battleTP = 20;
        Hero.battleCri = 100;
        Mob.currentHp = 1000;

        SkillButton().OnClickSkillBtn(0);
        Engine.Step();
        Assert.Equal(15, Hero.battleTP);                  // cost 5
        Assert.Equal(0, (int)Assert.Single(sent)[1]);     // cooldown of button 0 started
        RunUntil(() => Mob.currentHp < 1000);
        // atk 10 x power 3 x sdefMod 1 x 0.9..1.1, crit x1.5, rune x1.5
        Assert.InRange(1000 - Mob.currentHp, 60, 74);
    }

    [Fact]
    public void SkillIsRefusedWhenTpIsShort()
    {
        SetRunes(1, 0, 0, 0);
        StartOnArea(1);
        Listen(EventManager.EventID.MenuUiUpdateSkillCooldown);
        Hero.battleTP = 4;                                // cost 5
        int hp = Mob.currentHp;

        SkillButton().OnClickSkillBtn(0);
        Engine.Run(() => false, 60);
        Assert.Equal(4, Hero.battleTP);
        Assert.Empty(sent);
        Assert.Equal(hp, Mob.currentHp);
    }

    [Fact]
    public void FairyAttackHitsDropsSpAndHeals()
    {
        SetRunes(1, 0, 11, 0);                            // fairy skill power 0.3
        ZalvanoPlayerData.instance.fairyHideTimeFactor = 0;   // the fairy shows without the random wait
        StartOnArea(1);
        FairyAnimController fairy = scene.fairyAnimController;
        RunUntil(() => fairy.goButton.activeSelf);
        Mob.currentHp = 5000;
        long sp = ZalvanoPlayerData.instance.SP;

        scene.OnClickFairy();
        Assert.Equal("anim_fairy_atk", fairy.animatorFairy.currentState);
        // No clips in the stand-in: the fairy's attack animation would call this event handler.
        fairy.OnAnimAtk(1f);
        Assert.Equal(5000 - 10 * 100, Mob.currentHp);     // atk 10 x factor 1 x fairyAtkMultiplier 100
        Assert.Equal(sp + 100, (long)ZalvanoPlayerData.instance.SP);   // max(Lv1^2 x 10, 100)

        Hero.battleHP = 10;
        // As the fairy's skill animation would: heal max HP 100 x power 0.3.
        fairy.OnAnimRecoverHp();
        Assert.Equal(40, Hero.battleHP);
    }

    /// <summary>
    /// The fairy attacked during its stay starts its hide wait after the attack; the stay's countdown
    /// no longer counts that wait down as well.
    /// </summary>
    [Fact]
    public void FairyAttackedDuringItsStayWaitsItsWholeHideTime()
    {
        ZalvanoPlayerData.instance.fairyHideTimeFactor = 0;   // the fairy shows without the random wait
        StartOnArea(1);
        FairyAnimController fairy = scene.fairyAnimController;
        RunUntil(() => fairy.goButton.activeSelf);
        ZalvanoPlayerData.instance.fairyHideTimeFactor = 0.05f;   // the next hide wait: 9 to 17 s
        Mob.currentHp = 5000;

        scene.OnClickFairy();
        // No clips in the stand-in: the fairy's attack animation would call this event handler.
        fairy.OnAnimAtk(1f);
        Engine.Run(() => false, 4 * 30);                  // the attack's 3.866 s, then the hide wait
        float left = (float)Get(fairy, "debugWaitTime");
        Engine.Run(() => false, 2 * 30);
        Assert.Equal(left - 2, (float)Get(fairy, "debugWaitTime"));
    }

    /// <summary>Makes Aria (701) of this rank the current partner and registers her battle model.</summary>
    static void SetAria(int rank)
    {
        OwnPartner(701, rank);
        ZalvanoPlayerData.instance.CurrentPartnerID = 701;
    }

    /// <summary>Gives the player the partner at this rank and registers its battle model (pt_id).</summary>
    static void OwnPartner(int id, int rank)
    {
        ZalvanoPlayerData.instance.ListPartnerData.Add(new ZalvanoPartnerData(id, rank));
        GameObject model = new GameObject("pt_" + id);
        Engine.RegisterResource("AssetBundles/BattlePartner/pt_" + id, model);
        model.AddComponent<PartnerAnimController>().animator = model.AddComponent<Animator>();
    }

    PartnerAnimController Partner { get { return (PartnerAnimController)Get(scene, "currentPartnerAnimController"); } }

    /// <summary>The battle menu with its partner list and partner window (GearKit's menu tables and icons).</summary>
    static MenuUIv3 PartnerMenu()
    {
        GearKit.Menu();
        MenuUIv3 menu = TouchMenu();
        menu.uiPartner = PartnerTests.PartnerScreen();
        return menu;
    }

    [Fact]
    public void PartnerChangedDuringItsAttackIsReplacedWhileTheMobLives()
    {
        MenuUIv3 menu = PartnerMenu();
        SetAria(1);
        OwnPartner(702, 1);
        StartOnArea(1);
        PartnerAnimController aria = Partner;
        RunUntil(() => aria.animator.currentState == "anim_pt_atk");   // every atkpen 3 s
        Mob.currentHp = 100000;

        menu.OnClickPartnerBtn();
        RunUntil(() => PartnerTests.Items(menu.uiPartner).Count == 3);
        PartnerTests.OpenInfo(PartnerTests.Items(menu.uiPartner).Find(i => PartnerTests.CardId(i) == 702)).OnClickSetCurrentBtn();
        RunUntil(() => Partner != null && Partner != aria && Partner.animator.currentState == "anim_pt_atk");
        Assert.True(Mob.currentHp > 0);
    }

    /// <summary>
    /// A new player's kill in area 5 drops the shipped first Aria card (its chance made sure) and
    /// starts the partner lesson, played by tapping what each step names until it is saved. The
    /// partner window was opened once before in the session, so it opens inside the tap.
    /// </summary>
    [Fact]
    public void FirstCardDropRunsThePartnerLessonUntilAriaIsSummoned()
    {
        MenuUIv3 menu = PartnerMenu();
        PartnerItemUI cell = menu.uiPartner.partnerItemUI;
        TutorialTests.Clickable(cell.button.gameObject, cell, "OnClickIcon");
        PartnerInfoUI info = Resources.Load<GameObject>("AssetBundles/UI/ui_partner_info").GetComponent<PartnerInfoUI>();
        TutorialTests.Clickable(info.btnSummon.gameObject, info, "OnClickSummonBtn");
        TutorialTests.Clickable(Child<Transform>(menu.gameObject, "btnPartner").gameObject, menu, "OnClickPartnerBtn");
        TutorialTests.OverlayPrefab();
        menu.OnClickPartnerBtn();
        RunUntil(() => PartnerTests.Items(menu.uiPartner).Count == 3);
        PartnerTests.OpenInfo(PartnerTests.Items(menu.uiPartner)[0]).OnClickCloseBtn();
        menu.OnClickPartnerBtn();
        menu.uiPartner.OnAnimClose();   // no clips in the stand-in: the list's close animation would call this

        TableManager.instance.GetLoadedTable<DropgroupTable>("dropgroup").dicTableData[3].value = 10000;
        ZalvanoPlayerData.instance.ListNoFirstDropMobID.AddRange(new[] { 2, 8 });   // area 5's mobs, met before
        StartOnArea(5);
        ZalvanoPlayerData.instance.ListTutorialFlag.RemoveAll(t => t == (int)TutorialManager.TUTORIAL_STATE.SUMMON_PARTNER);
        KillMob();
        TutorialTests.TapThrough(TutorialManager.TUTORIAL_STATE.SUMMON_PARTNER);
        Assert.NotNull(ZalvanoPlayerData.instance.GetUnlockPartnerData(701));
        Assert.Equal(0, ZalvanoPlayerData.instance.GetItemCount(701));
    }

    /// <summary>The battle that starts after the ten-minute MoonMoon trial has run out shows its end lesson, which opens the shop.</summary>
    [Fact]
    public void MoonMoonTrialEndLessonOpensTheShopAndIsSaved()
    {
        MenuUIv3 menu = TouchMenu();
        TutorialTests.Clickable(Child<Transform>(menu.gameObject, "btnShop").gameObject, menu, "OnClickShopBtn");
        TutorialTests.OverlayPrefab();
        ShopUI shop = GearKit.Screen<ShopUI>("UI/ui_shop");
        shop.listShopItemUI = new ShopItemUIBase[4];
        for (int i = 0; i < 4; i++)
            shop.listShopItemUI[i] = Child<ShopItemUIBase>(shop.gameObject, "listShopItemUI" + i);
        ZalvanoPlayerData.instance.tutorialMoonMoonEndingTime = ZalvanoPlayerData.GetUnixTimeNow - 1;
        BuildBattle(1);
        ZalvanoPlayerData.instance.ListTutorialFlag.Remove((int)TutorialManager.TUTORIAL_STATE.FREE_MOON_MOON2);

        TutorialTests.TapThrough(TutorialManager.TUTORIAL_STATE.FREE_MOON_MOON2);
        Assert.NotNull(Top<ShopUI>());
        RunUntil(() => Mob != null);
    }

    [Fact]
    public void PartnerLoopAttacksWithTotalPartnerAtk()
    {
        SetAria(2);
        ZalvanoPlayerData.instance.ListPartnerData.Add(new ZalvanoPartnerData(702, 1));
        StartOnArea(1);

        PartnerAnimController partner = (PartnerAnimController)Get(scene, "currentPartnerAnimController");
        RunUntil(() => partner.animator.currentState == "anim_pt_atk");   // every atkpen 3 s
        Mob.currentHp = 1000;
        // No clips in the stand-in: the partner's attack animation would call these event handlers.
        partner.OnAnimAtkMultiple(2f);
        Engine.Step();
        partner.OnAnimAtkEnd();
        // (rank 2 star 1: 20 x atkmod 1) + (rank 1 star 2: 15 x atkmod 1.2) = 38, x factor 2 x 0.9..1.1
        Assert.InRange(1000 - Mob.currentHp, 68, 83);
    }

    /// <summary>The battle menu's partner button with blank parts, its onClick wired as in the prefab.</summary>
    static BtnPartnerSkill PartnerButton()
    {
        GameObject go = new GameObject("btnPartnerSkill");
        go.SetActive(false);
        BtnPartnerSkill btn = go.AddComponent<BtnPartnerSkill>();
        btn.button = go.AddComponent<Button>();
        btn.imgCooldownMask = Child<Image>(go, "mask");
        btn.m_rune = Child<Image>(go, "rune");
        btn.runeSprites = new Sprite[5];
        btn.button.onClick.AddListener(btn.OnClickSkillBtn);
        go.SetActive(true);
        return btn;
    }

    [Fact]
    public void PartnerButtonAttacksOnceAndCoolsDown()
    {
        SetAria(1);
        Prefab("PartnerIcon/pt_icon_701", go => go.AddComponent<Image>());
        StartOnArea(1);
        Listen(EventManager.EventID.BattlePartnerAttackStart);
        BtnPartnerSkill btn = PartnerButton();
        PartnerAnimController partner = (PartnerAnimController)Get(scene, "currentPartnerAnimController");
        Mob.currentHp = 1000;

        btn.button.OnPointerClick(new PointerEventData(null));
        Assert.Equal("anim_pt_atk", partner.animator.currentState);
        // No clips in the stand-in: the partner's attack animation would call these event handlers.
        partner.OnAnimAtkMultiple(1f);
        Engine.Step();
        partner.OnAnimAtkEnd();
        Engine.Step();
        Assert.InRange(1000 - Mob.currentHp, 9, 11);      // rank 1 star 1: 10 x atkmod 1 x 0.9..1.1
        Assert.False(btn.button.interactable);            // cooldown running
        btn.button.OnPointerClick(new PointerEventData(null));
        Assert.Single(sent);
    }

    [Fact]
    public void BossHitMovesTheHeroHpBar()
    {
        BossModel<BattleBoss_03>();
        // The battle menu's hero HP bar with its blank slider, there from the scene's start.
        GameObject go = new GameObject("hpSlider");
        go.SetActive(false);
        BattleHpSlider bar = go.AddComponent<BattleHpSlider>();
        bar.sliderHp = Child<Slider>(go, "slider");
        go.SetActive(true);
        StartOnArea(4);
        Assert.Equal(Hero.battleHPMax, bar.sliderHp.maxValue);
        Assert.Equal(Hero.battleHPMax, bar.sliderHp.value);

        // No clips in the stand-in: the boss's attack animation would call this event handler.
        ((BattleBossBase)Mob).OnAnimMobAtkMultiple(0.5f);
        Assert.InRange(Hero.battleHP, 1, Hero.battleHPMax - 1);
        Assert.Equal(Hero.battleHP, bar.sliderHp.value);
    }

    /// <summary>Registers a prefab at AssetBundles/path, adds its components through add, and returns add's result.</summary>
    static T Prefab<T>(string path, Func<GameObject, T> add)
    {
        GameObject go = new GameObject(path);
        Engine.RegisterResource("AssetBundles/" + path, go);
        go.AddComponent<RectTransform>();
        go.AddComponent<CanvasGroup>();
        go.AddComponent<Animator>();
        return add(go);
    }

    /// <summary>Makes the boss model of area 4 (boss_guardian) carry the boss class T.</summary>
    static void BossModel<T>() where T : BattleMobData
    {
        Prefab("Battle/boss_guardian", go => go.AddComponent<T>());
    }

    [Fact]
    public void BossKillsHeroAndVioletBuysContinue()
    {
        BossModel<BattleBoss_03>();
        RetireUI retire = Prefab("UI/ui_retire", go => go.AddComponent<RetireUI>());
        retire.costBtn = Child<Button>(retire.gameObject, "cost");
        retire.textCost = Child<Text>(retire.gameObject, "costText");
        CommonCostInfoUI cost = Prefab("UI/ui_commonCostInfo", go => go.AddComponent<CommonCostInfoUI>());
        cost.YesBtn = Child<Button>(cost.gameObject, "yes");
        Child<Text>(cost.YesBtn.gameObject, "text");
        cost.NoBtn = Child<Button>(cost.gameObject, "no");
        Child<Text>(cost.NoBtn.gameObject, "text");
        cost.imgCost = Child<Image>(cost.gameObject, "img");
        typeof(CommonInfoUI).GetField("textTitle", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(cost, Child<Text>(cost.gameObject, "title"));
        ZalvanoPlayerData.instance.Violet = 60;
        StartOnArea(4);

        BattleBossBase boss = (BattleBossBase)Mob;
        RunUntil(() => new List<string>(boss.animator.triggers).Contains("isAtk"));   // every aspd 2 s
        // No clips in the stand-in: the boss's attack animation would call this event handler.
        boss.OnAnimMobAtkMultiple(100f);
        Assert.True(Hero.battleHP <= 0);
        RunUntil(() => UnityEngine.Object.FindObjectOfType<RetireUI>() != null);
        retire = UnityEngine.Object.FindObjectOfType<RetireUI>();
        Assert.Equal("50", retire.textCost.text);
        Assert.True(retire.costBtn.interactable);          // 60 Violet >= 50

        retire.OnClickContinueBtn();
        RunUntil(() => UnityEngine.Object.FindObjectOfType<CommonCostInfoUI>() != null);
        UnityEngine.Object.FindObjectOfType<CommonCostInfoUI>().OnClickYesBtn();
        Assert.Equal(10L, (long)ZalvanoPlayerData.instance.Violet);
        Assert.Equal(Hero.battleHPMax, Hero.battleHP);
        Assert.True(CanAttack);
    }

    [Fact]
    public void RetireGoesBackOneAreaAndJumpReturnsToBoss()
    {
        BossModel<BattleBoss_03>();
        ZalvanoPlayerData.instance.ListReadedStoryID.Add("main_02");   // read on the way through area 3
        StartOnArea(4);
        BattleMobData boss = Mob;

        EventManager.instance.SendEvent(EventManager.EventID.RetireUiBossBtn);
        RunUntil(() => Mob != null && Mob != boss);
        Assert.Equal(3, ZalvanoPlayerData.instance.CurrentAreaID);
        Assert.True(ZalvanoPlayerData.instance.CanJumpToBossArea);
        Assert.Contains(Mob.mobid, new[] { 1, 2 });        // area 3 -> mob group 1
        Mob.OnAnimMobShow();
        RunUntil(() => CanAttack);

        BattleMobData minion = Mob;
        EventManager.instance.SendEvent(EventManager.EventID.BattleJumpToBossArea);
        RunUntil(() => Mob != null && Mob != minion);
        Assert.Equal(4, ZalvanoPlayerData.instance.CurrentAreaID);
        Assert.False(ZalvanoPlayerData.instance.CanJumpToBossArea);
        Assert.Equal(3, Mob.mobid);
    }

    [Fact]
    public void FleeingBossGivesNoRewardAndNoProgress()
    {
        BossModel<BattleBoss_05>();
        StartOnArea(4);
        BattleMobData boss = Mob;
        long sp = ZalvanoPlayerData.instance.SP;

        RunUntil(() => boss.animator.currentState == "flee", 1000);   // fleeTime 20 s
        RunUntil(() => Mob != null && Mob != boss, 1000);
        Assert.Equal(sp, (long)ZalvanoPlayerData.instance.SP);
        Assert.Empty(ZalvanoPlayerData.instance.ListNoFirstDropMobID);
        Assert.Equal(4, ZalvanoPlayerData.instance.CurrentAreaID);   // the boss comes again
    }

    [Fact]
    public void ChallengedRealmTakesTheBattleToItsArea()
    {
        ZalvanoPlayerData data = ZalvanoPlayerData.instance;
        data.ListReadedStoryID.Add("main_02");            // area 3's story, read on arrival
        StartOnArea(3);
        data.ListRealmId = new List<int> { 1 };                          // Shadow Den: area 50
        data.ListRealmRemainTime = new List<long> { ZalvanoPlayerData.GetUnixTimeNow + 3600 };
        BattleMobData minion = Mob;

        // As RealmUI's "challenge now" on the first realm.
        EventManager.instance.SendEvent(EventManager.EventID.RealmUIClose, true, 0);
        RunUntil(() => Mob != null && Mob != minion);
        Assert.Equal(50, data.CurrentAreaID);
        Assert.Equal(0, data.SelectRealmIdx);
        Assert.Equal(3, data.LastAreaID);                 // where clearing or retiring returns
        Assert.Equal(5, Mob.mobid);                       // area 50 -> mob group 5 -> Shadow Lord
    }

    [Fact]
    public void PartnerButtonKillPlaysTheMobsDeathWhenTheAttackEnds()
    {
        SetAria(1);
        Prefab("PartnerIcon/pt_icon_701", go => go.AddComponent<Image>());
        StartOnArea(1);
        BtnPartnerSkill btn = PartnerButton();
        PartnerAnimController partner = Partner;
        BattleMobData mob = Mob;
        mob.currentHp = 1;

        btn.button.OnPointerClick(new PointerEventData(null));
        // No clips in the stand-in: the partner's attack animation would call these event handlers.
        partner.OnAnimAtkMultiple(1f);
        Engine.Step();
        Assert.True(mob.currentHp <= 0);
        partner.OnAnimAtkEnd();
        RunUntil(() => mob.animator.currentState == "die", 30);
    }

    /// <summary>
    /// A pooled effect that hides itself a second after each show (as the scene's effect prefabs
    /// do), played by the mob's animation, stopped, and played again before its first second ends.
    /// </summary>
    [Fact]
    public void PooledEffectPlayedAgainKeepsItsNewHideTime()
    {
        GameObject prefab = new GameObject("fx_hit");
        prefab.SetActive(false);
        prefab.AddComponent<ParticleSystem>();
        prefab.AddComponent<AutoDestroyGameObject>().delayTime = 1f;
        Engine.RegisterResource("AssetBundles/BattleEffect/fx_hit", prefab);
        StartOnArea(1);
        new GameObject("BattleEffect").AddComponent<BattleEffect>();
        Engine.Step();

        // No clips in the stand-in: the mob's animation would call these event handlers.
        Mob.OnAnimPlayParticle("fx_hit");
        RunUntil(() => UnityEngine.Object.FindObjectOfType<AutoDestroyGameObject>() != null, 5);
        GameObject fx = UnityEngine.Object.FindObjectOfType<AutoDestroyGameObject>().gameObject;
        Engine.Run(() => false, 9);
        Mob.OnAnimStopParticle("fx_hit");
        Engine.Run(() => false, 18);                      // back in the pool after 0.5 s
        Assert.False(fx.activeSelf);
        Mob.OnAnimPlayParticle("fx_hit");
        RunUntil(() => fx.activeSelf, 5);
        Engine.Run(() => false, 18);
        Assert.True(fx.activeSelf);
        RunUntil(() => !fx.activeSelf, 30);
    }

    /// <summary>The boss bar of the battle menu, switched on and off once by the menu's Start.</summary>
    [Fact]
    public void BossBarAtFullHpShowsAFullFrontBarOverTheBarsBelow()
    {
        MenuUIv3 menu = TouchMenu();
        BattleBossHpSlider bar = GearKit.Screen<BattleBossHpSlider>();
        bar.mobHpBarType = MobHpBarType.boss;
        menu.listBattleMobHpSlider = new[] { bar.gameObject };
        StartOnArea(4);                                   // the Forest Guardian, on 3 bars
        Assert.True(bar.gameObject.activeSelf);
        Assert.Equal("x2", bar.textBossHpBarNum.text);
        Assert.Equal(1f, bar.slider_0.value);
    }

    /// <summary>Registers the boss banner prefab the boss classes open.</summary>
    static void BossBanner()
    {
        Prefab("UI/ui_boss_skill_effect", go => GearKit.Fill(go.AddComponent<BossSkillEffectUI>()));
    }

    [Fact]
    public void DefendingBossHoldsItsAttacksWhileItsBannerShows()
    {
        BossModel<BattleBoss_02>();
        BossBanner();
        StartOnArea(4);
        BattleBossBase boss = (BattleBossBase)Mob;
        boss.currentHp = (int)(boss.hp * 0.8f) + 1;
        scene.OnClickTapAttack();                         // below 80%: defence and its banner
        RunUntil(() => UnityEngine.Object.FindObjectOfType<BossSkillEffectUI>() != null);
        Engine.Run(() => false, (int)(boss.aspd * 30) + 30);   // an attack already on its wait may land
        boss.animator.ResetTrigger("isAtk");

        Engine.Run(() => false, (int)(boss.aspd * 30) * 3);
        Assert.DoesNotContain("isAtk", boss.animator.triggers);
    }

    [Fact]
    public void ShieldSpellRestartedAfterItsTimeStopsWhenTheBossIsRetired()
    {
        BossModel<BattleBoss_Shield01>();
        Prefab("UI/ui_breakShield", go => GearKit.Fill(go.AddComponent<BreakShieldUI>()));
        BossBanner();
        ZalvanoPlayerData.instance.ListReadedStoryID.Add("main_02");   // read on the way through area 3
        StartOnArea(4);
        BattleBoss_Shield01 boss = (BattleBoss_Shield01)Mob;
        boss.currentHp = (int)(boss.hp * 0.9f) + 1;
        scene.OnClickTapAttack();                         // below 90%: the shield and its spell
        Listen(EventManager.EventID.UpdateMobHpSlider);
        RunUntil(() => sent.Count > 0, (int)(boss.spellTime * 30) + 30);   // unbroken: healed, spell again

        EventManager.instance.SendEvent(EventManager.EventID.RetireUiBossBtn);
        RunUntil(() => boss == null);
        sent.Clear();
        Engine.Run(() => false, (int)(boss.spellTime * 30) + 30);
        Assert.DoesNotContain(sent, e => e.Length > 2 && e[2] == (object)boss);
    }

    [Fact]
    public void RetiredFleeingBossStopsItsCountdown()
    {
        BossModel<BattleBoss_05>();
        ZalvanoPlayerData.instance.ListReadedStoryID.Add("main_02");
        StartOnArea(4);
        BattleMobData boss = Mob;
        Listen(EventManager.EventID.BattleMobFleeTime);

        EventManager.instance.SendEvent(EventManager.EventID.RetireUiBossBtn);
        RunUntil(() => boss == null);
        sent.Clear();
        Engine.Run(() => false, 3 * 30);
        Assert.DoesNotContain(sent, e => (bool)e[1]);
    }

    const string AdsWaitKey = "ZALVANO_ADS_WAITTIME";

    [Fact]
    public void AdsChestWaitEndsAndNextMinionKillDropsAChestFromLevelTen()
    {
        PlayerPrefs.SetFloat(AdsWaitKey, 2f);             // left from the last session
        ZalvanoCharacterData chara = ZalvanoPlayerData.instance.GetCurrentCharacterData();
        chara.Level = 10;
        SetRunes(1, 6, 11, 16);
        chara.CurrentSkillRuneUnlockList = new[] { 10, 10, 10, 10 };   // no unlock pop-ups
        StartOnArea(1);
        Assert.False(PlayerPrefs.HasKey(AdsWaitKey));     // taken once

        RunUntil(() => (bool)Get(scene, "dropAdsChest"));
        Assert.False(scene.chestOffset.activeSelf);
        KillMob();
        RunUntil(() => scene.chestOffset.activeSelf);
        Assert.False((bool)Get(scene, "dropAdsChest"));
    }

    [Fact]
    public void BelowLevelTenAdsChestWaitStartsAgainAndIsKeptWhenTheBattleCloses()
    {
        PlayerPrefs.SetFloat(AdsWaitKey, 1f);
        StartOnArea(1);
        RunUntil(() => (float)Get(scene, "currentAdsWaitTime") > 1f);   // a new random wait
        Assert.False((bool)Get(scene, "dropAdsChest"));
        float wait = (float)Get(scene, "currentAdsWaitTime");
        Assert.InRange(wait, 280f, 900f);                 // AdsRewardTime 300..900 s, counting down

        scene.gameObject.SetActive(false);
        Assert.Equal(wait, PlayerPrefs.GetFloat(AdsWaitKey));
    }
}
