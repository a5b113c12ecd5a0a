/*
 * Drives the localization manager through the engine: each test waits for the text table to load,
 * then checks texts looked up by ID in the current language. The first test builds a plain label,
 * a label backed by a Text component and the language screen's four buttons. It then switches
 * language by button and checks that both labels refresh, that the chosen button is disabled and
 * that the choice holds after an engine reset. The second test covers lookups made before loading,
 * the language taken from the device, unknown IDs and newline handling.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Job 4: texts per language from the localization table, the language screen and the text components.</summary>
public class LocalizationTests : GameTest
{
    [Fact]
    public void LanguageButtonRefreshesTextsAndTheChoiceIsKept()
    {
        // Lookups made before initialization return the bare ID (see the second test), so the
        // table must finish loading before any label is built.
        RunUntil(() => LocalizationManager.instance.IsInitialized);
        LocalizationText label = new GameObject("label").AddComponent<LocalizationText>();
        label.localizationID = "COMMON_MSG_CANCEL";
        GameObject titleObject = new GameObject("title");
        ZalvanoLocalizationText title = titleObject.AddComponent<ZalvanoLocalizationText>();
        title.text = titleObject.AddComponent<Text>();
        title.localizationID = "COMMONUI_QUIT";
        LanguageUI ui = new GameObject("ui_language").AddComponent<LanguageUI>();
        // The buttons are indexed by the Language enum value, which is how the asserts below read
        // them.
        ui.btnList = new Button[4];
        for (int i = 0; i < 4; i++)
            ui.btnList[i] = new GameObject("btn" + i).AddComponent<Button>();
        // One engine step lets the new components fill in their texts before anything is checked.
        Engine.Step();

        Assert.Equal("Quit the game?", title.text.text);
        Assert.False(ui.btnList[(int)Language.English].interactable);

        // The switch has to update labels that already exist, not only ones created after it.
        ui.OnClickLanguageBtn((int)Language.Japanese);

        Assert.Equal("キャンセル", label.text);
        Assert.Equal("ゲームを終了しますか？", title.text.text);
        Assert.False(ui.btnList[(int)Language.Japanese].interactable);
        Assert.True(ui.btnList[(int)Language.English].interactable);

        // The manager still reports Japanese after the reset, so the choice outlives the running
        // session.
        Engine.Reset();
        Assert.Equal(Language.Japanese, LocalizationManager.instance.CurrentLanguage);
    }

    [Fact]
    public void GetStringFallsBackToTheIdAndFollowsTheDeviceLanguage()
    {
        // The device language is set before the instance is first read, so the manager's starting
        // language comes from it; Simplified Chinese gives Chinese_CN.
        Application.systemLanguage = SystemLanguage.ChineseSimplified;
        LocalizationManager manager = LocalizationManager.instance;
        // Before loading finishes, GetString returns the ID unchanged.
        Assert.Equal("COMMON_MSG_CANCEL", manager.GetString("COMMON_MSG_CANCEL"));
        RunUntil(() => manager.IsInitialized);

        Assert.Equal(Language.Chinese_CN, manager.CurrentLanguage);
        Assert.Equal("要结束游戏吗？", manager.GetString("COMMONUI_QUIT"));
        Assert.Equal("NO_SUCH_TEXT", manager.GetString("NO_SUCH_TEXT"));
        manager.CurrentLanguage = Language.Default;
        // With true as the second argument, the table's backslash-n becomes a real newline;
        // without it, the two characters stay as they are.
        Assert.Equal("Watch Ad\nReward x5", manager.GetString("ADSUI_WATCH", true));
        Assert.Equal("Watch Ad\\nReward x5", manager.GetString("ADSUI_WATCH"));
    }
}
