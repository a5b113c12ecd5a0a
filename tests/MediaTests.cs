/*
 * Exercises sound, gesture input and the movie, ending and staff-roll screens against the engine.
 * Clip registers an AudioClip under an AssetBundles path, so the sound manager's loads by short
 * name return that exact instance. Tests poll with RunUntil because playback and fades advance one
 * step at a time. The gesture tests share BuildGestureMenu, which hooks the skill-button event
 * into skillPresses, so each test compares the recorded button indexes; Swipe fakes a mouse press,
 * move and release. The last two tests register screen prefabs, wire their child parts by hand and
 * open them through SettingsKit, then step the engine until each screen is destroyed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Jobs 28-30: sound and BGM; swipe and loop gestures; opening movie, ending and staff roll.</summary>
public class MediaTests : GameTest
{
    /// <summary>
    /// Indexes of the skill buttons the menu reported, in order. xUnit creates a new test-class
    /// instance per test, so the list starts empty each time.
    /// </summary>
    readonly List<int> skillPresses = new List<int>();

    static AudioClip Clip(string path)
    {
        AudioClip clip = new AudioClip();
        // Registered under the AssetBundles prefix, so a load of that path returns this instance
        // for the Same and Contains checks.
        Engine.RegisterResource("AssetBundles/" + path, clip);
        return clip;
    }

    static bool Near(float a, float b)
    {
        // Volumes reached by fading are compared with a 1e-4 tolerance instead of exact equality.
        return Math.Abs(a - b) < 1e-4f;
    }

    [Fact]
    public void SoundAndBgmPlayClipsFromResourcesAtPrefVolumes()
    {
        // The prefs are written before the SoundManager instance is first read, so it picks them
        // up on its first step.
        PlayerPrefs.SetFloat("zalvano_settings_volume_bgm", 0.6f);
        PlayerPrefs.SetFloat("zalvano_settings_volume_sound", 0.25f);
        AudioClip click = Clip("SoundFX/btn_click");
        AudioClip battle = Clip("BGM/bgm_battle");
        AudioClip home = Clip("BGM/bgm_home");
        SoundManager sound = SoundManager.instance;
        Engine.Step();
        // The effects volume is in place after one step; the music volume is checked only once a
        // track has faded in.
        Assert.Equal(0.25f, sound.soundAudioSource.volume);

        sound.PlaySound("btn_click");
        // A one-shot may start a few steps later, so the test polls until the clip shows up in the
        // source's one-shots.
        RunUntil(() => sound.soundAudioSource.oneShots.Contains(click));

        sound.PlayBgm("bgm_battle");
        RunUntil(() => sound.bgmAudioSource.clip == battle && Near(sound.bgmAudioSource.volume, 0.6f));
        Assert.True(sound.bgmAudioSource.isPlaying);

        sound.PlayBgm("bgm_home");                       // cross-fade to the next clip
        // Both the switch of the current track name and the fade back up to 0.6 have to finish
        // before the clip is compared.
        RunUntil(() => sound.CurrentPlayingBGM == "bgm_home" && Near(sound.bgmAudioSource.volume, 0.6f));
        Assert.Same(home, sound.bgmAudioSource.clip);

        sound.StopBgm();
        RunUntil(() => !sound.bgmAudioSource.isPlaying);
        // Stopping also clears the current track name.
        Assert.Null(sound.CurrentPlayingBGM);
    }

    /// <summary>Without prefs music is at full volume and effects at half; a zero volume mutes its sources.</summary>
    [Fact]
    public void VolumesDefaultWithoutPrefsAndZeroMutes()
    {
        SoundManager sound = SoundManager.instance;
        Engine.Step();
        // With no saved prefs, music starts at 1 and effects at 0.5.
        Assert.Equal(1f, sound.bgmAudioSource.volume);
        Assert.Equal(0.5f, sound.soundAudioSource.volume);

        // The settings event carries the music volume, then the effects volume. Effects at 0 mutes
        // both effect sources, while music at 0.8 stays unmuted.
        EventManager.instance.SendEvent(EventManager.EventID.SettingsVolume, 0.8f, 0f);
        Assert.Equal(0.8f, sound.bgmAudioSource.volume);
        Assert.False(sound.bgmAudioSource.mute);
        Assert.True(sound.soundAudioSource.mute);
        Assert.True(sound.soundAudioSourceLoop.mute);
    }

    /// <summary>The battle menu and the gesture area; skill presses are recorded as the menu sends them.</summary>
    GestureInput BuildGestureMenu(out MenuUIv3 menu)
    {
        menu = SettingsKit.BuildMenu();
        GestureInput gesture = new GameObject("gesture").AddComponent<GestureInput>();
        Engine.Step();
        // args[0] holds the pressed button's index.
        EventManager.instance.RegisterEvent(EventManager.EventID.MenuUiClickSkillBtn, args => skillPresses.Add((int)args[0]));
        return gesture;
    }

    void Swipe(GestureInput gesture, float dx, float dy)
    {
        // Presses at (500,500), moves by (dx,dy) and steps once so the gesture sees the moved
        // position, then releases.
        Input.mousePosition = new Vector3(500, 500, 0);
        gesture.OnPointerDown();
        Input.mousePosition = new Vector3(500 + dx, 500 + dy, 0);
        Engine.Step();
        gesture.OnPointerUp();
    }

    [Fact]
    public void SwipeRightPressesFirstSkill()
    {
        MenuUIv3 menu;
        GestureInput gesture = BuildGestureMenu(out menu);
        Swipe(gesture, 100, 0);
        // A 100-pixel swipe to the right records index 0 exactly once.
        Assert.Equal(new[] { 0 }, skillPresses);
    }

    /// <summary>A closed stroke on the touch screen (the default platform here is Android) presses the fourth skill.</summary>
    [Fact]
    public void LoopStrokePressesFourthSkill()
    {
        MenuUIv3 menu;
        BuildGestureMenu(out menu);
        // Thirteen touch samples at 30-degree steps trace a full circle of radius 150 around
        // (500,500), ending back at the start. The loop stops early once a press is recorded.
        for (int i = 0; i <= 12 && skillPresses.Count == 0; i++)
        {
            float a = i * Mathf.PI / 6f;
            Input.touches = new[] { new Touch { phase = TouchPhase.Moved, position = new Vector2(500 + 150 * Mathf.Cos(a), 500 + 150 * Mathf.Sin(a)) } };
            Engine.Step();
        }
        // The closed stroke records index 3, and only once.
        Assert.Equal(new[] { 3 }, skillPresses);
    }

    /// <summary>A gesture does nothing while gestures are switched off or the skill is cooling down.</summary>
    [Fact]
    public void GestureIgnoredWhenSwitchedOffOrSkillCoolingDown()
    {
        MenuUIv3 menu;
        GestureInput gesture = BuildGestureMenu(out menu);
        // With gestures switched off, the swipe to the right records nothing.
        EventManager.instance.SendEvent(EventManager.EventID.SettingsGesture, false);
        Swipe(gesture, 100, 0);
        EventManager.instance.SendEvent(EventManager.EventID.SettingsGesture, true);
        // With battleSkillButton_1 cooling down, the upward swipe records nothing, while the
        // leftward swipe after it still records index 2.
        menu.battleSkillButton_1.isCooldown = true;
        Swipe(gesture, 0, 100);
        Assert.Empty(skillPresses);
        Swipe(gesture, -100, 0);
        Assert.Equal(new[] { 2 }, skillPresses);
    }

    [Fact]
    public void OpeningMoviePlaysInLandscapeThenCallsBackAndCloses()
    {
        BuildUIManager();
        MoviePlayerUI prefab = Prefab<MoviePlayerUI>("UI/ui_movieplayer");
        prefab.gameObject.AddComponent<MoviePlayer>();
        // Starting in portrait shows that the screen forces landscape for the movie and restores
        // portrait afterwards.
        Screen.orientation = ScreenOrientation.Portrait;
        bool finished = false;
        // The callback only sets finished, so finished becoming true is the signal that playback
        // ended.
        MoviePlayerUI movie = SettingsKit.Open<MoviePlayerUI>("UI/ui_movieplayer", UIManager.TransferEffect.NONE, ui => ui.Setup(() => finished = true));
        Assert.Equal(ScreenOrientation.LandscapeLeft, Screen.orientation);

        // Allows up to 150 steps for the player to start this file, then up to 120 more for the
        // callback; finished must still be false while the movie plays.
        RunUntil(() => Handheld.lastMoviePath == "/Video/Eternal_Determination_1minver.mp4", 150);
        Assert.False(finished);
        RunUntil(() => finished, 120);
        Assert.Equal(ScreenOrientation.Portrait, Screen.orientation);
        // Unity's overloaded == reports a destroyed object as null, so this waits for the screen
        // to be destroyed.
        RunUntil(() => movie == null, 10);
    }

    [Fact]
    public void EndingLoadingStaffRollAndEndPopupClose()
    {
        BuildUIManager();
        RunUntil(() => LocalizationManager.instance.IsInitialized);
        LoadingUI loadingPrefab = Prefab<LoadingUI>("UI/ui_loading");
        // The three parts are child objects created here. White starts hidden so the later assert
        // shows that the ending mode switches it on.
        loadingPrefab.bgWhite = Child<Transform>(loadingPrefab.gameObject, "white").gameObject;
        loadingPrefab.aniZalvano = Child<Transform>(loadingPrefab.gameObject, "logo").gameObject;
        loadingPrefab.aniLoading = Child<Transform>(loadingPrefab.gameObject, "spinner").gameObject;
        loadingPrefab.bgWhite.SetActive(false);
        EdStaffRollUI rollPrefab = Prefab<EdStaffRollUI>("UI/ui_ed_staff_roll");
        rollPrefab.rect = Child<RectTransform>(rollPrefab.gameObject, "credits");
        EndPopupUI popupPrefab = Prefab<EndPopupUI>("UI/ui_EndPopup");
        popupPrefab.imgBanner = Child<Image>(popupPrefab.gameObject, "banner");
        // Two banner sprites: the first close switches the banner to the second.
        popupPrefab.spriteBanner = new[] { new Sprite(), new Sprite() };
        popupPrefab.txtMsgUp = Child<Text>(popupPrefab.gameObject, "up");
        popupPrefab.txtMsgDown = Child<Text>(popupPrefab.gameObject, "down");
        popupPrefab.txtMsgProducer = Child<Text>(popupPrefab.gameObject, "producer");

        // The ending scene's loading screen: white only, closed after its 5 s fade.
        MovementEffects.Timing.RunCoroutine(SceneManager.instance.StartOpenEdLoadingUI());
        RunUntil(() => Top<LoadingUI>() != null);
        LoadingUI loading = Top<LoadingUI>();
        Assert.True(SceneManager.instance.IsEdLoading);
        Assert.True(loading.bgWhite.activeSelf);
        Assert.False(loading.aniZalvano.activeSelf || loading.aniLoading.activeSelf);
        SceneManager.instance.CloseEdLoadingUI();
        Assert.False(SceneManager.instance.IsEdLoading);
        // 170 steps cover the fade before the loading screen is destroyed.
        RunUntil(() => loading == null, 170);

        // The staff roll scrolls for its roll time and closes itself.
        EdStaffRollUI roll = SettingsKit.Open<EdStaffRollUI>("UI/ui_ed_staff_roll", UIManager.TransferEffect.FADE, ui => ui.Setup());
        // The budget is 20 x 30 + 15 = 615 steps. roll compares equal to null once destroyed, but
        // the managed object can still be read, so the final scroll position of 2200 is checked
        // afterwards.
        RunUntil(() => roll == null, 20 * 30 + 15);
        Assert.Equal(2200f, roll.rect.anchoredPosition.y);

        // The end popup: a close on the clear page turns to the after-clear page, the next closes it.
        EndPopupUI popup = SettingsKit.Open<EndPopupUI>("UI/ui_EndPopup", UIManager.TransferEffect.NONE, ui => ui.Setup(EndPopupUI.Type.CLEAR_STAGE));
        // The clear page shows the producer line with its newlines resolved.
        Assert.Equal(LocalizationManager.instance.GetString("END_POPUP_UI_PRODUCER", true), popup.txtMsgProducer.text);
        popup.OnClickCloseBtn();
        // Ten steps let any close transition finish; the popup must still exist, because the first
        // close only turns the page.
        SettingsKit.Step(10);
        Assert.True(popup != null);
        Assert.Same(popup.spriteBanner[1], popup.imgBanner.sprite);
        Assert.Equal(LocalizationManager.instance.GetString("END_POPUP_UI_MSG3", true), popup.txtMsgUp.text);
        // The after-clear page empties the producer line.
        Assert.Equal(string.Empty, popup.txtMsgProducer.text);
        popup.OnClickCloseBtn();
        RunUntil(() => popup == null, 10);
    }
}
