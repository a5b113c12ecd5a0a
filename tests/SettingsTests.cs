/*
 * Drives the settings menu, Google login and the cloud save and restore flows frame by frame.
 * SettingsKit builds a battle menu and registers bare prefabs at the paths each settings window is
 * opened from, so the window scripts run on blank parts. TaskPump stands in for the main thread,
 * so task continuations from the login manager queue up and run between frames the test steps.
 * Each test opens windows through their click handlers and plays until a window appears or closes.
 * It then checks PlayerPrefs keys, the events sent, the login state, the local save file, and the
 * database JSON under DataPath.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static GameTest;

/// <summary>SettingsKit as the build holds them: the UIManager, prefabs registered at "AssetBundles/&lt;path&gt;".</summary>
static class SettingsKit
{
    public static bool IsOpen<T>() where T : Component
    {
        // A window counts as open while any UiDataList entry carries a T component.
        return UIManager.instance.UiDataList.Exists(x => x.GetComponent<T>() != null);
    }

    /// <summary>Opens a window as its callers do and plays until it has started.</summary>
    public static T Open<T>(string path, UIManager.TransferEffect effect = UIManager.TransferEffect.FADE, Action<T> setup = null) where T : Component
    {
        T ui = null;
        // The callback hands over the window once it is created; the test fails if that does not
        // happen within 100 frames.
        UIManager.instance.OpenUI<T>(path, x => { ui = x; if (setup != null) setup(x); }, effect, false);
        Assert.True(Engine.Run(() => ui != null, 100));
        Engine.Step();
        return ui;
    }

    public static void Step(int frames)
    {
        for (int i = 0; i < frames; i++)
            Engine.Step();
    }

    /// <summary>The battle menu with blank parts on the fields its Start and the settings/gesture paths use.</summary>
    public static MenuUIv3 BuildMenu()
    {
        GameObject go = new GameObject("MenuUIv3");
        // The object stays inactive while its fields are filled, so the component's Awake and
        // OnEnable only run on activation below, with every part already set.
        go.SetActive(false);
        MenuUIv3 menu = go.AddComponent<MenuUIv3>();
        menu.listBattleMobHpSlider = new GameObject[0];
        menu.textCrystal = Child<Text>(go, "crystal");
        menu.groupCrystal = Child<Animator>(go, "groupCrystal");
        menu.textLevel = Child<Text>(go, "level");
        menu.uiCharacter = ClosedPanel<CharacterUI>(go);
        menu.uiPartner = ClosedPanel<PartnerUI>(go);
        menu.uiEquip = ClosedPanel<EquipUI>(go);
        // Writes battleSkillButton_0 to battleSkillButton_3 by field name through Set, each filled
        // by GearKit.Fill.
        for (int i = 0; i < 4; i++)
            Set(menu, "battleSkillButton_" + i, GearKit.Fill(Child<BattleSkillButton>(go, "skill" + i)));
        go.SetActive(true);
        return menu;
    }

    static T ClosedPanel<T>(GameObject parent) where T : Component
    {
        T panel = Child<T>(parent, typeof(T).Name);
        // Starts inactive, as a closed panel.
        panel.gameObject.SetActive(false);
        return panel;
    }

    public static SettingsToggleSlider Toggle(GameObject parent, string name)
    {
        SettingsToggleSlider toggle = Child<SettingsToggleSlider>(parent, name);
        // The toggle's state is read back through this slider: the tests expect 1 for on and 0 for
        // off.
        toggle.slider = Child<Slider>(toggle.gameObject, "slider");
        return toggle;
    }

    public static Button ButtonWithText(GameObject parent, string name)
    {
        Button b = Child<Button>(parent, name);
        Child<Text>(b.gameObject, "text");
        return b;
    }

    /// <summary>The settings menu and the windows it opens, at the paths SettingsUI opens them.</summary>
    public static void RegisterSettingsPrefabs()
    {
        // Each Prefab call registers a bare object at the path its window is opened from, with
        // only the fields that window touches filled in.
        SettingsUI settings = Prefab<SettingsUI>("UI/ui_settings");
        settings.toggleGesture = Toggle(settings.gameObject, "gesture");
        settings.toggleNotification = Toggle(settings.gameObject, "notification");
        settings.toggleMoonMoon = Toggle(settings.gameObject, "moonmoon");
        settings.textLogin = Child<Text>(settings.gameObject, "login");
        SettingsMoonMoonItemUI moonMoon = Child<SettingsMoonMoonItemUI>(settings.gameObject, "moonmoonItem");
        moonMoon.button = Child<Button>(moonMoon.gameObject, "unlock");
        // Points at the toggleMoonMoon object, so the item showing or hiding it by ownership is
        // what the menu test reads back through activeSelf.
        moonMoon.toggleSlider = settings.toggleMoonMoon.gameObject;
        moonMoon.textUnlockMoonMoon = Child<Text>(moonMoon.gameObject, "unlockText").gameObject;
        Child<SettingsRestoringItemUI>(settings.gameObject, "restore");

        SettingsVolumeUI volume = Prefab<SettingsVolumeUI>("UI/ui_settings_volume");
        volume.textBgmVolume = Child<Text>(volume.gameObject, "bgmText");
        volume.sliderBgmVolume = Child<Slider>(volume.gameObject, "bgm");
        volume.textSoundVolume = Child<Text>(volume.gameObject, "soundText");
        volume.sliderSoundVolume = Child<Slider>(volume.gameObject, "sound");

        LanguageUI language = Prefab<LanguageUI>("UI/ui_language");
        // Four buttons, one per language index; the test indexes this array with
        // (int)Language.Japanese.
        language.btnList = new Button[4];
        for (int i = 0; i < 4; i++)
            language.btnList[i] = Child<Button>(language.gameObject, "lang" + i);

        SettingsSaveUI save = Prefab<SettingsSaveUI>("UI/ui_settings_save");
        save.imageBg = Child<Transform>(save.gameObject, "bg");
        save.textNetworkConnecting = Child<Transform>(save.gameObject, "connecting").gameObject;
        save.textLastSaveTime = Child<Text>(save.gameObject, "lastSave");

        Prefab<SettingsLoginUI>(SettingsLoginUI.PATH_ASSET);
        Prefab<InterConectUI>("UI/ui_inter_conect").gameObject.AddComponent<Animator>();

        CommonInfoUI info = Prefab<CommonInfoUI>(CommonInfoUI.PATH_ASSET);
        // textTitle is non-public (Title reads it with BindingFlags.NonPublic), so both labels are
        // set by field name.
        Set(info, "textTitle", Child<Text>(info.gameObject, "title"));
        Set(info, "textDesc", Child<Text>(info.gameObject, "desc"));
        info.YesBtn = ButtonWithText(info.gameObject, "yes");
        info.NoBtn = ButtonWithText(info.gameObject, "no");
        // Waits up to 100 frames for LocalizationManager, whose strings the tests compare with
        // window text.
        Assert.True(Engine.Run(() => LocalizationManager.instance.IsInitialized, 100));
    }
}

/// <summary>
/// The main thread for code that answers through tasks (sign-in, Firebase). The login manager's
/// answers come back on the run loop (ContinueWithOnMainThread) in the frame after their task ends;
/// a continuation started in here without a scheduler is queued to this scheduler instead of going
/// to pool threads, runs after the next full frame, and fails the test if it throws.
/// </summary>
sealed class TaskPump : TaskScheduler
{
    /// <summary>
    /// Holds continuations queued since the last Frame. Access is locked because QueueTask may be
    /// called from whichever thread completes a task.
    /// </summary>
    readonly List<Task> queue = new List<Task>();
    /// <summary>
    /// The one task allowed to run inline; it is set only while Run executes.
    /// </summary>
    Task inline;

    protected override void QueueTask(Task task) { lock (queue) queue.Add(task); }

    /// <summary>
    /// Refuses inline execution for anything but the current Run task, so continuations wait in the
    /// queue for Frame instead of running inside the code that finished their task.
    /// </summary>
    protected override bool TryExecuteTaskInline(Task task, bool wasQueued) { return task == inline && TryExecuteTask(task); }

    protected override IEnumerable<Task> GetScheduledTasks() { lock (queue) return queue.ToArray(); }

    public void Run(Action action)
    {
        // Running the action as a task on this scheduler makes this scheduler
        // TaskScheduler.Current inside it, so a ContinueWith there with no scheduler queues here.
        // inline is cleared before GetResult rethrows any failure from the action, so a failure
        // never leaves it set.
        inline = new Task(action);
        inline.RunSynchronously(this);
        Task done = inline;
        inline = null;
        done.GetAwaiter().GetResult();
    }

    /// <summary>Plays a frame, then runs the answers that were waiting before it.</summary>
    public void Frame()
    {
        Task[] ready;
        // Snapshot taken before the step, so anything the step or these tasks queue waits for the
        // next Frame.
        lock (queue) { ready = queue.ToArray(); queue.Clear(); }
        // The engine step also goes through Run, so continuations started by the frame's updates
        // queue here too.
        Run(Engine.Step);
        foreach (Task task in ready)
        {
            TryExecuteTask(task);
            // TryExecuteTask does not throw for a faulted task, so the inner exception is rethrown
            // here, failing the test in the frame that ran it.
            if (task.IsFaulted)
                throw task.Exception.InnerException;
        }
    }

    public void Play(Func<bool> until, int maxFrames = 300)
    {
        // Checks the condition before each frame, then once more to fail with a message when
        // maxFrames (default 300) ran out first.
        for (int i = 0; i < maxFrames && !until(); i++)
            Frame();
        Assert.True(until(), "condition not reached in " + maxFrames + " frames");
    }
}

/// <summary>Jobs 26-27: the settings menu; Google login and cloud save/restore.</summary>
public class SettingsTests : GameTest
{
    /// <summary>
    /// Each entry is the event id followed by its arguments, in the order the events were raised.
    /// </summary>
    readonly List<object[]> sent = new List<object[]>();
    /// <summary>
    /// One pump per test, since xUnit builds a new class instance for every test.
    /// </summary>
    readonly TaskPump main = new TaskPump();

    void Listen(params EventManager.EventID[] ids)
    {
        foreach (EventManager.EventID id in ids)
        {
            EventManager.EventID ev = id;
            // Puts the id in front of the arguments so an assertion can compare one flat array.
            EventManager.instance.RegisterEvent(ev, args => { var l = new List<object> { ev }; l.AddRange(args); sent.Add(l.ToArray()); });
        }
    }

    [Fact]
    public void SettingsFromMenuWriteTogglePrefsVolumeAndLanguage()
    {
        BuildUIManager();
        SettingsKit.RegisterSettingsPrefabs();
        // MoonMoon is owned, so the settings menu should show its toggle.
        ZalvanoPlayerData.instance.MoonMoon = true;
        MenuUIv3 menu = SettingsKit.BuildMenu();
        GestureInput gesture = new GameObject("gesture").AddComponent<GestureInput>();
        SoundManager sound = SoundManager.instance;
        Engine.Step();
        Listen(EventManager.EventID.SettingsEnableMoonMoon);

        menu.OnClickSettingsBtn();
        RunUntil(() => Top<SettingsUI>() != null);
        Engine.Step();
        SettingsUI settings = Top<SettingsUI>();
        Assert.Equal(1f, settings.toggleGesture.slider.value);
        Assert.True(settings.toggleMoonMoon.gameObject.activeSelf);                         // MoonMoon owned
        Assert.False(settings.GetComponentInChildren<SettingsRestoringItemUI>(true).gameObject.activeSelf);  // nothing to restore

        // Every toggle starts on; one click turns it off and writes 0. The prefs are read with
        // default 1, so a missing key fails the check.
        settings.toggleGesture.OnClickToggleSilder();
        settings.toggleNotification.OnClickToggleSilder();
        settings.toggleMoonMoon.OnClickToggleSilder();
        Assert.Equal(0, PlayerPrefs.GetInt("zalvano_settings_gesture", 1));
        Assert.False(gesture.enabled);                  // SettingsGesture heard by its reader
        Assert.Equal(0, PlayerPrefs.GetInt("zalvano_settings_notification", 1));
        Assert.Equal(0, PlayerPrefs.GetInt("zalvano_settings_moonmoon", 1));
        // Turning MoonMoon off raises SettingsEnableMoonMoon with false as its only argument.
        Assert.Equal(new object[] { EventManager.EventID.SettingsEnableMoonMoon, false }, sent[0]);

        settings.OnClickVolumeBtn();
        RunUntil(() => Top<SettingsVolumeUI>() != null);
        Engine.Step();
        SettingsVolumeUI volume = Top<SettingsVolumeUI>();
        volume.sliderBgmVolume.value = 0.3f;
        // The handler is called directly after the value is set, as a slider change would call it.
        volume.OnSliderChangeBgmVolume();
        Assert.Equal(0.3f, sound.bgmAudioSource.volume);     // SettingsVolume heard by SoundManager
        volume.OnClickCloseBtn();
        // A destroyed window compares equal to null through Unity's overloaded ==, so this waits
        // for the close to finish.
        RunUntil(() => volume == null);
        // Expects bgm at 0.3 and sound unchanged at 0.5; the defaults differ from those values, so
        // a missing key would fail.
        Assert.Equal(0.3f, PlayerPrefs.GetFloat("zalvano_settings_volume_bgm", 1f));
        Assert.Equal(0.5f, PlayerPrefs.GetFloat("zalvano_settings_volume_sound", 0f));

        settings.OnClickLanguageBtn();
        RunUntil(() => Top<LanguageUI>() != null);
        Engine.Step();
        LanguageUI language = Top<LanguageUI>();
        // Picking Japanese switches the current language and makes that language's button
        // non-interactable.
        language.OnClickLanguageBtn((int)Language.Japanese);
        Assert.Equal(Language.Japanese, LocalizationManager.instance.CurrentLanguage);
        Assert.False(language.btnList[(int)Language.Japanese].interactable);
        language.OnClickCloseBtn();

        settings.OnClickCloseBtn();
        RunUntil(() => settings == null && language == null);
    }

    /// <summary>The toggles start from the stored prefs, and turning one back on tells its reader.</summary>
    [Fact]
    public void TogglesStartFromStoredPrefsAndTurnBackOn()
    {
        // Stored before the UI and the reader exist, so both start from the off value.
        PlayerPrefs.SetInt("zalvano_settings_gesture", 0);
        BuildUIManager();
        SettingsKit.RegisterSettingsPrefabs();
        GestureInput gesture = new GameObject("gesture").AddComponent<GestureInput>();
        Engine.Step();
        // After one frame the reader is already off, from the stored pref alone.
        Assert.False(gesture.enabled);

        SettingsUI settings = SettingsKit.Open<SettingsUI>("UI/ui_settings");
        Assert.Equal(0f, settings.toggleGesture.slider.value);
        // No moonmoon pref is stored, so that toggle starts on.
        Assert.Equal(1f, settings.toggleMoonMoon.slider.value);
        settings.toggleGesture.OnClickToggleSilder();
        Assert.True(gesture.enabled);
        Assert.Equal(1, PlayerPrefs.GetInt("zalvano_settings_gesture", 0));
        // The pref and the reader change at once, but the slider value is waited for over later
        // frames rather than read at once.
        RunUntil(() => settings.toggleGesture.slider.value == 1f);
    }

    /// <summary>The account button logs in through the sign-in window, then logs out.</summary>
    [Fact]
    public void AccountButtonLogsInThenOut()
    {
        BuildUIManager();
        SettingsKit.RegisterSettingsPrefabs();
        SettingsUI settings = SettingsKit.Open<SettingsUI>("UI/ui_settings");
        Assert.Equal("Login", settings.textLogin.text);

        settings.OnClickLoginBtn();
        RunUntil(() => Top<SettingsLoginUI>() != null);
        // OnClickYes runs inside the pump so the sign-in continuations queue to it; the test then
        // plays until the auto-login key is written.
        main.Run(Top<SettingsLoginUI>().OnClickYes);
        main.Play(() => PlayerPrefs.HasKey("zalvano_enable_auto_login"));
        Assert.True(ZalvanoLoginManager.instance.IsLogined);
        Assert.Equal("Logout", settings.textLogin.text);
        Assert.False(SettingsKit.IsOpen<InterConectUI>());
        Assert.False(SettingsKit.IsOpen<CommonInfoUI>());   // no failure dialog

        // While logged in, the same button logs out at once: no frame passes before the state, key
        // and label are checked.
        settings.OnClickLoginBtn();
        Assert.False(ZalvanoLoginManager.instance.IsLogined);
        Assert.False(PlayerPrefs.HasKey("zalvano_enable_auto_login"));
        Assert.Equal("Login", settings.textLogin.text);
    }

    /// <summary>At boot the login is made again, silently, only after an earlier login.</summary>
    [Fact]
    public void BootLogsInAgainOnlyAfterEarlierLogin()
    {
        // With no earlier login, the boot check stays logged out through five frames of answers.
        main.Run(ZalvanoLoginManager.instance.CheckGoogleIsLogin);
        for (int i = 0; i < 5; i++)
            main.Frame();
        Assert.False(ZalvanoLoginManager.instance.IsLogined);

        main.Run(() => ZalvanoLoginManager.instance.LoginFirebaseWithGoogle(null));
        main.Play(() => PlayerPrefs.HasKey("zalvano_enable_auto_login"));
        // After this and one frame, the manager that answers starts logged out (checked below), so
        // only the stored auto-login key can log it in again.
        UnityEngine.Object.Destroy(ZalvanoLoginManager.instance.gameObject);     // the next launch
        Engine.Step();
        main.Run(ZalvanoLoginManager.instance.CheckGoogleIsLogin);
        Assert.False(ZalvanoLoginManager.instance.IsLogined);
        main.Play(() => ZalvanoLoginManager.instance.IsLogined);
    }

    /// <summary>
    /// Run as the game runs them (no pump), the login and save answers come on the thread that plays
    /// the frames, and the sign-ins share one helper object.
    /// </summary>
    [Fact]
    public void LoginAndSaveAnswerOnTheMainThreadWithOneSignInHelper()
    {
        Thread login = null, save = null;
        // There is no pump here: RunUntil plays frames on the test thread, and both callbacks must
        // fire on that same thread.
        ZalvanoLoginManager.instance.LoginFirebaseWithGoogle((ok, msg, code) => login = Thread.CurrentThread);
        RunUntil(() => login != null);
        Assert.Same(Thread.CurrentThread, login);
        Assert.True(PlayerPrefs.HasKey("zalvano_enable_auto_login"));

        ZalvanoLoginManager.instance.CheckGoogleIsLogin();
        RunUntil(() => ZalvanoLoginManager.instance.IsLogined);
        // The string SaveToPlayerPrefs returns is the save text handed to SaveData.
        ZalvanoLoginManager.instance.SaveData(ZalvanoPlayerData.SaveToPlayerPrefs(false), (ok, time) => save = Thread.CurrentThread);
        RunUntil(() => save != null);
        Assert.Same(Thread.CurrentThread, save);
        Assert.NotEqual(default(DateTime), ZalvanoLoginManager.GetLastSaveTime());
        // Both sign-ins, the explicit one and the boot check, leave exactly one SignInHelperObject
        // in the scene.
        Assert.Single(UnityEngine.Object.FindObjectsOfType<Google.Impl.SignInHelperObject>());
    }

    /// <summary>Opens the cloud save window from the settings menu and logs in from its prompt.</summary>
    SettingsSaveUI OpenSaveWindowAndLogin()
    {
        BuildUIManager();
        SettingsKit.RegisterSettingsPrefabs();
        SettingsKit.Open<SettingsUI>("UI/ui_settings").OnClickSaveBtn();
        // When logged out, the save window opens behind a login prompt and shows the no-save text
        // before any cloud save exists.
        RunUntil(() => Top<CommonInfoUI>() != null);      // logged out: login prompt
        SettingsSaveUI save = UnityEngine.Object.FindObjectOfType<SettingsSaveUI>();
        Assert.Equal(LocalizationManager.instance.GetString("SETTINGSUI_NO_SAVE"), save.textLastSaveTime.text);

        main.Run(Top<CommonInfoUI>().OnClickYesBtn);
        main.Play(() => PlayerPrefs.HasKey("zalvano_enable_auto_login"));
        Assert.True(ZalvanoLoginManager.instance.IsLogined);
        // The login sets PlayerID, which CloudSave uses as the key under users.
        Assert.False(string.IsNullOrEmpty(ZalvanoPlayerData.instance.PlayerID));
        return save;
    }

    /// <summary>Clicks a save/load button, answers yes to its confirm dialog and plays until the answer is in.</summary>
    void Confirm(Action click)
    {
        // Counts the open windows first, so the confirm dialog is recognised as the next one
        // added.
        int open = UIManager.instance.UiDataList.Count;
        main.Run(click);
        main.Play(() => UIManager.instance.UiDataList.Count > open);
        main.Run(Top<CommonInfoUI>().OnClickYesBtn);
        // Waits for the connecting overlay to close or, for a restore, for the request to quit.
        main.Play(() => Engine.quitRequested || !SettingsKit.IsOpen<InterConectUI>());
    }

    static string Title()
    {
        return ((Text)typeof(CommonInfoUI).GetField("textTitle", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Top<CommonInfoUI>())).text;
    }

    static JToken CloudSave()
    {
        // The database is a JSON file under DataPath, keyed by users and then PlayerID.
        JToken db = JToken.Parse(File.ReadAllText(Path.Combine(DataPath, "firebase-database", "database.json")));
        return db["users"][ZalvanoPlayerData.instance.PlayerID];
    }

    [Fact]
    public void LoginSaveToCloudAndRestoreWritesSaveFile()
    {
        SettingsSaveUI save = OpenSaveWindowAndLogin();

        ZalvanoPlayerData.instance.SP = 1234;
        // Saving stores SP in the cloud record as prefsSP and sets the last-save label.
        Confirm(save.OnClickBtnSave);
        Assert.StartsWith(LocalizationManager.instance.GetString("SETTINGSUI_LAST_SAVE", true), save.textLastSaveTime.text);
        Assert.Equal(1234, (long)CloudSave()["prefsSP"]);

        ZalvanoPlayerData.instance.SP = 1;
        Confirm(save.OnClickBtnLoad);
        // Confirm can return as soon as the overlay closes; this waits for the quit that ends a
        // restore.
        main.Play(() => Engine.quitRequested);
        Assert.Equal(1234, (long)ZalvanoPlayerData.instance.SP);
        // The restore stamps LastLoadTime with the current UTC time, within a minute, and writes
        // the same ticks to the save file and the cloud record.
        Assert.InRange(DateTime.UtcNow - ZalvanoPlayerData.instance.GetLastLoadTime(), TimeSpan.Zero, TimeSpan.FromMinutes(1));
        Assert.Contains("\"LastLoadTime\":" + ZalvanoPlayerData.instance.LastLoadTime, File.ReadAllText(ZalvanoPlayerData.PATH_SAVEFILE));
        Assert.Equal(ZalvanoPlayerData.instance.LastLoadTime, (long)CloudSave()["LastLoadTime"]);
    }

    /// <summary>With no cloud save, or within 24 h of the last restore, a restore leaves the save file alone.</summary>
    [Fact]
    public void RestoreRefusedWithoutCloudSaveOrWithin24Hours()
    {
        SettingsSaveUI save = OpenSaveWindowAndLogin();
        Confirm(save.OnClickBtnLoad);
        // Before any cloud save exists, a restore ends in the no-save dialog.
        Assert.Equal(LocalizationManager.instance.GetString("SETTINGSUI_LOAD_NOSAVE"), Title());

        // A restore 23 hours ago falls inside the 24-hour window; the save that follows uploads it
        // with the data.
        ZalvanoPlayerData.instance.LastLoadTime = DateTime.UtcNow.AddHours(-23).Ticks;
        Confirm(save.OnClickBtnSave);
        string file = File.ReadAllText(ZalvanoPlayerData.PATH_SAVEFILE);
        Confirm(save.OnClickBtnLoad);
        Assert.Equal(LocalizationManager.instance.GetString("SETTINGSUI_LOAD_COOLDOWN_TITLE"), Title());
        // Thirty more frames show the cooldown neither quits nor rewrites the save file.
        for (int i = 0; i < 30; i++)
            main.Frame();
        Assert.False(Engine.quitRequested);
        Assert.Equal(file, File.ReadAllText(ZalvanoPlayerData.PATH_SAVEFILE));
    }

    /// <summary>When the server refuses the new restore time, the restore applies nothing, drops the overlay and says so.</summary>
    [Fact]
    public void RestoreWhoseRestoreTimeIsNotWrittenEndsWithTheFailureDialog()
    {
        SettingsSaveUI save = OpenSaveWindowAndLogin();
        Confirm(save.OnClickBtnSave);
        string file = File.ReadAllText(ZalvanoPlayerData.PATH_SAVEFILE);
        int open = UIManager.instance.UiDataList.Count;
        // Opens the load confirm by hand, without Confirm, so the database file can be locked
        // between the cloud read and the write that follows it.
        main.Run(save.OnClickBtnLoad);
        main.Play(() => UIManager.instance.UiDataList.Count > open);
        main.Run(Top<CommonInfoUI>().OnClickYesBtn);          // the cloud save is read here
        // The exclusive FileShare.None handle lasts only until the overlay closes, so the read
        // already done is unaffected and only the write of the restore time hits the lock.
        using (File.Open(Path.Combine(DataPath, "firebase-database", "database.json"), FileMode.Open, FileAccess.Read, FileShare.None))
            main.Play(() => !SettingsKit.IsOpen<InterConectUI>());        // the write that follows fails
        // The failure dialog is shown, no quit is requested, and the local save file is unchanged.
        Assert.Equal(LocalizationManager.instance.GetString("SETTINGSUI_LOAD_FAILED"), Title());
        Assert.False(Engine.quitRequested);
        Assert.Equal(file, File.ReadAllText(ZalvanoPlayerData.PATH_SAVEFILE));
    }
}
