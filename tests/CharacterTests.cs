using System;
using System.Collections.Generic;
using System.Reflection;
using MovementEffects;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static GameTest;

/// <summary>
/// Parts shared by the menu-screen tests (character, weapons, partners): the UIManager as the
/// menu scene holds it, the tables the boot loads, TipManager started as the home screen does,
/// and screens whose empty UI fields get blank engine components.
/// </summary>
static class GearKit
{
    const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

    /// <summary>UIManager with its blocker and parent, the menu tables, TipManager.Init, tutorials done.</summary>
    public static void Menu()
    {
        // Every TUTORIAL_STATE value is flagged, so each tutorial counts as done.
        foreach (TutorialManager.TUTORIAL_STATE t in Enum.GetValues(typeof(TutorialManager.TUTORIAL_STATE)))
            ZalvanoPlayerData.instance.ListTutorialFlag.Add((int)t);
        BuildUIManager();

        LoadTable<CharacterTable>("character"); LoadTable<SkillTable>("skill"); LoadTable<ItemTable>("item");
        LoadTable<WeaponTable>("weapon"); LoadTable<WeaponStatTable>("weapon_stat"); LoadTable<DropgroupTable>("dropgroup");
        LoadTable<PartnerTable>("partner"); LoadTable<PartnerRankupTable>("partner_rankup");
        LoadTable<PartnerCollectTable>("partner_collect"); LoadTable<IndexSetTable>("indexSet");
        bool done = false;
        // Await runs Init as a coroutine and flags its end so RunUntil can poll for it.
        Timing.RunCoroutine(Await(TipManager.instance.Init(), () => done = true));
        RunUntil(() => done);

        Screen<WeaponIconUI>("WeaponIcon_S/ui_weaponicon_S2").isSmallIcon = true;
        Screen<WeaponIconUI>("WeaponIcon/ui_weaponicon");
        Screen<ItemIconUI>("ItemIcon/ui_itemicon");
        // Partner icon arrays get 6 entries instead of the default 5.
        Fill(Screen<PartnerIconUI>("PartnerIcon/pt_icon_ui"), 6);
        foreach (string w in new[] { "wpn_1001", "wpn_1002", "wpn_2001", "wpn_2002" })
            Icons("WeaponIcon/" + w, "WeaponIcon_S/" + w + "_S");
        foreach (string i in new[] { "item_ore", "item_crystal", "item_scale", "card_701", "card_702", "card_713" })
            Icons("ItemIcon/" + i);
        foreach (string e in new[] { "none", "fire", "ice", "holy" })
            Icons("ElementIcon/" + e);
        foreach (string w in new[] { "cri", "fire", "ice", "hp", "fire2", "tp" })
            Icons("WeaponSkillIcon/wskill_" + w);
        foreach (string p in new[] { "701", "702", "713" })
            Icons("PartnerIcon/pt_icon_" + p);
        foreach (string p in new[] { "hp", "sp", "card", "fire", "cri", "holy" })
            Icons("PartnerSkillIcon/pskill_" + p);
        for (int i = 0; i < 4; i++)
            Icons("SkillUnlockIcon/skill_icon_" + i);
        foreach (string r in new[] { "red", "blue", "green", "yellow" })
            Icons("RuneIcon/rune_" + r);
    }

    /// <summary>
    /// done runs only after job finishes, so a job that never ends never calls it.
    /// </summary>
    static IEnumerator<float> Await(IEnumerator<float> job, Action done)
    {
        yield return Timing.WaitUntilDone(Timing.RunCoroutine(job));
        done();
    }

    /// <summary>
    /// A screen as its prefab: an inactive object (a registered resource when path is given) with
    /// a CanvasGroup, the component, and blank parts on its empty UI fields.
    /// </summary>
    public static T Screen<T>(string path = null) where T : Component
    {
        GameObject go = new GameObject(typeof(T).Name);
        // Without a path the object is made inactive, so the component added next stays inactive
        // until a test sets it active.
        if (path != null)
            Engine.RegisterResource("AssetBundles/" + path, go);
        else
            go.SetActive(false);
        go.AddComponent<CanvasGroup>();
        return Fill(go.AddComponent<T>());
    }

