/*
 * Both tests load the Logo scene and run frames until a first game scene is reported, then check
 * where boot landed and what state it left: a new player reaches battle with tables and
 * localization ready, and a player past the prologue reaches the home top screen.
 */
using UnityEngine;
using Xunit;

/// <summary>Job 1: the boot from the first scene to the first game scene.</summary>
public class BootTests : GameTest
{
    [Fact]
    public void NewPlayerBootsIntoBattleWithTablesLoaded()
    {
        Startup.AddScenes();
        UnityEngine.SceneManagement.SceneManager.LoadScene("Logo");
        // The assertions below read state only after boot has chosen its first game scene.
        RunUntil(() => Startup.FirstGameSceneLoaded() != null);

        Assert.Equal(SceneManager.SCENE_NAME_BATTLE, Startup.FirstGameSceneLoaded());
        Assert.True(ZalvanoPlayerData.IsloadTableComplete);
        Assert.NotNull(TableManager.instance.GetLoadedTable<TutorialTable>("tutorial"));
        Assert.True(LocalizationManager.instance.IsInitialized);
        Assert.Equal(1f, Object.FindObjectOfType<FirstLoadingUI>().imgBar.fillAmount);
    }

    [Fact]
    public void ClearedPrologueBootsIntoHomeTopWithRealmSelectionReset()
    {
        ZalvanoPlayerData data = ZalvanoPlayerData.instance;
        data.isClearPrologue = true;
        data.LastAreaID = 3;
        // CurrentAreaID differs from LastAreaID, so the check further down can see boot replace 50
        // with 3.
        data.CurrentAreaID = 50;
        data.SelectRealmIdx = 0;
        ZalvanoPlayerData.SaveToPlayerPrefs();
        // Saving and reloading puts these values through PlayerPrefs before boot starts.
        ZalvanoPlayerData.LoadFromPlayerPrefs();

        Startup.AddScenes();
        UnityEngine.SceneManagement.SceneManager.LoadScene("Logo");
        RunUntil(() => Startup.FirstGameSceneLoaded() != null);

        Assert.Equal(SceneManager.SCENE_NAME_HOME_TOP, Startup.FirstGameSceneLoaded());
        Assert.Equal(3, ZalvanoPlayerData.instance.CurrentAreaID);
        Assert.Equal(-1, ZalvanoPlayerData.instance.SelectRealmIdx);
        Assert.Equal(0, ZalvanoPlayerData.instance.LastAreaProgress);
    }
}
