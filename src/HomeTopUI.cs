/*
 * Runs the home screen: it loads the data tables, shows the saved background and character, writes
 * a quest progress label, keeps a BP recovery countdown ticking, and sends button taps on to other
 * screens. Setup must be called to start loading; Start registers the event handlers that
 * OnDisable removes. The chosen background and character ids live in nowBgId and nowCharaId and in
 * PlayerPrefs; the settings screen previews choices through HomeTopChangeSetting events and then
 * keeps or drops them through HomeTopRevertSetting. The tap handlers share the isClick flag so one
 * action runs at a time, and the callback that finishes an action clears it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class HomeTopUI : MonoBehaviour
{
    #region Const
    /// <summary>
    /// PlayerPrefs key holding the main story difficulty tab as an int; it is read with a default
    /// of 0 when the story screen opens.
    /// </summary>
    const string KEY_MAIN_STORY_UI_TAG = "zalvano_main_story_ui_tag";

    const string L10N_UI_HOME_TOP_BP_RECOVER = "UI_HOME_TOP_BP_RECOVER";
    const string L10N_UI_BAG_SPACE_ADD_MSG1 = "UI_BAG_SPACE_ADD_MSG1";
    const string L10N_UI_BAG_SPACE_ADD_MSG2 = "UI_BAG_SPACE_ADD_MSG2";

    const string BG_PATH = "BattleBG/";
    const string CHARA_PATH = "Tachie/";

    /// <summary>
    /// PlayerPrefs keys for the committed background and character ids; nowBgId and nowCharaId may
    /// differ from them while a preview is shown.
    /// </summary>
    public const string PLAYER_PREFS_BG_ID = "zalvano_hometop_bg_id";
    public const string PLAYER_PREFS_CHARA_ID = "zalvano_hometop_chara_id";

    static readonly int HASH_ANIM_DIALOG_CLOSE = Animator.StringToHash("anim_ui_hometop_dialog_close");
    static readonly int HASH_ANIM_DIALOG_OPEN = Animator.StringToHash("anim_ui_hometop_dialog_open");

    const string SOUNDFX_BTN_SOUND_OPEN = "btn_open";
    const string SOUNDFX_BTN_SOUND_CLICK = "btn_click";
    #endregion

    /// <summary>
    /// Indexed by GameDifficulty value in the quest progress loop.
    /// </summary>
    private string[] MainQuestState = new string[]
    {
        "- Normal Clear -",
        "- Hard Clear -",
        "- Nightmare Clear -",
    };


    public Transform BgPos;
    public Transform TachiePos;
    public RectTransform FadeBg;

    public Text textBpRecover;
    public Text textQuestProgress;
    public Text textCharaDialog;

    /// <summary>
    /// BP icons, one shown per point owned; UpdateBpState indexes it up to bpMax, so it needs at
    /// least that many entries.
    /// </summary>
    public GameObject[] objBP;

    public Material greyMaterial;

    /// <summary>
    /// Faded to transparent while the index set screen is open and faded back by
    /// OnIndexSetUICloseCb.
    /// </summary>
    public RectTransform[] needFadeObjs;

    public Animator dialogAnimator;

    public GameObject ReturnBtn;

    private Transform currentBg;
    private CharacterTachieController currentTachie;
    private int nowCharaId;
    private int nowBgId;
    public Text textNowBp;
    private MovementEffects.CoroutineHandle coroutineStartUpdateBp;
    /// <summary>
    /// Set while a locked item is previewed; it turns off the same-id early return in
    /// OnChangeSettingEvent and makes OnRevertSettingEvent always cancel.
    /// </summary>
    private bool charaLock;
    private bool bgLock;
    /// <summary>
    /// Each guarded tap handler returns while this is true. It starts true and is cleared only by
    /// the callbacks that finish an action, or by other code since it is public.
    /// </summary>
    public bool isClick = true;

    /// <summary>
    /// Lines the current character can say, rebuilt by UpdateCharaDialog; when empty, taps on the
    /// character do nothing.
    /// </summary>
    private List<IndexDialogData> ListIndexDialogData = new List<IndexDialogData>();
    public float AnimDelayTime = 0.3f;
    /// <summary>
    /// Index of the last line played, so two taps in a row do not pick the same line; -1 before the
    /// first.
    /// </summary>
    private int lastDialogIdx = -1;

    /// <summary>
    /// Resting mouth state, applied once the typewriter effect ends.
    /// </summary>
    private string anim_mouthState = string.Empty;

    public delegate void OnCloseHomeUICallback();

    /// <summary>
    /// Cleared when loading starts and set only after the character, which loads inside the
    /// background callback, is in place.
    /// </summary>
    public bool isLoadingComplete { get; private set; }

    /// <summary>
    /// Unity runs Start once per object, so these handlers are registered once and are not
    /// registered again after OnDisable and a later re-enable.
    /// </summary>
    private void Start()
    {
        EventManager.instance.RegisterEvent(EventManager.EventID.HomeTopChangeSetting, OnChangeSettingEvent);
        EventManager.instance.RegisterEvent(EventManager.EventID.HomeTopRevertSetting, OnRevertSettingEvent);
        EventManager.instance.RegisterEvent(EventManager.EventID.HomeTopUpdateBp, OnStartUpdateBp);

        EventManager.instance.RegisterEvent(EventManager.EventID.TutorialEvent, OnStartCheckTutorialEvent);
    }

    private void OnDisable()
    {
        // Stops the BP ticker so it does not keep writing to this screen while disabled.
        MovementEffects.Timing.KillCoroutines(coroutineStartUpdateBp);
        EventManager.instance.UnRegisterEvent(EventManager.EventID.HomeTopChangeSetting, OnChangeSettingEvent);
        EventManager.instance.UnRegisterEvent(EventManager.EventID.HomeTopRevertSetting, OnRevertSettingEvent);
        EventManager.instance.UnRegisterEvent(EventManager.EventID.HomeTopUpdateBp, OnStartUpdateBp);

        EventManager.instance.UnRegisterEvent(EventManager.EventID.TutorialEvent, OnStartCheckTutorialEvent);
    }

    public void Setup()
    {
        MovementEffects.Timing.RunCoroutine(StartLoadHomeTopObjs());
    }

    /// <summary>
    /// Clears any earlier scene objects, loads the tables one at a time, then builds the
    /// background, character, labels and BP display.
    /// </summary>
    IEnumerator<float> StartLoadHomeTopObjs()
    {
        // Without these, a second Setup would stack a second background and character on the
        // first.
        if (null != currentBg)
        {
            Destroy(currentBg.gameObject);
        }

        if (null != currentTachie)
        {
            Destroy(currentTachie.gameObject);
        }

        EventManager.instance.SendEvent(EventManager.EventID.MenuUiUpdateMapBtn, false);

        isLoadingComplete = false;

        // Each table load is awaited before the next starts, so all six are ready before
        // GetLoadedTable is called below.
        yield return MovementEffects.Timing.WaitUntilDone(MovementEffects.Timing.RunCoroutine(TableManager.instance.StartLoadTable<MapTable>(MapTable.TABLE_NAME)));

        yield return MovementEffects.Timing.WaitUntilDone(MovementEffects.Timing.RunCoroutine(TableManager.instance.StartLoadTable<GodRealmTable>("godRealm")));

        yield return MovementEffects.Timing.WaitUntilDone(MovementEffects.Timing.RunCoroutine(TableManager.instance.StartLoadTable<IndexSetTable>("indexSet")));

        yield return MovementEffects.Timing.WaitUntilDone(MovementEffects.Timing.RunCoroutine(TableManager.instance.StartLoadTable<IndexDialogTable>(IndexDialogTable.TABLE_NAME)));

        yield return MovementEffects.Timing.WaitUntilDone(MovementEffects.Timing.RunCoroutine(TableManager.instance.StartLoadTable<ChapterTable>("chapter")));

        yield return MovementEffects.Timing.WaitUntilDone(MovementEffects.Timing.RunCoroutine(TableManager.instance.StartLoadTable<SectionTable>("section")));

        IndexSetTable tempIndexSetTable = TableManager.instance.GetLoadedTable<IndexSetTable>("indexSet");

        // The table defaults are used on first run. Writing the ids back means later reverts
        // always find a saved id, and the lookups two lines down throw KeyNotFoundException if a
        // saved id is not in the table.
        nowBgId = PlayerPrefs.GetInt(PLAYER_PREFS_BG_ID, tempIndexSetTable.GetDefaultBg().id);
        nowCharaId = PlayerPrefs.GetInt(PLAYER_PREFS_CHARA_ID, tempIndexSetTable.GetDefaultChara().id);

        PlayerPrefs.SetInt(PLAYER_PREFS_BG_ID, nowBgId);
        PlayerPrefs.SetInt(PLAYER_PREFS_CHARA_ID, nowCharaId);
        IndexSetData nowBgData = tempIndexSetTable.dicTableData[nowBgId];
        IndexSetData nowCharaData = tempIndexSetTable.dicTableData[nowCharaId];

        // Needs nowCharaId and the loaded dialog table, so it runs after both.
        UpdateCharaDialog();

        ResourceManager.instance.LoadGameObject<Transform>(BG_PATH + nowBgData.image, delegate (Transform p_bg)
        {
            p_bg.transform.SetParent(BgPos, false);
            // As first sibling the background draws behind the other children of BgPos.
            p_bg.transform.SetAsFirstSibling();
            currentBg = p_bg;
            SoundManager.instance.PlayBgm(nowBgData.bgm);

            ResourceManager.instance.LoadGameObject<Transform>(CHARA_PATH + nowCharaData.image, delegate (Transform p_tachie)
            {
                // SetParent with false keeps local values, so this offset becomes the position
                // under TachiePos.
                p_tachie.localPosition = nowCharaData.imageOffset;
                p_tachie.transform.SetParent(TachiePos, false);
                currentTachie = p_tachie.GetComponent<CharacterTachieController>();
                isLoadingComplete = true;
            });
        });

        // Runs at once and does not wait for the image loads above.
        MapTable tempMapTable = TableManager.instance.GetLoadedTable<MapTable>(MapTable.TABLE_NAME);

        Int64 tempClearMap = ZalvanoPlayerData.instance.ClearMap;

        // Tries difficulty 2 and then 1, and stops at the first whose last map is cleared. If the
        // last map for difficulty 2 has mapid 5, ClearMap must have bit 32 set to show
        // MainQuestState[2].
        for (int i = 2; i > 0; i--)
        {
            MapData tempData = tempMapTable.GetLastMapDataByDifficulty((GameDifficulty)i);

            int tempMapId = tempData.mapid;
            Int64 mapBit = 1;
            // For a long, C# uses only the low 6 bits of the shift count, so a mapid of 64 or more
            // reuses a lower bit.
            mapBit <<= tempMapId;

            if ((tempClearMap & mapBit) == mapBit)
            {
                textQuestProgress.text = MainQuestState[i];
                break;
            }
            else
            {
                // Written on each miss, so it is left showing only when neither difficulty's last
                // map is cleared.
                textQuestProgress.text = "- Normal -";
            }
        }

        // The return button shows only when CurrentAreaID is 0 or more.
        ReturnBtn.SetActive(ZalvanoPlayerData.instance.CurrentAreaID >= 0 ? true : false);

        OnStartUpdateBp();

        // The tutorial flag is set after one frame, whether or not the image loads have finished.
        yield return MovementEffects.Timing.WaitForOneFrame;

        TutorialManager.instance.TargetUIloadingComplete = true;
    }

    #region BP Setting
    /// <summary>
    /// Kills any ticker already running, so only one loop writes the BP labels.
    /// </summary>
    void OnStartUpdateBp(params object[] args)
    {
        if (coroutineStartUpdateBp.IsValid)
        {
            MovementEffects.Timing.KillCoroutines(coroutineStartUpdateBp);
        }

        coroutineStartUpdateBp = MovementEffects.Timing.RunCoroutine(StartUpdateBp());
    }

    /// <summary>
    /// Once a second, shows the time left until the next BP point and updates the point count. When
    /// the countdown passes zero it works out the next target time.
    /// </summary>
    IEnumerator<float> StartUpdateBp()
    {
        long RecoverTimeSingle = GetSingleRecoverTime();

        while (true)
        {
            // A destroyed Unity Text compares equal to null, so the loop ends when the label is
            // gone.
            if (null == textBpRecover) { yield break; }
            long timeRemain = RecoverTimeSingle - ZalvanoPlayerData.GetUnixTimeNow;

            if (timeRemain > 0)
            {
                // For 3725 seconds left: hour = 1, min = 62 - 60 = 2, sec = 5.
                int hour = (int)(timeRemain / 3600);
                int min = (int)(timeRemain / 60) - (hour * 60);
                int sec = (int)(timeRemain % 60);

                textBpRecover.text = string.Format(LocalizationManager.instance.GetString(L10N_UI_HOME_TOP_BP_RECOVER, false), hour, min, sec);
            }
            else
            {
                textBpRecover.text = string.Empty;
                RecoverTimeSingle = GetSingleRecoverTime();
            }

            // Runs every tick, so BP goes up as soon as a point's time has passed.
            UpdateBpState();

            yield return MovementEffects.Timing.WaitForSeconds(1f);
        }
    }

    /// <summary>
    /// Returns the Unix time of the next point: the time left until BpRecoverTime, modulo the
    /// interval, plus now. With an interval of 300 and BpRecoverTime 750 s away, 750 % 300 = 150,
    /// giving now + 150. At 600 s away the remainder is 0, so the full interval is used: now + 300.
    /// If BpRecoverTime has passed, C# % keeps the negative sign, so the result is now or earlier
    /// and the countdown shows an empty label.
    /// </summary>
    private long GetSingleRecoverTime()
    {
        long tempRecoverTimeSingle = (ZalvanoPlayerData.instance.BpRecoverTime - ZalvanoPlayerData.GetUnixTimeNow) % ZalvanoDefineScriptableObject.instance.bpRecoverTime;

        if (tempRecoverTimeSingle == 0 && ZalvanoPlayerData.GetUnixTimeNow < ZalvanoPlayerData.instance.BpRecoverTime)
        {
            tempRecoverTimeSingle = ZalvanoPlayerData.GetUnixTimeNow + ZalvanoDefineScriptableObject.instance.bpRecoverTime;
        }
        else
        {
            tempRecoverTimeSingle = tempRecoverTimeSingle + ZalvanoPlayerData.GetUnixTimeNow;
        }

        return tempRecoverTimeSingle;
    }

    /// <summary>
    /// Works out BP from the time left until BpRecoverTime and shows it as a number and as icons.
    /// If the time left is more than interval × (BP_MAX − 1), no i matches and BP keeps its earlier
    /// value.
    /// </summary>
    private void UpdateBpState()
    {
        long tempTimeRemain = ZalvanoPlayerData.instance.BpRecoverTime - ZalvanoPlayerData.GetUnixTimeNow;
        int i = 0;

        if (tempTimeRemain > 0)
        {
            for (i = 0; i < ZalvanoPlayerData.instance.BP_MAX; i++)
            {
                // i is the number of points still recovering: with 2.5 intervals left, i = 3.
                if (tempTimeRemain <= ZalvanoDefineScriptableObject.instance.bpRecoverTime * i)
                {
                    ZalvanoPlayerData.instance.BP = ZalvanoPlayerData.instance.BP_MAX - i;
                    break;
                }
            }
        }
        else
        {
            ZalvanoPlayerData.instance.BP = ZalvanoPlayerData.instance.BP_MAX;
        }

        textNowBp.text = ZalvanoPlayerData.instance.BP.ToString();

        // The icon count comes from bpMax in the defines, while BP above is limited by BP_MAX.
        for (i = 0; i < ZalvanoDefineScriptableObject.instance.bpMax; i++)
        {
            objBP[i].SetActive(ZalvanoPlayerData.instance.BP > i ? true : false);
        }
    }
    #endregion

    #region UI Component Clcik
    /// <summary>
    /// A full bag sends the tap to OnAddSpace and leaves isClick alone. Otherwise the handler
    /// blocks further taps, closes other sub menus and fades to the story screen, which opens on
    /// the saved difficulty tab.
    /// </summary>
    public void OnClickMainQuestBtn()
    {
        if (isClick) return;

        SoundManager.instance.PlaySound(SOUNDFX_BTN_SOUND_OPEN);

        if (ZalvanoPlayerData.instance.IsNeedAddBagSpace())
        {
            OnAddSpace();
            return;
        }

        isClick = true;

        EventManager.instance.SendEvent(EventManager.EventID.MenuUiCloseAllSub);

        UIManager.instance.OpenUI<MainStoryUI>("UI/ui_mainStory", delegate (MainStoryUI ui)
        {
            int tempDifficulty = PlayerPrefs.GetInt(KEY_MAIN_STORY_UI_TAG);
            ui.Setup((GameDifficulty)tempDifficulty);

            // Cleared only after the new screen is set up, so taps during the fade are ignored.
            isClick = false;
        }, UIManager.TransferEffect.FADE);
    }

    public void OnClickEternalRealmBtn()
    {
    }

    /// <summary>
    /// Follows the same order as the main quest button, opening the field of god screen.
    /// </summary>
    public void OnClickTheFieldOfGodBtn()
    {
        if (isClick) return;

        SoundManager.instance.PlaySound(SOUNDFX_BTN_SOUND_OPEN);

        if (ZalvanoPlayerData.instance.IsNeedAddBagSpace())
        {
            OnAddSpace();
            return;
        }

        isClick = true;

        EventManager.instance.SendEvent(EventManager.EventID.MenuUiCloseAllSub);

        UIManager.instance.OpenUI<FieldOfGodUI>("UI/ui_field_of_god", delegate (FieldOfGodUI ui)
        {
            ui.Setup();
            isClick = false;
        }, UIManager.TransferEffect.FADE);
    }

    /// <summary>
    /// Closes the speech bubble, fades the marked UI and hides the BP number, then opens the index
    /// set screen with the current ids. isClick is cleared once that screen is set up, but the
    /// faded UI returns only when it calls OnIndexSetUICloseCb.
    /// </summary>
    public void OnClickcChangeSettingBtn()
    {
        if (isClick) return;
        isClick = true;

        SoundManager.instance.PlaySound(SOUNDFX_BTN_SOUND_OPEN);

        EventManager.instance.SendEvent(EventManager.EventID.MenuUiCloseAllSub);

        dialogAnimator.Play(HASH_ANIM_DIALOG_CLOSE);
        textCharaDialog.text = string.Empty;

        for (int i = 0; i < needFadeObjs.Length; i++)
        {
            LeanTween.alpha(needFadeObjs[i], 0f, 0.3f);
        }

        textNowBp.gameObject.SetActive(false);

        UIManager.instance.OpenUI<IndexSetUI>("UI/ui_index_set", delegate (IndexSetUI ui)
        {
            ui.Setup(IndexSetTable.IndexSetType.chara, nowBgId, nowCharaId, OnIndexSetUICloseCb);

            isClick = false;
        }, UIManager.TransferEffect.FADE);
    }

    /// <summary>
    /// Reverses the fade and hiding done when the setting screen opened.
    /// </summary>
    public void OnIndexSetUICloseCb()
    {
        for (int i = 0; i < needFadeObjs.Length; i++)
        {
            LeanTween.alpha(needFadeObjs[i], 1f, 0.3f);
        }

        textNowBp.gameObject.SetActive(true);
    }

    public void OnClickcReviewStoryBtn()
    {
        if (isClick) return;
        isClick = true;

        SoundManager.instance.PlaySound(SOUNDFX_BTN_SOUND_OPEN);

        EventManager.instance.SendEvent(EventManager.EventID.MenuUiCloseAllSub);

        UIManager.instance.OpenUI<StoryReviewUI>("UI/ui_story_review", delegate (StoryReviewUI ui)
        {
            // Here isClick is cleared before the screen's Setup runs.
            isClick = false;
            ui.Setup(ChapterTable.Tab.main);
        }, UIManager.TransferEffect.FADE);
    }

    /// <summary>
    /// Checks the bag first, then fades FadeBg to black in 0.2 s before loading the battle scene.
    /// </summary>
    public void OnClickReturnBattleBtn()
    {
        if (isClick) return;

        SoundManager.instance.PlaySound(SOUNDFX_BTN_SOUND_OPEN);

        if (ZalvanoPlayerData.instance.IsNeedAddBagSpace())
        {
            OnAddSpace();
            return;
        }

        // The scene changes only after the fade to black completes; isClick keeps further taps from
        // starting another change.
        isClick = true;
        LeanTween.alpha(FadeBg, 1f, 0.2f).setOnComplete(delegate ()
        {
            MovementEffects.Timing.RunCoroutine(StartChangeScene());

            // Records the return-to-battle tutorial step once the fade ends.
            TutorialManager.instance.SaveTutorial(TutorialManager.TUTORIAL_STATE.RETURN_BATTLE);
        });
    }

    /// <summary>
    /// Picks a line by weight. For example, weights 3,1 give a total of 4; a roll of 1-3 picks the
    /// first line and a roll of 4 picks the second. A character with no line unlocked says nothing.
    /// </summary>
    public void OnClickTachieBtn()
    {
        if (isClick || ListIndexDialogData.Count == 0) { return; }

        isClick = true;

        EventManager.instance.SendEvent(EventManager.EventID.MenuUiCloseAllSub);

        SoundManager.instance.PlaySound(SOUNDFX_BTN_SOUND_CLICK);

        int tempWeight = 0;
        int tempMaxValue = 0;
        IndexDialogData tempTargetValue = null;

        for (int i = 0; i < ListIndexDialogData.Count; i++)
        {
            tempMaxValue += ListIndexDialogData[i].weight;
        }

        // Unity's int Random.Range excludes its maximum, so the +1 makes the roll run from 1 to
        // the total. With a total of 0 the roll is 1, nothing matches, and the first line is used.
        int tempSelect = UnityEngine.Random.Range(1, tempMaxValue + 1);
        tempTargetValue = ListIndexDialogData[0];

        for (int i = 0; i < ListIndexDialogData.Count; i++)
        {
            tempWeight += ListIndexDialogData[i].weight;
            if (tempWeight >= tempSelect)
            {
                if (lastDialogIdx == i) { continue; }
                lastDialogIdx = i;
                tempTargetValue = ListIndexDialogData[i];
                break;
            }
        }
        // Keeps lastDialogIdx in step when the first line is used as the fallback.
        if (tempTargetValue == ListIndexDialogData[0]) { lastDialogIdx = 0; }

        // isClick stays true until the typewriter effect ends.
        MovementEffects.Timing.RunCoroutine(StartPlayDialog(tempTargetValue));
    }

    /// <summary>
    /// Opens the bubble and waits AnimDelayTime so the text starts after the open animation has
    /// begun. It sets the eye and speaking-mouth states, then types the line out.
    /// </summary>
    IEnumerator<float> StartPlayDialog(IndexDialogData p_targetData)
    {
        dialogAnimator.Play(HASH_ANIM_DIALOG_OPEN);

        yield return MovementEffects.Timing.WaitForSeconds(AnimDelayTime);

        currentTachie.SetAnimatorState(p_targetData.anim_eye, false);
        currentTachie.SetAnimatorState(p_targetData.anim_mouth_speak, false);

        anim_mouthState = p_targetData.anim_mouth;
        // Table text holds line breaks as a backslash followed by n, so they are turned into real
        // newlines.
        textCharaDialog.text = p_targetData.text.Replace("\\n", "\n");

        ZalvanoTypewriterEffect tempTypewriter = textCharaDialog.GetComponent<ZalvanoTypewriterEffect>();

        tempTypewriter.StartEffect(OnTypewriterEffectEnd);
    }

    /// <summary>
    /// Puts the mouth at rest and accepts taps again.
    /// </summary>
    void OnTypewriterEffectEnd()
    {
        currentTachie.SetAnimatorState(anim_mouthState, false);
        isClick = false;
    }
    #endregion

    /// <summary>
    /// Waits for the loading screen to finish opening before switching to the "Battle" scene.
    /// </summary>
    IEnumerator<float> StartChangeScene()
    {
        yield return MovementEffects.Timing.WaitUntilDone(MovementEffects.Timing.RunCoroutine(SceneManager.instance.StartOpenLoadingUI(false)));
        SceneManager.instance.ChangeScene("Battle", null);
    }

    /// <summary>
    /// Rebuilds the tap lines for nowCharaId and closes and empties the bubble, so no old line
    /// stays on screen.
    /// </summary>
    private void UpdateCharaDialog()
    {
        IndexDialogTable tempDialogTable = TableManager.instance.GetLoadedTable<IndexDialogTable>(IndexDialogTable.TABLE_NAME);
        ListIndexDialogData = tempDialogTable.GetSelectDialogDataList(nowCharaId);

        dialogAnimator.Play(HASH_ANIM_DIALOG_CLOSE);
        textCharaDialog.text = string.Empty;
    }

    /// <summary>
    /// args[0] is an index set id and args[1] says whether that item is locked. The table entry's
    /// type decides whether a character or a background is swapped in.
    /// </summary>
    private void OnChangeSettingEvent(params object[] args)
    {
        int tempId = (int)args[0];
        bool tempIsLock = (bool)args[1];

        IndexSetTable tempIndexSetTable = TableManager.instance.GetLoadedTable<IndexSetTable>("indexSet");
        IndexSetData tempSetData = tempIndexSetTable.dicTableData[tempId];

        switch (tempSetData.type)
        {
            case IndexSetTable.IndexSetType.defaultChara:
            case IndexSetTable.IndexSetType.chara:

                if (!charaLock)
                {
                    // Asking for the character already shown does nothing, unless a locked preview
                    // is on screen.
                    if (nowCharaId == tempId) { return; }
                }

                ResourceManager.instance.LoadGameObject<Transform>(CHARA_PATH + tempSetData.image, delegate (Transform p_tachie)
                {
                    Image[] tempImgs = p_tachie.GetComponentsInChildren<Image>();

                    for (int i = 0; i < tempImgs.Length; i++)
                    {
                        // A locked item is shown in grey and sets charaLock, which a later revert
                        // must clear.
                        if (tempIsLock)
                        {
                            tempImgs[i].material = greyMaterial;
                            charaLock = true;
                        }

                        // Each image starts fully transparent so the fade-in below shows it.
                        tempImgs[i].color = new Color(1, 1, 1, 0);
                    }

                    p_tachie.localPosition = tempSetData.imageOffset;
                    p_tachie.transform.SetParent(TachiePos, false);

                    // Only an unlocked choice becomes nowCharaId and reloads the lines; a locked
                    // one is just displayed.
                    if (!tempIsLock)
                    {
                        nowCharaId = tempId;
                        charaLock = false;
                        UpdateCharaDialog();
                    }

                    LeanTween.alpha(p_tachie.GetComponent<RectTransform>(), 1f, 0.3f);
                    // The new character fades in while the old one fades out over 0.3 s.
                    // currentTachie still points at the old one until the fade-out ends and it is
                    // destroyed.
                    LeanTween.alpha(currentTachie.GetComponent<RectTransform>(), 0f, 0.3f).setOnComplete(delegate ()
                    {
                        Destroy(currentTachie.gameObject);

                        currentTachie = p_tachie.GetComponent<CharacterTachieController>();
                    });
                },null);
                break;

            case IndexSetTable.IndexSetType.defaultBg:
            case IndexSetTable.IndexSetType.background:

                // Backgrounds follow the same rules with bgLock and nowBgId. The new one is put
                // behind the other children of BgPos, and its BGM starts right after the
                // cross-fade begins.
                if (!bgLock)
                {
                    if (nowBgId == tempId) { return; }
                }

                ResourceManager.instance.LoadGameObject<Transform>(BG_PATH + tempSetData.image, delegate (Transform p_bg)
                {
                    Image[] tempImgs = p_bg.GetComponentsInChildren<Image>();

                    for (int i = 0; i < tempImgs.Length; i++)
                    {
                        if (tempIsLock)
                        {
                            tempImgs[i].material = greyMaterial;
                            bgLock = true;
                        }

                        tempImgs[i].color = new Color(1, 1, 1, 0);
                    }

                    p_bg.transform.SetParent(BgPos, false);
                    p_bg.transform.SetAsFirstSibling();

                    if (!tempIsLock)
                    {
                        nowBgId = tempId;
                        bgLock = false;
                    }

                    LeanTween.alpha(p_bg.GetComponent<RectTransform>(), 1f, 0.3f);
                    LeanTween.alpha(currentBg.GetComponent<RectTransform>(), 0f, 0.3f).setOnComplete(delegate ()
                    {
                        Destroy(currentBg.gameObject);

                        currentBg = p_bg;
                    });
                    
                    SoundManager.instance.PlayBgm(tempSetData.bgm, 1f, false);
                });
                break;
            default:

                break;
        }
    }

    /// <summary>
    /// args[0] asks to cancel. Cancelling reapplies the saved ids. Keeping saves nowBgId and
    /// nowCharaId to PlayerPrefs and logs them.
    /// </summary>
    private void OnRevertSettingEvent(params object[] args)
    {
        bool isCancel = (bool)args[0];

        // A locked preview on screen forces a cancel, so a locked item is never saved.
        if (charaLock || bgLock) { isCancel = true; }

        if (isCancel)
        {
            // Passing false as the lock flag makes each reload clear charaLock or bgLock, and the
            // lock bypasses the same-id check so the saved item does load.
            OnChangeSettingEvent(PlayerPrefs.GetInt(PLAYER_PREFS_BG_ID), false);
            OnChangeSettingEvent(PlayerPrefs.GetInt(PLAYER_PREFS_CHARA_ID), false);
        }
        else
        {
            PlayerPrefs.SetInt(PLAYER_PREFS_BG_ID, nowBgId);
            PlayerPrefs.SetInt(PLAYER_PREFS_CHARA_ID, nowCharaId);

            OnChangeSettingEvent(nowBgId, false);
            OnChangeSettingEvent(nowCharaId, false);

            ZalvanoAnalyticsManager.LogHometop("background", nowBgId.ToString());
            ZalvanoAnalyticsManager.LogHometop("chara", nowCharaId.ToString());
        }
    }

    private void OnStartCheckTutorialEvent(params object[] args)
    {
        TutorialManager.TUTORIAL_STATE tempState = (TutorialManager.TUTORIAL_STATE)args[0];

        switch (tempState)
        {
            case TutorialManager.TUTORIAL_STATE.HOME_TOP_QUEST:

                break;
        }
    }

    /// <summary>
    /// Opens a confirmation showing the cost bagSpaceCost.y and shows the Violet window, which
    /// closes again on cancel. The yes button is disabled when Violet is below the cost.
    /// </summary>
    private void OnAddSpace()
    {
        UIManager.instance.OpenUI<CommonCostInfoUI>("UI/ui_commonCostInfo", delegate (CommonCostInfoUI ui)
        {
            EventManager.instance.SendEvent(EventManager.EventID.UpdateVioletAmountWindow, true);

            ui.Setup(string.Format(LocalizationManager.instance.GetString(L10N_UI_BAG_SPACE_ADD_MSG1, true), ZalvanoDefineScriptableObject.instance.bagSpaceCost.y), null, AddSpaceBtnOkCb, delegate ()
            {
                Debug.Log("OnClickBtnCancel: cancel");
                EventManager.instance.SendEvent(EventManager.EventID.UpdateVioletAmountWindow, false);
            });

            if (ZalvanoPlayerData.instance.Violet < (int)ZalvanoDefineScriptableObject.instance.bagSpaceCost.y)
            {
                ui.YesBtn.interactable = false;
            }
        }, UIManager.TransferEffect.FADE);
    }

    /// <summary>
    /// Adds bagSpaceCost.x slots and takes bagSpaceCost.y Violet. With a bag of 100 and a cost of
    /// (10, 50), the bag becomes 110, Violet drops by 50, and the message shows 100 and 110.
    /// </summary>
    private void AddSpaceBtnOkCb()
    {
        int spaceOld = ZalvanoPlayerData.instance.bagSpace;
        ZalvanoPlayerData.instance.bagSpace = ZalvanoPlayerData.instance.bagSpace + (int)ZalvanoDefineScriptableObject.instance.bagSpaceCost.x;

        ZalvanoPlayerData.instance.Violet = ZalvanoPlayerData.instance.Violet - (int)ZalvanoDefineScriptableObject.instance.bagSpaceCost.y;

        UIManager.instance.OpenUI<CommonInfoUI>("UI/ui_commonInfo", delegate (CommonInfoUI ui) 
        {
            ui.Setup(string.Format(LocalizationManager.instance.GetString(L10N_UI_BAG_SPACE_ADD_MSG2, true), spaceOld, ZalvanoPlayerData.instance.bagSpace));
            
        }, UIManager.TransferEffect.FADE);

        EventManager.instance.SendEvent(EventManager.EventID.UpdateVioletAmountWindow, false);
    }
}