    /// <summary>Sets a blank child part on every empty engine-typed field; arrays get n entries.</summary>
    public static T Fill<T>(T c, int n = 5) where T : Component
    {
        // This walks from the concrete type up to, but not including, MonoBehaviour. DeclaredOnly
        // makes each field turn up once, at its own level.
        for (Type t = c.GetType(); t != typeof(MonoBehaviour) && t != null; t = t.BaseType)
        {
            foreach (FieldInfo f in t.GetFields(Fields))
            {
                // Only public or [SerializeField] fields are filled, the ones a prefab would set.
                if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true))
                    continue;
                Type ft = f.FieldType;
                // Sprite arrays are sized but their entries stay null, since Part excludes Sprite.
                // Arrays that already have entries keep their length, and only empty slots are
                // filled.
                if (ft.IsArray && (Part(ft.GetElementType()) || ft.GetElementType() == typeof(Sprite)))
                {
                    Array a = (Array)f.GetValue(c);
                    if (a == null || a.Length == 0)
                        a = Array.CreateInstance(ft.GetElementType(), n);
                    for (int i = 0; i < a.Length; i++)
                        if (Part(ft.GetElementType()) && Empty(a.GetValue(i)))
                            a.SetValue(Make(c.gameObject, ft.GetElementType(), f.Name + i), i);
                    // The field is written back because a new array may have been made above.
                    f.SetValue(c, a);
                }
                else if (Part(ft) && Empty(f.GetValue(c)))
                    f.SetValue(c, Make(c.gameObject, ft, f.Name));
            }
        }
        return c;
    }

    static bool Empty(object v)
    {
        // The cast makes the comparison use UnityEngine.Object's own == operator, not a plain
        // reference check.
        return v == null || (v is UnityEngine.Object && (UnityEngine.Object)v == null);
    }

    static bool Part(Type t)
    {
        // Only GameObject and UnityEngine or Spine components are made. The game's own types stay
        // null, and so does any type with no namespace.
        return t == typeof(GameObject) || (typeof(Component).IsAssignableFrom(t) && t.Namespace != null
            && (t.Namespace.StartsWith("UnityEngine") || t.Namespace.StartsWith("Spine")));
    }

    static object Make(GameObject parent, Type t, string name)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent.transform);
        if (t == typeof(GameObject))
            return go;
        // A Selectable gets an Image on its object and a Text child before the component itself is
        // added.
        if (typeof(Selectable).IsAssignableFrom(t))
        {
            go.AddComponent<Image>();
            Child<Text>(go, "Text");
        }
        Component c = go.AddComponent(t);
        // ScrollRect and Dropdown get the child part they refer to (content, captionText).
        if (c is ScrollRect)
            ((ScrollRect)c).content = Child<RectTransform>(go, "content");
        if (c is Dropdown)
            ((Dropdown)c).captionText = Child<Text>(go, "caption");
        return c;
    }

    /// <summary>Registers blank prefabs (an Image) at AssetBundles/path for icons the screens load.</summary>
    public static void Icons(params string[] paths)
    {
        foreach (string path in paths)
        {
            GameObject go = new GameObject(path);
            Engine.RegisterResource("AssetBundles/" + path, go);
            go.AddComponent<Image>();
        }
    }

    /// <summary>The common dialogs (UI/ui_commonInfo, UI/ui_commonCostInfo).</summary>
    public static void Dialogs()
    {
        Screen<CommonInfoUI>("UI/ui_commonInfo");
        Screen<CommonCostInfoUI>("UI/ui_commonCostInfo");
    }

    /// <summary>The SkillUnlockUI prefab (UI/ui_skillunlock) with an Animator.</summary>
    public static void SkillUnlockPrefab()
    {
        SkillUnlockUI unlock = Screen<SkillUnlockUI>("UI/ui_skillunlock");
        unlock.animator = unlock.gameObject.AddComponent<Animator>();
    }
}

/// <summary>Jobs 9-10: character level-up with SP, skill and rune unlocks, the rune screen.</summary>
public class CharacterTests : GameTest
{
    /// <summary>
    /// This is fetched fresh on each use, so it always follows the current character.
    /// </summary>
    ZalvanoCharacterData Chara { get { return ZalvanoPlayerData.instance.GetCurrentCharacterData(); } }

    CharacterUI OpenCharacter()
    {
        GearKit.Menu();
        GearKit.SkillUnlockPrefab();
        CharacterUI ui = GearKit.Screen<CharacterUI>();
        // The release fades this Image's alpha, which a later assertion checks.
        ui.btnAddExpPress.gameObject.AddComponent<Image>();
        ui.gameObject.SetActive(true);
        // One step lets the newly active screen run its setup before input.
        Engine.Step();
        return ui;
    }

