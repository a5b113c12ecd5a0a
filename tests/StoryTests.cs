/*
 * Drives the story dialog and the story review screens through prefabs built in code and
 * registered as resources, then steps the engine and checks visible text, button states and the
 * saved read list. RegisterDialog and RegisterReviewPrefabs must run before a screen is opened,
 * because the loaders fetch those objects by resource path. StartDialog, OpenReview and
 * OpenChapter wrap the asynchronous loads and pump frames until the load callback has fired. The
 * finished list is shared within a test and receives each category the dialog hands to its end
 * callback, so tests wait on it to know a scene has ended.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Job 23: the story dialog (DialogManager2) and the story review (StoryReviewUI -> StoryReviewSubUI).</summary>
public class StoryTests : GameTest
{
    /// <summary>
    /// Collects every category the dialog reports on ending, in order. Xunit builds a fresh
    /// instance for each test, so the list starts empty; a test that starts a second dialog clears
    /// it first, so its later assertion sees only the new category.
    /// </summary>
    readonly List<string> finished = new List<string>();

    /// <summary>
    /// Gives the GameObject behind the Transform that Child returns for name under parent, for
    /// fields that are typed as GameObject.
    /// </summary>
    static GameObject Go(GameObject parent, string name)
    {
        return Child<Transform>(parent, name).gameObject;
    }

    /// <summary>The "Dialog/DialogManager2" prefab: blank parts on its fields, the text with its typewriter.</summary>
    internal static void RegisterDialog()
    {
        // The resource is registered with the AssetBundles/ prefix, while StartDialog loads it as
        // "Dialog/DialogManager2", so the two strings must change together.
        GameObject go = new GameObject("DialogManager2");
        Engine.RegisterResource("AssetBundles/Dialog/DialogManager2", go);
        go.AddComponent<CanvasGroup>();
        DialogManager2 dm = go.AddComponent<DialogManager2>();
        dm.sprite_bg = Go(go, "bg");
        dm.image_messagebox = Child<CanvasGroup>(go, "messagebox");
        dm.imageLogBg = Go(go, "logBg");
        // The log panel and the log and skip buttons start hidden, so the test that expects
        // OnClickMenuBtn to turn them on can see a real change.
        dm.imageLogBg.SetActive(false);
        dm.btnLog = Go(go, "btnLog");
        dm.btnSkip = Go(go, "btnSkip");
        dm.btnLog.SetActive(false);
        dm.btnSkip.SetActive(false);
        // The blocker starts hidden; the portrait test then expects it to be active once the
        // dialog has ended.
        dm.blockerCenter = Child<Image>(go, "blocker");
        dm.blockerCenter.gameObject.SetActive(false);
        dm.text_name = Child<Text>(go, "name");
        dm.text_message = Child<Text>(go, "message");
        // The typewriter on the message text is what lets the first-tap test catch a line while it
        // is only partly typed.
        dm.text_message.gameObject.AddComponent<ZalvanoTypewriterEffect>();
        dm.cameraTachie = Child<Camera>(go, "cameraTachie");
        dm.cameraTachieEffect = Child<Transform>(go, "effect");
        dm.scrollRectLog = Child<ScrollRect>(go, "log");
        dm.logContent = Child<Transform>(go, "logContent");
        // The item is the template for log rows. It is hidden so that only its copies show under
        // logContent, where tests read dialogStep and the text colour.
        dm.itemDialog = Child<DialogUItem>(go, "item");
        dm.itemDialog.layoutElement = dm.itemDialog.gameObject.AddComponent<LayoutElement>();
        dm.itemDialog.textName = Child<Text>(dm.itemDialog.gameObject, "name");
        dm.itemDialog.textDialog = Child<Text>(dm.itemDialog.gameObject, "text");
        dm.itemDialog.textDialog.gameObject.AddComponent<Outline>();
        dm.itemDialog.gameObject.SetActive(false);
        dm.pos_sprite = Go(go, "pos_sprite");
        // Slots pos_0 to pos_4 take the portraits; the portrait test looks for the loaded
        // portraits under pos_0 and pos_1.
        dm.pos_0 = Child<CanvasGroup>(go, "pos_0").gameObject;
        dm.pos_1 = Child<CanvasGroup>(go, "pos_1").gameObject;
        dm.pos_2 = Child<CanvasGroup>(go, "pos_2").gameObject;
        dm.pos_3 = Child<CanvasGroup>(go, "pos_3").gameObject;
        dm.pos_4 = Child<CanvasGroup>(go, "pos_4").gameObject;
    }

    /// <summary>Loads the dialog prefab as BattleScene does and starts the category.</summary>
    DialogManager2 StartDialog(string category)
    {
        // The prefab is registered on every call, so a test may start one dialog after another;
        // the skip test does this.
        RegisterDialog();
        DialogManager2 dm = null;
        bool loaded = false;
        // The load callback stores the dialog and starts the category at once, passing
        // finished.Add as the end callback.
        ResourceManager.instance.LoadGameObject<DialogManager2>("Dialog/DialogManager2", c =>
        {
            dm = c;
            loaded = true;
            c.StartDialog(category, finished.Add);
        });
        // dm stays null until the load callback has run, so frames are pumped until then.
        RunUntil(() => loaded);
        return dm;
    }

    /// <summary>
    /// UnityEngine.Object overloads ==, so an object that has been destroyed compares equal to
    /// null; tests use this to see a Destroy take effect.
    /// </summary>
    static bool Gone(Object o)
    {
        return o == null;
    }

    /// <summary>
    /// Unlocking partner 701 opens only the first side section. Tapping the open section hides both
    /// review screens and plays its dialog. When the dialog ends, the screens come back, the story
    /// id is saved as read, and the dialog is destroyed one frame later.
    /// </summary>
    [Fact]
    public void ReviewReplaysAnUnlockedSideStoryToTheEndAndMarksItRead()
    {
        LoadTable<ChapterTable>(ChapterTable.TABLE_NAME);
        LoadTable<SectionTable>(SectionTable.TABLE_NAME);
        LoadTable<PartnerTable>(PartnerTable.TABLE_NAME);
        ZalvanoPlayerData.instance.UnlockPartner(701); // rank 1: "Aria 1" (rank 1) open, "Aria 2" (rank 3) locked
        BuildUIManager();
        RegisterReviewPrefabs();
        RegisterDialog();

        StoryReviewUI review = OpenReview();
        // Switching to the side tab first means OpenChapter finds the single side chapter rather
        // than a main one.
        review.OnClickTagBtn((int)ChapterTable.Tab.sub);
        StoryReviewSubUI sub = OpenChapter(review);
        StoryReviewSubUiUnit[] sections = sub.content.GetComponentsInChildren<StoryReviewSubUiUnit>();
        // The locked section shows its unlock requirement in place of a title, and its button is
        // not interactable.
        Assert.Equal(new[] { "Aria 1 First Meeting", "Raise Aria to rank 3." }, sections.Select(s => s.textTitle.text));
        Assert.Equal(new[] { true, false }, sections.Select(s => s.btn.interactable));

        // The locked section is tapped first to show that it starts nothing; the wait below only
        // passes once the open section's dialog is on screen.
        sections[1].OnClickUnit();
        sections[0].OnClickUnit();
        // The null-conditional covers the frames before the dialog prefab has finished loading.
        RunUntil(() => Object.FindObjectOfType<DialogManager2>()?.text_name.text == "Aria");
        Assert.False(review.gameObject.activeSelf);
        Assert.False(sub.gameObject.activeSelf);

        // Each frame the dialog is looked up again and tapped. A tap either finishes the current
        // line or moves to the next one. The loop ends when the sub screen is active again.
        RunUntil(() =>
        {
            DialogManager2 dm = Object.FindObjectOfType<DialogManager2>();
            if (dm != null) dm.OnClickDialogButton();
            return sub.gameObject.activeSelf;
        });
        Assert.Equal(new[] { "sub_aria_01" }, ZalvanoPlayerData.instance.ListReadedStoryID);
        Assert.True(review.gameObject.activeSelf);
        // Destruction takes effect one frame after the end, hence the step before checking that no
        // dialog is left.
        Engine.Step();
        Assert.Null(Object.FindObjectOfType<DialogManager2>());
    }

    /// <summary>
    /// Once main_01 is read, its section opens and the next one shows only a hint. A side chapter
    /// whose partner is not owned shows its locker text, and tapping its banner opens nothing.
    /// </summary>
    [Fact]
    public void ReviewOpensMainSectionsOnceReadAndKeepsSideChaptersClosedWithoutThePartner()
    {
        LoadTable<ChapterTable>(ChapterTable.TABLE_NAME);
        LoadTable<SectionTable>(SectionTable.TABLE_NAME);
        LoadTable<PartnerTable>(PartnerTable.TABLE_NAME);
        ZalvanoPlayerData.instance.ListReadedStoryID.Add("main_01");
        BuildUIManager();
        RegisterReviewPrefabs();

        StoryReviewUI review = OpenReview();
        StoryReviewSubUI sub = OpenChapter(review);
        StoryReviewSubUiUnit[] sections = sub.content.GetComponentsInChildren<StoryReviewSubUiUnit>();
        Assert.Equal(new[] { "1-1 Departure", "Read in the main story." }, sections.Select(s => s.textTitle.text));
        Assert.Equal(new[] { true, false }, sections.Select(s => s.btn.interactable));
        // The sub screen is closed and the test waits until it is destroyed, so the later
        // FindObjectOfType cannot pick up the old screen.
        sub.OnClickCloseBtn();
        RunUntil(() => Gone(sub));

        review.OnClickTagBtn((int)ChapterTable.Tab.sub);
        // The tab switch is given two frames to rebuild the list before its single unit is read.
        Engine.Step();
        Engine.Step();
        StoryReviewUiUnit aria = review.content.GetComponentsInChildren<StoryReviewUiUnit>().Single();
        Assert.Equal("Summon Aria to unlock.", aria.textLocker.text);
        aria.OnClickBanner();
        // Ten frames act as a bounded wait; no sub screen may appear during them.
        for (int i = 0; i < 10; i++) Engine.Step();
        Assert.Null(Object.FindObjectOfType<StoryReviewSubUI>());
    }

    StoryReviewUI OpenReview()
    {
        StoryReviewUI review = null;
        // Setup is called inside the open callback with the main tab, then frames are pumped until
        // the callback has stored the screen.
        UIManager.instance.OpenUI<StoryReviewUI>("UI/ui_story_review", ui => { review = ui; ui.Setup(ChapterTable.Tab.main); });
        RunUntil(() => review != null);
        // One more frame lets the screen fill its list of chapter units.
        Engine.Step();
        return review;
    }

    StoryReviewSubUI OpenChapter(StoryReviewUI review)
    {
        Engine.Step();
        // Single throws unless the current tab holds exactly one chapter unit, so callers pick the
        // tab before calling.
        review.content.GetComponentsInChildren<StoryReviewUiUnit>().Single().OnClickBanner();
        RunUntil(() => Object.FindObjectOfType<StoryReviewSubUI>() != null);
        Engine.Step();
        return Object.FindObjectOfType<StoryReviewSubUI>();
    }

    /// <summary>
    /// Builds the review screen and its chapter sub screen as two resources. Each unit template
    /// stays hidden so that only the copies made from it show up.
    /// </summary>
    static void RegisterReviewPrefabs()
    {
        GameObject go = new GameObject("ui_story_review");
        Engine.RegisterResource("AssetBundles/UI/ui_story_review", go);
        go.AddComponent<CanvasGroup>();
        StoryReviewUI review = go.AddComponent<StoryReviewUI>();
        review.content = Child<Transform>(go, "content");
        review.tags_active = new[] { Go(go, "tag0"), Go(go, "tag1") };
        review.tags_name = new[] { Child<Text>(go, "tagName0"), Child<Text>(go, "tagName1") };
        StoryReviewUiUnit unit = Child<StoryReviewUiUnit>(go, "unit");
        GameObject u = unit.gameObject;
        unit.Bg = Child<Image>(u, "bg");
        unit.bannerPos = Child<Transform>(u, "bannerPos");
        unit.textTagName = Child<Text>(u, "tag");
        unit.textTitleName = Child<Text>(u, "title");
        unit.imgTitleBg = Child<RectTransform>(u, "titleBg");
        unit.imgStoryTop = Child<Image>(u, "storyTop");
        unit.bannerGrey = Child<Image>(u, "bannerGrey");
        unit.textNickname = Child<Text>(u, "nickname");
        unit.textName = Child<Text>(u, "name");
        unit.textName.gameObject.AddComponent<Outline>();
        unit.textUnlockAmount = Child<Text>(u, "unlockAmount");
        unit.imgCharaTop = Child<Image>(u, "charaTop");
        unit.CharaPos = Child<Transform>(u, "charaPos");
        unit.textLocker = Child<Text>(u, "locker");
        // Empty lock arrays leave the screen nothing to toggle for those parts; the two type
        // markers are named for main and side.
        unit.objLock = new GameObject[0];
        unit.objunLock = new GameObject[0];
        unit.objUnitType = new[] { Go(u, "typeMain"), Go(u, "typeSub") };
        u.SetActive(false);
        review.unit = unit;

        GameObject subGo = new GameObject("ui_story_review_sub");
        Engine.RegisterResource("AssetBundles/UI/ui_story_review_sub", subGo);
        subGo.AddComponent<CanvasGroup>();
        StoryReviewSubUI sub = subGo.AddComponent<StoryReviewSubUI>();
        sub.content = Child<Transform>(subGo, "content");
        sub.textTitle = Child<Text>(subGo, "title");
        sub.unit = Child<StoryReviewSubUiUnit>(subGo, "unit");
        sub.unit.textTitle = Child<Text>(sub.unit.gameObject, "title");
        // The Button added here is the one whose interactable state the tests read for locked and
        // open sections.
        sub.unit.btn = sub.unit.gameObject.AddComponent<Button>();
        sub.unit.gameObject.SetActive(false);
    }

    /// <summary>
    /// The first tap completes the line being typed. The second tap moves to the next speaker. The
    /// log marks the step being shown in a different colour. Tapping on to the end saves the
    /// category as read and destroys the dialog.
    /// </summary>
    [Fact]
    public void FirstTapFinishesTheLineSecondTapShowsTheNextAndTheLogMarksIt()
    {
        DialogManager2 dm = StartDialog("main_02");
        // The test waits until typing has started and checks that the line is not yet complete.
        RunUntil(() => dm.text_message.text.Length > 0);
        Assert.NotEqual("The forest is quiet today.", dm.text_message.text);

        // A single tap fills in the whole line within the same call, before any frame runs.
        dm.OnClickDialogButton();
        Assert.Equal("The forest is quiet today.", dm.text_message.text);
        // Five idle frames leave the same speaker on screen, so lines do not advance by
        // themselves.
        for (int i = 0; i < 5; i++) Engine.Step();
        Assert.Equal("Zalvano", dm.text_name.text);

        dm.OnClickDialogButton();
        RunUntil(() => dm.text_name.text == "Fairy");
        dm.OnClickMenuBtn();
        Assert.True(dm.btnLog.activeSelf && dm.btnSkip.activeSelf);
        dm.OnClickLogBtn();
        DialogUItem[] log = dm.logContent.GetComponentsInChildren<DialogUItem>();
        // The log lists steps 1 and 2. The earlier line is white, and the latest one carries the
        // tint (1, 0.945, 0.745).
        Assert.Equal(new[] { 1, 2 }, log.Select(l => l.dialogStep));
        Assert.Equal(Color.white, log[0].textDialog.color);
        Assert.Equal(new Color(1, 0.945f, 0.745f), log[1].textDialog.color);

        // The test taps every frame until the end callback has reported the category.
        RunUntil(() => { dm.OnClickDialogButton(); return finished.Count > 0; });
        Assert.Equal(new[] { "main_02" }, finished);
        Assert.Contains("main_02", ZalvanoPlayerData.instance.ListReadedStoryID);
        Engine.Step();
        Assert.True(Gone(dm));
    }

    [Fact]
    public void SkipEndsTheSceneAndAnUnknownCategoryEndsWithoutMarkingAnything()
    {
        // Skip ends the scene with the last line still shown and still saves it as read. An
        // unknown category calls the end callback with its own name and adds nothing to the read
        // list.
        DialogManager2 dm = StartDialog("main_01");
        RunUntil(() => dm.text_message.text == "The road ahead is long.");
        Engine.Step();
        Engine.Step();
        dm.OnClickSkipBtn();
        RunUntil(() => finished.Count > 0);
        Assert.Equal("The road ahead is long.", dm.text_message.text);
        Assert.Equal(new[] { "main_01" }, ZalvanoPlayerData.instance.ListReadedStoryID);
        RunUntil(() => Gone(dm));

        // The list is cleared so that the second dialog's report can be checked on its own.
        finished.Clear();
        StartDialog("no_such_story");
        RunUntil(() => finished.Count > 0);
        Assert.Equal(new[] { "no_such_story" }, finished);
        Assert.Equal(new[] { "main_01" }, ZalvanoPlayerData.instance.ListReadedStoryID);
    }

    /// <summary>
    /// An object tagged BattleCamera stands in for the battle camera. A dialog that ends at once is
    /// followed by 90 more steps with a condition that never holds. No exception may be logged, and
    /// the camera must still be active.
    /// </summary>
    [Fact]
    public void DialogEndedInItsFirstSecondsLeavesTheBattleCamerasOn()
    {
        GameObject camera = new GameObject("camera") { tag = "BattleCamera" };
        List<string> exceptions = new List<string>();
        // Only messages of type Exception are kept, so ordinary log lines do not fail the test.
        Application.LogCallback log = (message, trace, type) => { if (type == LogType.Exception) exceptions.Add(message); };
        Application.logMessageReceived += log;
        try
        {
            StartDialog("no_such_story");
            RunUntil(() => finished.Count > 0);
            Engine.Run(() => false, 3 * 30);
        }
        finally
        {
            // The handler is removed in finally, so logs from later tests are never added to this
            // list.
            Application.logMessageReceived -= log;
        }
        Assert.Empty(exceptions);
        Assert.True(camera.activeSelf);
    }

    /// <summary>
    /// Portrait commands (rows added to the loaded table): LOAD_TACHIE loads "Tachie/name" into a
    /// slot, SHOW_TEXT plays the speaker's states, greys the others, and plays value4 once typed;
    /// FADE_IN_OUT_BLACK moves on when its fade ends; UNLOAD_TACHIE removes the portrait.
    /// </summary>
    [Fact]
    public void PortraitCommandsLoadAnimateGreyAndUnloadTheTachie()
    {
        // Two portrait prefabs are registered, each with a character image and animated eye and
        // mouth parts.
        foreach (string name in new[] { "tachie_aria", "tachie_zalvano" })
        {
            GameObject t = new GameObject(name);
            Engine.RegisterResource("AssetBundles/Tachie/" + name, t);
            CharacterTachieController c = t.AddComponent<CharacterTachieController>();
            c.imageCharacter = t.AddComponent<Image>();
            c.imageEye_0 = Child<Image>(t, "eye");
            c.imageMouth_0 = Child<Image>(t, "mouth");
            c.animatorEye_0 = c.imageEye_0.gameObject.AddComponent<Animator>();
            c.animatorMouth_0 = c.imageMouth_0.gameObject.AddComponent<Animator>();
        }
        DialogTable table = LoadTable<DialogTable>(DialogTable.TABLE_NAME);
        // The rows are put straight into the loaded dialog table under the "portrait" key, so no
        // table file is needed for this scene.
        table.dicTableData["portrait"] = new List<DialogData>
        {
            Row("LOAD_TACHIE", "tachie_zalvano", "tachie_aria"),
            Row("SHOW_TEXT", "Aria", "Hi.", "tachie_aria", "mouth_speak", "mouth_close", "eye_smile"),
            Row("FADE_IN_OUT_BLACK", "True", "0.2"),
            Row("UNLOAD_TACHIE", "tachie_aria"),
        };

        DialogManager2 dm = StartDialog("portrait");
        RunUntil(() => dm.text_message.text == "Hi.");
        // The test expects LOAD_TACHIE's first value in slot pos_0 and its second in pos_1.
        CharacterTachieController aria = dm.pos_1.GetComponentInChildren<CharacterTachieController>();
        CharacterTachieController zalvano = dm.pos_0.GetComponentInChildren<CharacterTachieController>();
        Assert.Equal("tachie_aria", aria.name);
        // The eye state is set as soon as the line starts. The mouth reaches value4,
        // "mouth_close", only after typing has finished.
        Assert.Equal("eye_smile", aria.animatorEye_0.currentState);
        RunUntil(() => aria.animatorMouth_0.currentState == "mouth_close");
        for (int i = 0; i < 5; i++) Engine.Step();
        // The speaker keeps full colour, and the other portrait is greyed to 0.75.
        Assert.Equal(new Color(1, 1, 1), aria.imageCharacter.crossFadeColor);
        Assert.Equal(new Color(0.75f, 0.75f, 0.75f), zalvano.imageCharacter.crossFadeColor);

        // The tap moves past the line to the fade and then to UNLOAD_TACHIE; the end callback
        // fires after the fade has finished.
        dm.OnClickDialogButton();
        RunUntil(() => finished.Count > 0);
        Assert.True(dm.blockerCenter.gameObject.activeSelf);
        Assert.Null(dm.pos_1.GetComponentInChildren<CharacterTachieController>());
        Assert.Equal(new[] { "portrait" }, ZalvanoPlayerData.instance.ListReadedStoryID);
    }

    /// <summary>
    /// Pads the values to six with "0". For example, Row("UNLOAD_TACHIE", "tachie_aria") gives
    /// value0 "tachie_aria" and value1 to value5 "0". More than six values make the repeat count
    /// negative, and Enumerable.Repeat throws.
    /// </summary>
    static DialogData Row(string type, params string[] values)
    {
        string[] v = values.Concat(Enumerable.Repeat("0", 6 - values.Length)).ToArray();
        return new DialogData { id = type, category = "portrait", type = type, note = "", value0 = v[0], value1 = v[1], value2 = v[2], value3 = v[3], value4 = v[4], value5 = v[5] };
    }
}
