// The start: does the host's (Unity's) part and no more. It adds the scenes the start needs,
// registers the two loading-screen prefabs, loads the first scene and plays frames until the
// first game scene is loaded, then prints what happened.
using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

public static class Startup
{
    public static int Main()
    {
        // An environment value is kept as given; the game-data folder under the working directory
        // is used only when the variable is unset.
        if (Environment.GetEnvironmentVariable("GAME_DATA_PATH") == null)
            Environment.SetEnvironmentVariable("GAME_DATA_PATH", Path.Combine(Directory.GetCurrentDirectory(), "game-data"));

        AddScenes();
        UnityEngine.SceneManagement.SceneManager.LoadScene("Logo");
        // Run returns whether the condition became true, and that decides the exit code below: 0
        // when a game scene was reached, 1 when it was not.
        bool reached = Engine.Run(() => FirstGameSceneLoaded() != null, 3000);

        Console.WriteLine("Scene reached: " + (reached ? FirstGameSceneLoaded() : "none"));
        FirstLoadingUI loadingUI = UnityEngine.Object.FindObjectOfType<FirstLoadingUI>();
        // If no FirstLoadingUI object can be found, this prints "closed" instead of a fill amount.
        Console.WriteLine("Loading bar: " + (loadingUI != null ? loadingUI.imgBar.fillAmount.ToString("0.00") : "closed"));
        Console.WriteLine("Save file: " + Path.Combine(Application.persistentDataPath, "game.sav"));
        return reached ? 0 : 1;
    }

    /// <summary>The game scene that SceneManager reports loaded, or null while none is.</summary>
    public static string FirstGameSceneLoaded()
    {
        string name = SceneManager.instance.CurrentSceneName;
        // Only the battle and home-top scenes count, so the Logo and Bootup scenes give null and
        // Run keeps going.
        return name == SceneManager.SCENE_NAME_BATTLE || name == SceneManager.SCENE_NAME_HOME_TOP ? name : null;
    }

    /// <summary>Adds the scenes and prefabs that the start needs, as the game's build holds them.</summary>
    public static void AddScenes()
    {
        Engine.AddScene("Logo", () => {
            GameObject go = new GameObject("LogoScene");
            // The object stays inactive while its components are added, so LogoScene's Awake does
            // not run until after its fields are set at the SetActive(true) below.
            go.SetActive(false);
            go.AddComponent<AudioSource>();
            LogoScene logo = go.AddComponent<LogoScene>();
            SetField(logo, "animator", go.AddComponent<Animator>());
            SetField(logo, "SOUND_FX_SANCTUM_LOGO", new AudioClip());
            SetField(logo, "SOUND_FX_SANCTUM_LOGO2", new AudioClip());
            go.SetActive(true);
        });
        Engine.AddScene("Bootup", () => {
            GameObject ui = new GameObject("UIManager");
            // Same order as the logo: UIManager wakes only once goBlocker and UIParent are set.
            ui.SetActive(false);
            UIManager uiManager = ui.AddComponent<UIManager>();
            uiManager.goBlocker = new GameObject("Blocker");
            uiManager.goBlocker.transform.SetParent(ui.transform);
            uiManager.UIParent = new GameObject("UIParent").AddComponent<RectTransform>();
            uiManager.UIParent.SetParent(ui.transform);
            ui.SetActive(true);
            // This is added after the UIManager object is active, so UIManager's Awake has already
            // run.
            new GameObject("BootupScene").AddComponent<BootupScene>();
        });
        // These scenes are empty because only their loaded name is read.
        Engine.AddScene(SceneManager.SCENE_NAME_BATTLE, () => { });
        Engine.AddScene(SceneManager.SCENE_NAME_HOME_TOP, () => { });

        GameObject first = new GameObject("ui_firstloading");
        Engine.RegisterResource("AssetBundles/UI/ui_firstloading", first);
        first.AddComponent<RectTransform>();
        first.AddComponent<CanvasGroup>();
        FirstLoadingUI firstUI = first.AddComponent<FirstLoadingUI>();
        firstUI.imgBar = AddChild<Image>(first, "bar");
        firstUI.textPercent = AddChild<Text>(first, "percent");

        GameObject loading = new GameObject("ui_loading");
        Engine.RegisterResource("AssetBundles/UI/ui_loading", loading);
        loading.AddComponent<RectTransform>();
        loading.AddComponent<CanvasGroup>();
        LoadingUI loadingUI = loading.AddComponent<LoadingUI>();
        loadingUI.bgWhite = AddChild<RectTransform>(loading, "bgWhite").gameObject;
        loadingUI.aniZalvano = AddChild<RectTransform>(loading, "aniZalvano").gameObject;
        loadingUI.aniLoading = AddChild<RectTransform>(loading, "aniLoading").gameObject;
    }

    private static T AddChild<T>(GameObject parent, string name) where T : Component
    {
        GameObject child = new GameObject(name);
        child.transform.SetParent(parent.transform);
        return child.AddComponent<T>();
    }

    /// <summary>Sets a serialized field as the scene file would.</summary>
    private static void SetField(object target, string name, object value)
    {
        // An unknown name makes GetField return null, and then SetValue throws
        // NullReferenceException. Private fields declared on a base class are not found either.
        target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
    }
}