    [Fact]
    public void HoldingAddExpSpendsSpLevelsUpAndOpensSkillUnlock()
    {
        ZalvanoPlayerData.instance.SP = 100;
        CharacterUI ui = OpenCharacter();

        ui.OnPressDownBtnAddExp();
        RunUntil(() => Chara.Level == 2);
        // The unlock pop-up stops the hold as a release would.
        RunUntil(() => UIManager.instance.unlockUiList.Count == 2);
        ui.OnPressUpBtnAddExp();

        // 100 SP minus the 10 for level 1 leaves 90, split between SP and exp.
        Assert.Equal(90, ZalvanoPlayerData.instance.SP + Chara.Exp);   // level 1 lvupsp is 10
        Assert.Equal("2", ui.textLevel.text);
        // Skills 1 and 6 unlock at level 2.
        Assert.Equal(new[] { 1, 6, 0, 0 }, Chara.CurrentSkillRuneList);
        // Get reads the private m_name field of the second pop-up.
        Assert.Equal("Flash Slash", ((Text)Get(UIManager.instance.unlockUiList[1], "m_name")).text);
    }

    [Fact]
    public void SpPastTheLevelCostGoesBackToSpAndTopLevelSpendsNothing()
    {
        Chara.Level = 11;   // lvupsp 400; level 12 is the last row
        Chara.CurrentSkillRuneList = new[] { 1, 6, 11, 16 };
        Chara.CurrentSkillRuneUnlockList = new[] { 11, 11, 11, 11 };
        ZalvanoPlayerData.instance.SP = 1000;
        CharacterUI ui = OpenCharacter();

        ui.OnPressDownBtnAddExp();
        RunUntil(() => Chara.Level == 12);
        // The button is still held here, so the top level must absorb the extra steps without
        // spending.
        Engine.Run(() => false, 120);   // still held at the top level
        ui.OnPressUpBtnAddExp();
        Engine.Run(() => false, 30);

        // 1000 - 400 = 600, and the SP past the cost went back to SP, leaving exp at 0.
        Assert.Equal(600, ZalvanoPlayerData.instance.SP + Chara.Exp);
        Assert.Equal(0, Chara.Exp);
        Assert.Equal(0f, ui.btnAddExpPress.GetComponent<Image>().color.a);   // the release fades the held button
        // A fresh press at the top level spends nothing.
        ui.OnPressDownBtnAddExp();
        Engine.Run(() => false, 30);
        Assert.Equal(600, ZalvanoPlayerData.instance.SP);
    }

    [Fact]
    public void SkillsAndRunesUnlockOnceByLevel()
    {
        GearKit.Menu();
        GearKit.SkillUnlockPrefab();
        SkillTable skills = TableManager.instance.GetLoadedTable<SkillTable>("skill");
        Chara.Level = 3;

        skills.UpdateSkillUnlock();
        RunUntil(() => UIManager.instance.unlockUiList.Count == 5);
        // A second call adds no pop-ups and changes no lists, as the count still being 5 shows.
        skills.UpdateSkillUnlock();
        Engine.Run(() => false, 10);

        // Skills 1, 6 (level 2), 11 and runes 2, 7 (level 3), each with a pop-up.
        Assert.Equal(new[] { 1, 6, 11, 0 }, Chara.CurrentSkillRuneList);
        Assert.Equal(new[] { 3, 3, 0, 0 }, Chara.CurrentSkillRuneUnlockList);
        Assert.Equal(5, UIManager.instance.unlockUiList.Count);
    }

    [Fact]
    public void UnlockPopUpWhoseIconFailsToLoadLetsTheLaterOnesShow()
    {
        GearKit.Menu();
        GearKit.SkillUnlockPrefab();
        // A null resource makes this icon fail to load.
        Engine.RegisterResource("AssetBundles/SkillUnlockIcon/skill_icon_1", null);   // skill 6's icon is missing
        Chara.Level = 3;

        TableManager.instance.GetLoadedTable<SkillTable>("skill").UpdateSkillUnlock();
        // Only four of the five pop-ups show, since skill 6's icon failed to load.
        for (int shown = 0; shown < 4; shown++)   // skill 1, rune 2, rune 7, skill 11
        {
            RunUntil(() => UIManager.instance.unlockUiList.Count > 0 && UIManager.instance.unlockUiList[0] != null
                && UIManager.instance.unlockUiList[0].gameObject.activeSelf);
            // Confirming removes the front pop-up, so the next one becomes entry 0.
            UIManager.instance.unlockUiList[0].OnClickConfirmBtn();
        }

        Assert.Empty(UIManager.instance.unlockUiList);
    }

