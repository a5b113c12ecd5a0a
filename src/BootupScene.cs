/*
 * Runs the boot scene. Once the asset bundle manager is ready, a MEC coroutine opens the loading
 * UI and warms each listed battle prefab. It then waits for localization and loads seventeen data
 * tables in six groups, pushing a progress fraction to SceneManager after each group. Finally it
 * sets the global table-loaded flag, runs the sign-in check and switches scenes, with the scene
 * load filling the last tenth of the same bar. Each step waits for the previous coroutine to
 * finish.
 */
using MovementEffects;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BootupScene : MonoBehaviour {
    /// <summary>
    /// Names handed to ResourceManager.StartLoad for warming; the preload loop removes each entry
    /// as it goes, so the list is empty once that stage has run.
    /// </summary>
    public List<string> listPreloadBattlePrefab = new List<string>();

    private IEnumerator Start() {
        QualitySettings.SetQualityLevel(0);
        Application.targetFrameRate = 30;
        // Polls once per frame, because every resource load below needs the asset bundle manager
        // to be ready.
        while (!ResourceManager.instance.IsAssetBundleManagerInitialized)
            yield return null;

        Timing.RunCoroutine(StartPreloadResource());
    }

    private IEnumerator<float> StartPreloadResource() {
        yield return Timing.WaitUntilDone(Timing.RunCoroutine(SceneManager.instance.StartOpenLoadingUI(true)));

        int prefabCount = listPreloadBattlePrefab.Count;
        // Share of the bar per step: the first 90% is split over the 17 tables plus one step per
        // prefab, leaving 10% for the scene change. With 3 prefabs, 90 / 20 * 0.01 = 0.045, and
        // after the last group (3 + 17) * 0.045 = 0.9.
        float oneProgressValue = 90.0f / (17 + prefabCount) * 0.01f;
        // preload battle pool prefab
        while (listPreloadBattlePrefab.Count != 0) {
            string prefabName = listPreloadBattlePrefab[0];

            // Waits for the load to finish; a non-null asset is instantiated and destroyed at
            // once, so nothing stays in the scene.
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(ResourceManager.instance.StartLoad(prefabName, delegate (UnityEngine.Object prefab) {
                if (prefab != null) {
                    GameObject preloaded = Instantiate(prefab) as GameObject;
                    Debug.Log("StartPreloadResource: " + preloaded);
                    Destroy(preloaded);
                }
            })));

            // The head is removed only after its load has completed, so the loop runs once per
            // entry.
            listPreloadBattlePrefab.RemoveAt(0);
        }

        // wait multiple language load complete
        while (!LocalizationManager.instance.IsInitialized)
        {
            yield return Timing.WaitForOneFrame;
        }

        // load init table first
        yield return Timing.WaitUntilDone(Timing.RunCoroutine(TableManager.instance.StartLoadTable<AreaTable>("area")));
        yield return Timing.WaitUntilDone(Timing.RunCoroutine(TableManager.instance.StartLoadTable<QuestTable>("quest")));
        yield return Timing.WaitUntilDone(Timing.RunCoroutine(TableManager.instance.StartLoadTable<MobGroupTable>("mob_group")));
        // Counts the prefab steps as done, plus the three tables just loaded.
        SceneManager.instance.UpdateFirstUiLoadingValue((prefabCount+3) * oneProgressValue);

        // A one-frame gap between groups lets a frame run with the new bar value before the next
        // loads start.
        yield return Timing.WaitForOneFrame;
        yield return Timing.WaitUntilDone(Timing.RunCoroutine(TableManager.instance.StartLoadTable<MobTable>("mob")));
        yield return Timing.WaitUntilDone(Timing.RunCoroutine(TableManager.instance.StartLoadTable<MobStatsTable>("mob_stats")));
        yield return Timing.WaitUntilDone(Timing.RunCoroutine(TableManager.instance.StartLoadTable<CharacterTable>("character")));
        SceneManager.instance.UpdateFirstUiLoadingValue((prefabCount + 6) * oneProgressValue);

        yield return Timing.WaitForOneFrame;
        yield return Timing.WaitUntilDone(Timing.RunCoroutine(TableManager.instance.StartLoadTable<SkillTable>("skill")));
        yield return Timing.WaitUntilDone(Timing.RunCoroutine(TableManager.instance.StartLoadTable<ItemTable>("item")));
        yield return Timing.WaitUntilDone(Timing.RunCoroutine(TableManager.instance.StartLoadTable<WeaponTable>("weapon")));
        SceneManager.instance.UpdateFirstUiLoadingValue((prefabCount + 9) * oneProgressValue);

        yield return Timing.WaitForOneFrame;
        yield return Timing.WaitUntilDone(Timing.RunCoroutine(TableManager.instance.StartLoadTable<WeaponStatTable>("weapon_stat")));
        yield return Timing.WaitUntilDone(Timing.RunCoroutine(TableManager.instance.StartLoadTable<DropgroupTable>("dropgroup")));
        yield return Timing.WaitUntilDone(Timing.RunCoroutine(TableManager.instance.StartLoadTable<PartnerTable>("partner")));
        SceneManager.instance.UpdateFirstUiLoadingValue((prefabCount + 12) * oneProgressValue);

        yield return Timing.WaitForOneFrame;
        yield return Timing.WaitUntilDone(Timing.RunCoroutine(TableManager.instance.StartLoadTable<PartnerRankupTable>("partner_rankup")));
        yield return Timing.WaitUntilDone(Timing.RunCoroutine(TableManager.instance.StartLoadTable<PartnerCollectTable>("partner_collect")));
        yield return Timing.WaitUntilDone(Timing.RunCoroutine(TableManager.instance.StartLoadTable<OfflineRewardTable>("offline_reward")));
        SceneManager.instance.UpdateFirstUiLoadingValue((prefabCount + 15) * oneProgressValue);

        yield return Timing.WaitForOneFrame;
        yield return Timing.WaitUntilDone(Timing.RunCoroutine(TableManager.instance.StartLoadTable<IndexSetTable>("indexSet")));
        yield return Timing.WaitUntilDone(Timing.RunCoroutine(TableManager.instance.StartLoadTable<TutorialTable>("tutorial")));
        SceneManager.instance.UpdateFirstUiLoadingValue((prefabCount + 17) * oneProgressValue);
        yield return Timing.WaitForOneFrame;

        // set table load complete flag
        ZalvanoPlayerData.IsloadTableComplete = true;

        // check google sign in
        ZalvanoLoginManager.instance.CheckGoogleIsLogin();

        // change scene
        ChangeBattleOrHomeScene();
    }

    private void ChangeBattleOrHomeScene() {
        if(!ZalvanoPlayerData.instance.isClearPrologue) {
            // Until the prologue is cleared, booting goes straight to the battle scene.
            SceneManager.instance.ChangeScene(SceneManager.SCENE_NAME_BATTLE, OnLoadingSceneCB);
        } else {
            // A value other than -1 in either realm index means a realm was selected; it is
            // cleared, and play resumes at LastAreaID with its progress reset to 0 before the home
            // scene opens.
            if(ZalvanoPlayerData.instance.SelectRealmIdx != -1 || ZalvanoPlayerData.instance.SelectGodRealmIdx != -1) {
                ZalvanoPlayerData.instance.CurrentAreaID = ZalvanoPlayerData.instance.LastAreaID;
                ZalvanoPlayerData.instance.LastAreaProgress = 0;
                ZalvanoPlayerData.instance.SelectRealmIdx = -1;
                ZalvanoPlayerData.instance.SelectGodRealmIdx = -1;
            }
            SceneManager.instance.ChangeScene(SceneManager.SCENE_NAME_HOME_TOP, OnLoadingSceneCB);
        }
    }

    private void OnLoadingSceneCB(string sceneName, float progress, bool isDone, params object[] paramObj) {
        // A progress of -1 is skipped; otherwise 0..1 maps onto 0.9..1.0, so 0.5 gives 0.95.
        if (progress != -1.0f)
            SceneManager.instance.UpdateFirstUiLoadingValue(0.9f + progress * 0.1f);
    }
}
