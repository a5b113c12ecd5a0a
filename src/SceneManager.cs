/*
 * Loads scenes and manages the loading screen shown during a load, as a single object kept across
 * scene loads. ChangeScene refuses a new load while CurrentLoadingScene is set, then
 * StartLoadingScene drives the async load. It reports progress to an optional callback every frame
 * and moves the name into CurrentSceneName when the load is done. The StartOpen coroutines open a
 * loading screen and finish 0.6 seconds after it appears. currentLoadingUI is the shared marker
 * that one screen is open, and CloseLoadingUI clears it.
 */
using MovementEffects;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class SceneManager : MonoBehaviour
{
    public const string SCENE_NAME_HOME_TOP = "HomeTop";
    public const string SCENE_NAME_BATTLE = "Battle";

    //static member
    static SceneManager m_instance = null;

    /// <summary>
    /// Creates a hidden host object on first access when none exists yet, so callers never get
    /// null.
    /// </summary>
    public static SceneManager instance
    {
        get
        {
            if (m_instance == null)
            {
                m_instance = new GameObject("SceneManager").AddComponent<SceneManager>();
            }
            return m_instance;
        }
    }

    // loading complete callback
    public delegate void LoadingSceneCallback(string sceneName, float progress, bool isDone, params object[] paramObj);

    //private member    
    private GameObject currentLoadingUI;

    void Awake()
    {
        // A second copy, for example one placed in a loaded scene, destroys itself and the first
        // one stays in use.
        if (m_instance != null && m_instance != this)
        {
            Debug.LogError("SceneManager has been instantiated.");
            Destroy(gameObject);
            return;
        }

        DontDestroyOnLoad(gameObject);
        m_instance = this;
        gameObject.name = "SceneManager";
    }

    //get current & loading scene
    public string CurrentLoadingScene { private set; get; }
    public string CurrentSceneName { private set; get; }

    public bool IsEdLoading { private set; get; }

    public IEnumerator<float> StartOpenEdLoadingUI()
    {
        if (currentLoadingUI != null)
        {
            yield break;
        }

        IsEdLoading = true;

        UIManager.instance.OpenUI<LoadingUI>("UI/ui_loading", delegate (LoadingUI ui)
        {
            ui.ED_Setup();
            currentLoadingUI = ui.gameObject;
        },
        UIManager.TransferEffect.FADE);

        // The open callback may run later, so this loop waits for it to set currentLoadingUI.
        while (currentLoadingUI == null)
        {
            yield return Timing.WaitForOneFrame;
        }

        yield return Timing.WaitForSeconds(0.6f);
    }


    public IEnumerator<float> StartOpenLoadingUI(bool isFirstLoadingUI = false)
    {
        if (currentLoadingUI != null)
        {
            yield break;
        }

        if (isFirstLoadingUI)
        {
            UIManager.instance.OpenUI<FirstLoadingUI>("UI/ui_firstloading", delegate (FirstLoadingUI ui)
            {
                currentLoadingUI = ui.gameObject;
            },
            UIManager.TransferEffect.FADE);
        }
        else {
            UIManager.instance.OpenUI<LoadingUI>("UI/ui_loading", delegate (LoadingUI ui)
            {
                currentLoadingUI = ui.gameObject;
            },
            UIManager.TransferEffect.FADE);
        }        

        while (currentLoadingUI == null)
        {
            yield return Timing.WaitForOneFrame;
        }

        yield return Timing.WaitForSeconds(0.6f);
    }

    public void CloseLoadingUI()
    {
        UIManager.instance.CloseUI(currentLoadingUI, null, UIManager.TransferEffect.FADE);
        currentLoadingUI = null;
    }

    public void CloseEdLoadingUI() {
        // Only tells the screen to end its ED state. currentLoadingUI stays set, so the StartOpen
        // methods still skip until CloseLoadingUI runs.
        currentLoadingUI.GetComponent<LoadingUI>().CloseEdLoading();
        IsEdLoading = false;
    }

    public void UpdateFirstUiLoadingValue(float progress)
    {
        // Only a first-loading screen takes progress values; for the other screen, GetComponent
        // returns null and the call does nothing.
        FirstLoadingUI firstUi =  currentLoadingUI.GetComponent<FirstLoadingUI>();
        if(firstUi != null)
        {
            firstUi.UpdateLoadingValue(progress);
        }
    }

    public void ChangeScene(string sceneName, LoadingSceneCallback loadingCB = null, params object[] paramObj)
    {
        // Player data is saved before the duplicate check, so a rejected call still saves.
        ZalvanoPlayerData.SaveToPlayerPrefs(false);

        if (!string.IsNullOrEmpty(CurrentLoadingScene))
        {
            //log error duplicate loading and return
            Debug.LogError("ChangeScene: m_currentLoadingScene=" + CurrentLoadingScene);
            return;
        }

        Debug.Log("ChangeScene: sceneName=" + sceneName);

        // set loading
        CurrentLoadingScene = sceneName;

        //start loading scene
        Timing.RunCoroutine(StartLoadingScene(sceneName, loadingCB, paramObj));

    }

    private IEnumerator<float> StartLoadingScene(string sceneName, LoadingSceneCallback loadingCB, params object[] paramObj)
    {
        AsyncOperation loadOperation = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(sceneName);

        if (loadOperation == null)
        {
            //loaded scene false.
            CurrentLoadingScene = null;
            if (loadingCB != null)
                loadingCB(sceneName, -1, true, paramObj);

            yield break;
        }

        while (!loadOperation.isDone)
        {
            //return progress
            if (loadingCB != null)
                loadingCB(sceneName, loadOperation.progress, false, paramObj);

            yield return Timing.WaitForOneFrame;
        }

        // CurrentSceneName changes only after the load completes, and clearing CurrentLoadingScene
        // lets the next ChangeScene through.
        CurrentSceneName = CurrentLoadingScene;
        CurrentLoadingScene = null;

        //loaded scene complete
        if (loadingCB != null)
            loadingCB(sceneName, 1, true, paramObj);
    }



    
}