    SkillInfoUIv2 OpenSkillScreen(int level)
    {
        Chara.Level = level;
        CharacterUI character = OpenCharacter();
        TableManager.instance.GetLoadedTable<SkillTable>("skill").UpdateSkillUnlock();
        SkillInfoUIv2 prefab = GearKit.Screen<SkillInfoUIv2>("UI/ui_skill_info_v2");
        // Each skill item is built as a child with four rune buttons, since Fill is given 4.
        for (int i = 0; i < prefab.listSkillInfoItemUI.Length; i++)
        {
            SkillInfoItemUI item = GearKit.Fill(Child<SkillInfoItemUI>(prefab.gameObject, "skill" + i), 4);
            for (int j = 0; j < item.listBtnRune.Length; j++)
                item.listBtnRune[j] = GearKit.Fill(Child<SkillInfoUIRuneButton>(item.gameObject, "rune" + j));
            prefab.listSkillInfoItemUI[i] = item;
        }
        character.OnClickSkillBtn();
        // The screen is instantiated from the registered prefab, so the test waits for the copy.
        RunUntil(() => UnityEngine.Object.FindObjectOfType<SkillInfoUIv2>() != null);
        return UnityEngine.Object.FindObjectOfType<SkillInfoUIv2>();
    }

    [Fact]
    public void RuneChosenOnSkillScreenIsSavedForItsSkill()
    {
        SkillInfoUIv2 screen = OpenSkillScreen(6);
        SkillInfoItemUI fairy = screen.listSkillInfoItemUI[2];
        Assert.Equal("Fairy Potion", fairy.textSkillName.text);

        // Rune button 1 of this skill is rune 13.
        fairy.listBtnRune[1].OnClickBtn();   // 13 Iron Potion, level 6

        Assert.Equal(13, Chara.CurrentSkillRuneList[2]);
        Assert.Equal("Take 25% less damage for 10 s.", fairy.textRuneDes.text);
    }

    [Fact]
    public void RuneAgainClearsItAndTpRecoveryRuneSetsAutoTp()
    {
        SkillInfoUIv2 screen = OpenSkillScreen(10);
        SkillInfoItemUI fairy = screen.listSkillInfoItemUI[2];

        fairy.listBtnRune[3].OnClickBtn();   // 15 sustain_add_tp, rune_value 1
        Assert.Equal(15, Chara.CurrentSkillRuneList[2]);
        Assert.Equal(1, ZalvanoPlayerData.instance.characterAutoRevertTp);

        // Picking the chosen rune again returns the slot to the base skill 11 and clears auto TP.
        fairy.listBtnRune[3].OnClickBtn();
        Assert.Equal(11, Chara.CurrentSkillRuneList[2]);
        Assert.Equal(0, ZalvanoPlayerData.instance.characterAutoRevertTp);
    }

    [Fact]
    public void RunesAboveTheLevelAndSkillsNotYetUnlockedShowLocked()
    {
        SkillInfoUIv2 screen = OpenSkillScreen(4);

        SkillInfoItemUI fairy = screen.listSkillInfoItemUI[2];
        Assert.True(fairy.listBtnRune[0].button.interactable);      // 12 at level 4
        Assert.False(fairy.listBtnRune[1].button.interactable);     // 13 at level 6
        Assert.Equal("6級解鎖", fairy.listTextRuneName[1].text);
        SkillInfoItemUI last = screen.listSkillInfoItemUI[3];       // skill 16 unlocks at 5
        Assert.False(last.itemDesGroup.activeSelf);
        Assert.Equal("5級解鎖", last.textLocked.text);
    }

    [Fact]
    public void SkillScreenSetUpAgainAfterALevelUpUnlocksItsRunesAndSkill()
    {
        SkillInfoUIv2 screen = OpenSkillScreen(4);
        Chara.Level = 6;
        TableManager.instance.GetLoadedTable<SkillTable>("skill").UpdateSkillUnlock();

        // Setup runs again so the screen reads the new level and unlocks.
        screen.Setup();

        SkillInfoUIRuneButton iron = screen.listSkillInfoItemUI[2].listBtnRune[1];   // 13 at level 6
        Assert.True(iron.button.interactable);
        Assert.False(iron.imageLock.activeSelf);
        SkillInfoItemUI last = screen.listSkillInfoItemUI[3];                        // skill 16 at 5
        Assert.True(last.itemDesGroup.activeSelf);
        Assert.False(last.textLocked.gameObject.activeSelf);
        Assert.True(last.listBtnRune[0].button.interactable);
    }
}
