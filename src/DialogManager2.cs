/*
 * Plays a scripted dialog sequence: a list of table rows, each a command that shows text, loads or
 * fades character images and backgrounds, moves UI, plays sound or waits. StartDialog loads the
 * table and finds the rows for one category, SetupLog builds the log entries, and State_Next then
 * runs one row at a time; most commands call State_Next again right away, after a timed coroutine,
 * from a tween's complete callback, after an async load, or after a click through WaitShowText.
 * Commands find their targets by child name under the five character slots and the object-image
 * container. Resource keys loaded along the way and the BGM that played before the dialog are kept
 * in fields, and EndDialog releases and restores them before destroying the object and invoking
 * the finish callback.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using MovementEffects;
using System.Globalization;

public class DialogManager2 : MonoBehaviour {

    /// <summary>
    /// Receives the category name that was passed to StartDialog; it is invoked as the last step of
    /// EndDialog.
    /// </summary>
    public delegate void DialogFinish(string dialogCategory);

    /// <summary>
    /// Set in Awake and cleared in EndDialog; while it holds another live instance, a newly woken
    /// manager destroys itself.
    /// </summary>
    private static DialogManager2 m_instance = null;

    public GameObject sprite_bg;
    public CanvasGroup image_messagebox;
    public GameObject imageLogBg;
    public GameObject btnLog;
    public GameObject btnSkip;
    /// <summary>
    /// Shown by FADE_IN_OUT_BLACK and FADE_IN_OUT_WHITE; only the fade-out direction hides it again
    /// once its tween completes.
    /// </summary>
    public Image blockerCenter; // 對話播單獨放的Blocker

    public Text text_name;
    public Text text_message;

    public Camera cameraTachie;
    public Transform cameraTachieEffect;
    public ScrollRect scrollRectLog;
    public Transform logContent;
    /// <summary>
    /// Template cloned by SetupLog once for each text row of the category.
    /// </summary>
    public DialogUItem itemDialog;

    /// <summary>
    /// Holds the object images added by LOAD_SPRITE; pos_0 to pos_4 are the five character slots,
    /// and the value0 to value4 columns of slot commands map to them in that order.
    /// </summary>
    public GameObject pos_sprite;
    public GameObject pos_0;
    public GameObject pos_1;
    public GameObject pos_2;
    public GameObject pos_3;
    public GameObject pos_4;

    public GameObject messageboxTypeB; // 對話框類型B
    public Text textNameTypeB; // 對話框類型B，名稱Text
    public Text textMessageTypeB; // 對話框類型B，訊息Text

    public GameObject messageboxTypeC; // 對話框類型C
    public Text textNameTypeC; // 對話框類型C，名稱Text
    public Text textMessageTypeC; // 對話框類型C，訊息Text

    #region 資料導入相關參數
    private DialogTable dialogTable;
    /// <summary>
    /// Rows of the playing category in play order; currentDialogCategoryStep is the index of the
    /// row now playing, and -1 before the first row.
    /// </summary>
    private List<DialogData> currentDialogCategory;
    private int currentDialogCategoryStep;
    /// <summary>
    /// The row at currentDialogCategoryStep; async load callbacks read it when they run, which
    /// works because the step does not advance until those callbacks schedule the next row.
    /// </summary>
    private DialogData currentDialogData;
    /// <summary>
    /// One log entry per text row, filled once by SetupLog and updated each time the log is opened.
    /// </summary>
    private List<DialogUItem> listDialogUIItem = new List<DialogUItem>();
    #endregion

    /// <summary>
    /// Each resource key loaded during playback, added when its load completes; EndDialog unloads
    /// every entry and clears the list, and a key loaded twice is listed twice.
    /// </summary>
    private List<string> listLoadedBundlePrefabName = new List<string>();
    /// <summary>
    /// Counts finished character slots during LOAD_TACHIE; a slot counts once its image is loaded
    /// or when its column is "0", and the step waits until this reaches 5.
    /// </summary>
    private int totalSetSpriteCount;
    /// <summary>
    /// The BGM that was playing before the first SET_BGM; null means nothing has been saved.
    /// REVERT_BGM and EndDialog play it again and reset it to null.
    /// </summary>
    private string tmpBgmName;
    /// <summary>
    /// When true, EndDialog stops the BGM instead of restoring it, and OnDisable leaves the battle
    /// cameras off.
    /// </summary>
    private bool isOPMode;
    private string currentDialogCategoryCallbackName;
    private DialogFinish currenDialogFinishCallback;
    /// <summary>
    /// The typewriter on the text that is typing now; OnClickDialogButton completes it early.
    /// </summary>
    private ZalvanoTypewriterEffect zalvanoTypewriterEffect;

    /// <summary>
    /// Battle cameras turned off by SetBattleCamera(false); stays null until that delayed step has
    /// run.
    /// </summary>
    private GameObject[] listCamera;

    #region 條件語法

    /// <summary>
    /// A value column equal to "0" means skip: the helpers compare against it before parsing, so
    /// "0" is never read as a number or a name.
    /// </summary>
    public const string FIELD_NONE = "0"; // 無值
    public const string FIELD_LOAD_TACHIE = "LOAD_TACHIE"; // 進場立繪
    public const string FIELD_UNLOAD_TACHIE = "UNLOAD_TACHIE"; // 離場UI的立繪
    public const string FIELD_LOAD_SPRITE = "LOAD_SPRITE"; // 進場物件UI(圖片)
    public const string FIELD_UNLOAD_SPRITE = "UNLOAD_SPRITE"; // 離場物件UI(圖片)
    public const string FIELD_SET_POS = "SET_POS"; // 設定立繪座標
    public const string FIELD_SET_ORDER = "SET_ORDER"; // 設定遮蔽層級
    public const string FIELD_SET_SPRITE = "SET_SPRITE"; // 變更圖片座標(路徑、座標、顏色)
    public const string FIELD_MOVE_POS = "MOVE_POS"; // 移動圖片至座標X，秒數Y
    public const string FIELD_SHOW_TEXT = "SHOW_TEXT"; // 顯示對話(名稱、對話、說話者、類型)
    public const string FIELD_SHOW_TEXT_2 = "SHOW_TEXT_2"; // 顯示第二框對話(名稱、對話、說話者、類型)
    public const string FIELD_FADE_OUT = "FADE_OUT"; // 淡出(路徑、秒數、淡出)
    public const string FIELD_FADE_IN = "FADE_IN"; // 淡入(路徑、秒數、淡入、動畫)
    public const string FIELD_LOAD_BG = "LOAD_BG"; // 載入靜態底圖(路徑、檔名)
    public const string FIELD_FADEOUT_BG = "FADEOUT_BG"; // 底圖淡出
    public const string FIELD_MOVE_DIALOG_UI = "MOVE_DIALOG_UI"; // 對話框淡出/浮現
    public const string FIELD_SET_ANIM = "SET_ANIM"; // 角色動畫 e.g. Idle、Close
    public const string FIELD_WAIT_SECOND = "WAIT_SECOND"; // 等待
    public const string FIELD_SET_GREY = "SET_GREY"; // 淡化色值
    public const string FIELD_SET_BGM = "SET_BGM"; // 設定BGM
    public const string FIELD_REVERT_BGM = "REVERT_BGM"; // 回復BGM
    public const string FIELD_SHAKE_CAMERA = "SHAKE_CAMERA"; // 鏡頭震動
    public const string FIELD_PLAY_SOUNDFX = "PLAY_SOUNDFX"; // 播放音效
    public const string FIELD_SHOW_EFFECT = "SHOW_EFFECT"; // 顯示特效
    public const string FIELD_SHOW_TEXT_CG = "SHOW_TEXT_CG"; // 顯示類型B對話(名稱、訊息)
    public const string FIELD_HIDE_TEXT_CG = "HIDE_TEXT_CG"; // 隱藏類型B對話
    public const string FIELD_SET_TEXT_CG = "SET_TEXT_CG"; // 設定類型B對話(名稱、訊息)
    public const string FIELD_SHOW_TEXT_BLACK = "SHOW_TEXT_BLACK"; // 顯示類型C對話(名稱、訊息)
    public const string FIELD_HIDE_TEXT_BLACK = "HIDE_TEXT_BLACK"; // 隱藏類型C對話
    public const string FIELD_SET_TEXT_BLACK = "SET_TEXT_BLACK"; // 設定類型C對話(名稱、訊息)
    public const string FIELD_FADE_IN_OUT_BLACK = "FADE_IN_OUT_BLACK"; // 淡入淡出黑色背景(淡入/淡出，秒數)
    public const string FIELD_FADE_IN_OUT_WHITE = "FADE_IN_OUT_WHITE"; // 淡入淡出白色背景(淡入/淡出，秒數)
    public const string FIELD_FADEOUT_DIALOG = "FADEOUT_DIALOG"; // 淡出對話框
    public const string FIELD_ED_STAFF_ROLL = "ED_STAFF_ROLL"; // 播放ED STAFF

    #endregion

    /// <summary>
    /// Sends the pause event with false and starts the delayed switch-off of the battle cameras.
    /// </summary>
    private void OnEnable() {
        EventManager.instance.SendEvent(EventManager.EventID.BattlePauseEvent, false);

        Timing.RunCoroutine(SetBattleCamera(false));
    }

    /// <summary>
    /// Sends the pause event with true; the cameras are turned back on unless the dialog ran in OP
    /// mode.
    /// </summary>
    private void OnDisable() {
        EventManager.instance.SendEvent(EventManager.EventID.BattlePauseEvent, true);

        if (!isOPMode) {
            Timing.RunCoroutine(SetBattleCamera(true));
        }
    }

    /// <summary>
    /// Releases the cache entry under this key, which is separate from the per-dialog keys that
    /// EndDialog unloads.
    /// </summary>
    private void OnDestroy() {
        ResourceManager.instance.UnloadCache("Dialog/DialogManager2");
    }

    /// <summary>
    /// With true it turns the saved cameras back on; with false it waits two seconds, then finds
    /// every object tagged BattleCamera, turns each off and keeps them in listCamera for the later
    /// switch-on.
    /// </summary>
    IEnumerator<float> SetBattleCamera(bool enableAllCamera) {
        if (enableAllCamera) {
            // listCamera is filled only by the delayed branch. If the dialog is disabled within
            // the first two seconds no camera was turned off, so there is nothing to turn on.
            if (listCamera == null) {
                yield break;
            }
            foreach (GameObject cameraObj in listCamera) {
                cameraObj.SetActive(true);
            }
        } else {
            // 兩秒延遲設定相機
            yield return Timing.WaitForSeconds(2);
            // If the manager is destroyed or disabled during the wait, no camera is touched, so a
            // dialog that ends within two seconds never leaves the battle cameras off.
            if (ZalvanoUtility.IsNullOrDestroyed(this) || !isActiveAndEnabled) {
                yield break;
            }
            listCamera = GameObject.FindGameObjectsWithTag("BattleCamera");
            foreach (GameObject cameraObj in listCamera) {
                cameraObj.SetActive(false);
            }
        }
    }

    private void OnBattlePauseEvent(params object[] args) {
        bool isStopBattle = (bool)args[0];
        if (isStopBattle) {
            EventManager.instance.SendEvent(EventManager.EventID.BattlePauseEvent, false);
        }
    }

    private void OnNGUIEvent(params object[] args) {
        string sendEventID = args[0].ToString();
        if (sendEventID == "soundfx") {
            SoundManager.instance.PlaySound(args[1].ToString());
        }
    }

    /// <summary>
    /// All work happens inside the table-load callback, so the callback, category and mode fields
    /// stay unset until the table arrives. For an unknown category it logs an error and runs
    /// EndDialog at once, which still invokes the finish callback; no row has been played, so no
    /// story is marked as read.
    /// </summary>
    public void StartDialog(string dialogCategory, DialogFinish dialogFinishCallback = null, bool isOPMode=false) {
        Debug.Log("StartDialog: dialogCategory=" + dialogCategory);

        TableManager.instance.LoadTable<DialogTable>("dialog", (string tableName, DialogTable tableObj) => {
            dialogTable = tableObj;
            currenDialogFinishCallback = dialogFinishCallback;
            currentDialogCategoryCallbackName = dialogCategory;
            this.isOPMode = isOPMode;
            if (dialogTable.dicTableData.TryGetValue(dialogCategory, out currentDialogCategory)) {
                // With -1, SetupLog takes its build branch, and the increment in State_Next lands
                // on row 0.
                currentDialogCategoryStep = -1;
                SetupLog();
                State_Next();
            } else {
                Debug.LogError("StartDialog: dialogCategory錯誤=" + dialogCategory);
                Timing.RunCoroutine(EndDialog());
            }
        });
    }

    /// <summary>
    /// Has two modes chosen by the step: at -1 it builds the log entries, and at any later step it
    /// marks which entry is current.
    /// </summary>
    private void SetupLog() {
        if (currentDialogCategoryStep == -1) {
            int step = 0;
            for (int i = 0; i < currentDialogCategory.Count; i++) {
                DialogData data = currentDialogCategory[i];
                // Only the four text-showing types get an entry, but step counts every row, so
                // each entry's step equals its row index; rows [LOAD_TACHIE, SHOW_TEXT,
                // WAIT_SECOND, SHOW_TEXT] give entries with steps 1 and 3.
                if (data.type == FIELD_SHOW_TEXT || data.type == FIELD_SHOW_TEXT_2 || data.type == FIELD_SHOW_TEXT_CG || data.type == FIELD_SHOW_TEXT_BLACK) {
                    DialogUItem dialogUIItem = Instantiate(itemDialog);
                    dialogUIItem.Setup(data, step);
                    // Entries are created inactive under the log content, with layout ignored
                    // until parented, because SetParent is called with false.
                    dialogUIItem.gameObject.SetActive(false);
                    dialogUIItem.transform.SetParent(logContent, false);
                    listDialogUIItem.Add(dialogUIItem);
                }
                step++;
            }
        } else {
            // Entries before the current row get false and the entry at the current row gets true;
            // later entries are left as they are.
            for (int i = 0; i < listDialogUIItem.Count; i++) {
                DialogUItem dialogUIItem = listDialogUIItem[i];
                if (dialogUIItem.dialogStep < currentDialogCategoryStep) {
                    dialogUIItem.SetCurrentDialog(false);
                } else if (dialogUIItem.dialogStep == currentDialogCategoryStep) {
                    dialogUIItem.SetCurrentDialog(true);
                }
            }
            // 0 is the bottom of a vertical ScrollRect, so the log opens at its newest entries.
            scrollRectLog.verticalNormalizedPosition = 0;
        }
    }

    /// <summary>
    /// Unloads one key per frame, records the last row's category as read, restores or stops the
    /// BGM, clears the singleton, destroys the object and only then invokes the callback; Unity
    /// defers Destroy to the end of the frame, so the callback still runs.
    /// </summary>
    IEnumerator<float> EndDialog() {
        for (int i = 0; i < listLoadedBundlePrefabName.Count; i++) {
            ResourceManager.instance.UnloadCache(listLoadedBundlePrefabName[i]);
            yield return Timing.WaitForOneFrame;
        }
        listLoadedBundlePrefabName.Clear();

        if (currentDialogData != null) {
            // Uses the category of the last row played, which is the category passed to
            // StartDialog.
            ZalvanoPlayerData.instance.AddListReadedStoryID(currentDialogData.category); // 記錄為讀過的劇情Id
        }

        // OP mode stops the music; otherwise the track saved by the first SET_BGM is played again
        // and the saved name is cleared.
        if (isOPMode) {
            SoundManager.instance.StopBgm();
        } else {
            SoundManager.instance.PlayBgm(tmpBgmName, 1, true);
            tmpBgmName = null;
        }

        // Clearing this before Destroy lets the next manager's Awake accept itself as the
        // instance.
        m_instance = null;
        Destroy(this.gameObject);

        if (currenDialogFinishCallback != null) {
            currenDialogFinishCallback(currentDialogCategoryCallbackName);
        }
    }
    #region 劇情判斷行為

    /// <summary>
    /// Advances one row and dispatches on its type. Every case except the default must lead to
    /// exactly one later State_Next, or playback stops on that row; cases that finish at once call
    /// it directly, so a run of instant rows nests the calls.
    /// </summary>
    private void State_Next() {
        currentDialogCategoryStep++;
        // Reached after the last row, and also after OnClickSkipBtn has moved the step to Count.
        if (currentDialogCategoryStep >= currentDialogCategory.Count) {
            Debug.Log("State_Next: dialog category play complete");

            Timing.RunCoroutine(EndDialog());
            return;
        }
        currentDialogData = currentDialogCategory[currentDialogCategoryStep];
        Debug.LogFormat("currentDialogData: id={0}, type={1}", currentDialogData.id, currentDialogData.type);

        // Shared by LOAD_BG and FADEOUT_BG; the LOAD_BG load callback assigns this captured
        // variable when it runs.
        float fadeTime = 0f;
        switch (currentDialogData.type) {
            // Each of the five LoadImage calls raises totalSetSpriteCount, at once for "0" or when
            // its load completes, and the coroutine polls until the count is 5; with value0 "A"
            // and the rest "0", the count is 4 right away and 5 once A has loaded.
            case FIELD_LOAD_TACHIE: { // 進場立繪(value0~4)，如無則設定0跳過
                    totalSetSpriteCount = 0;
                    LoadImage(currentDialogData.value0, pos_0);
                    LoadImage(currentDialogData.value1, pos_1);
                    LoadImage(currentDialogData.value2, pos_2);
                    LoadImage(currentDialogData.value3, pos_3);
                    LoadImage(currentDialogData.value4, pos_4);

                    Timing.RunCoroutine(WaitSetSpriteAndGotoNextState());
                    break;
                }
            case FIELD_UNLOAD_TACHIE: { // 離場UI的立繪
                    UnloadSprite(currentDialogData.value0);
                    State_Next();
                    break;
                }
            case FIELD_LOAD_SPRITE: { // 進場物件(value0)，座標(value1)，淡入(value2)
                    // Keeps at most two object images: when two are already present, the oldest
                    // (child 0) is destroyed before the new one is added.
                    if (pos_sprite.transform.childCount >= 2) {
                        Destroy(pos_sprite.transform.GetChild(0).gameObject);
                    }
                    string spriteBundlePrefabName = "Dialog/" + currentDialogData.value0;
                    // The path is "Dialog/" plus value0; everything after the load, including the
                    // next row, happens inside the callback.
                    ResourceManager.instance.LoadGameObject<Image>(spriteBundlePrefabName, (sprite) => {
                        listLoadedBundlePrefabName.Add(spriteBundlePrefabName);

                        // Naming the image by value0 lets UNLOAD_SPRITE, SET_SPRITE and MOVE_POS
                        // find it with Transform.Find.
                        sprite.name = currentDialogData.value0;
                        sprite.transform.SetParent(pos_sprite.transform, false);
                        // SetPos moves the container pos_sprite rather than the new image, so
                        // every image in it moves.
                        SetPos(currentDialogData.value1, pos_sprite);
                        float spriteFadeTime = 0f;
                        // value2 is the fade-in seconds; alpha is set to 0 first so the image
                        // fades up from invisible, and with "0" the image appears at once and the
                        // wait is 0.
                        if (currentDialogData.value2 != FIELD_NONE) {
                            Color fadeImage = sprite.GetComponent<Image>().color;
                            sprite.GetComponent<Image>().color = new Color(fadeImage.r, fadeImage.g, fadeImage.b, 0f);
                            spriteFadeTime = FadeInImage(currentDialogData.value2, sprite.gameObject);
                        }

                        Timing.RunCoroutine(WaitSecAndGotoNextState(spriteFadeTime));
                    });
                    break;
                }
            case FIELD_UNLOAD_SPRITE: { // 離場物件(value0)，淡出(value1)
                    // The coroutine fades the named object image for value1 seconds, destroys it
                    // and then advances.
                    Timing.RunCoroutine(StartUnloadSprite(currentDialogData.value0, currentDialogData.value1));
                    break;
                }
            // Each column is "x,y" for one slot container, or "0" to leave that slot where it is.
            case FIELD_SET_POS: { // 設定立繪座標(value0~4)，如無則設定0跳過
                    SetPos(currentDialogData.value0, pos_0);
                    SetPos(currentDialogData.value1, pos_1);
                    SetPos(currentDialogData.value2, pos_2);
                    SetPos(currentDialogData.value3, pos_3);
                    SetPos(currentDialogData.value4, pos_4);

                    State_Next();
                    break;
                }

            case FIELD_SET_ORDER: { // 設定遮蔽層級(value0~4)，如無則設定0跳過
                    // This type only logs an error and moves on to the next row.
                    Debug.LogError("SET_ORDER功能無作用");

                    State_Next();
                    break;
                }
            case FIELD_SET_SPRITE: { // 變更圖片座標(路徑、座標、顏色)，如無則設定0跳過
                    // Columns are the image name, "x,y" position, "r,g,b,a" color and sorting
                    // order; each may be "0" to skip it.
                    SetSprite(currentDialogData.value0, currentDialogData.value1, currentDialogData.value2, currentDialogData.value3);

                    State_Next();
                    break;
                }
            case FIELD_MOVE_POS: { // 移動圖片至座標
                    // value0 names the image, value1 is "x,y" and value2 the seconds; the next row
                    // starts after the same seconds as the tween, so they finish together.
                    float moveTime = float.Parse(currentDialogData.value2, CultureInfo.InvariantCulture);
                    MoveSpritePos(currentDialogData.value0, currentDialogData.value1, moveTime);

                    Timing.RunCoroutine(WaitSecAndGotoNextState(moveTime));
                    break;
                }

            // A literal backslash-n in the data becomes a line break. A row with an empty name and
            // message shows nothing and advances at once. Otherwise value2 names the speaker's
            // image, value3 holds one or two comma-separated states played around value5, and
            // value4 is played when typing ends; the click that advances is awaited by
            // WaitShowText.
            case FIELD_SHOW_TEXT: { // 顯示對話
                    text_name.text = currentDialogData.value0;
                    text_message.text = currentDialogData.value1.Replace("\\n", "\n");
                    if (string.IsNullOrEmpty(currentDialogData.value0) && string.IsNullOrEmpty(currentDialogData.value1)) {
                        State_Next();
                    } else {
                        // With "A,B" the speaker plays A, then value5, then B; a third piece in
                        // value3 is not played.
                        string[] splitName = currentDialogData.value3.Split(',');
                        ShowTextAnim(splitName[0], currentDialogData.value2);
                        ShowTextAnim(currentDialogData.value5, currentDialogData.value2);
                        if (splitName.Length == 2) {
                            ShowTextAnim(splitName[1], currentDialogData.value2);
                        }
                        ShowTextSetGrey(currentDialogData.value2);
                        SetSpeakingOrder(currentDialogData.value2);
                        zalvanoTypewriterEffect = text_message.GetComponent<ZalvanoTypewriterEffect>();
                        zalvanoTypewriterEffect.StartEffect(OnTypewriterEffectEnd);
                        Timing.RunCoroutine(WaitShowText());
                    }
                    break;
                }
            // Works like SHOW_TEXT, except that ShowTextSetGrey passes false for tweenColor.
            case FIELD_SHOW_TEXT_2: { // 顯示對話
                    text_name.text = currentDialogData.value0;
                    text_message.text = currentDialogData.value1.Replace("\\n", "\n");
                    if (string.IsNullOrEmpty(currentDialogData.value0) && string.IsNullOrEmpty(currentDialogData.value1)) {
                        State_Next();
                    } else {
                        string[] splitName = currentDialogData.value3.Split(',');
                        ShowTextAnim(splitName[0], currentDialogData.value2);
                        ShowTextAnim(currentDialogData.value5, currentDialogData.value2);
                        if (splitName.Length == 2) {
                            ShowTextAnim(splitName[1], currentDialogData.value2);
                        }
                        ShowTextSetGrey(currentDialogData.value2, false);
                        SetSpeakingOrder(currentDialogData.value2);
                        zalvanoTypewriterEffect = text_message.GetComponent<ZalvanoTypewriterEffect>();
                        zalvanoTypewriterEffect.StartEffect(OnTypewriterEffectEnd);
                        Timing.RunCoroutine(WaitShowText());
                    }
                    break;
                }
            case FIELD_FADE_OUT: { // 淡出對話
                    // The step waits for the longest of the five slot fades; "0.5", "0", "1.2",
                    // "0", "0" gives 1.2 seconds, and all "0" advances after 0 seconds.
                    float maxFadeTime = 0f;
                    float fadeOut0 = FadeOut(currentDialogData.value0, pos_0);
                    float fadeOut1 = FadeOut(currentDialogData.value1, pos_1);
                    float fadeOut2 = FadeOut(currentDialogData.value2, pos_2);
                    float fadeOut3 = FadeOut(currentDialogData.value3, pos_3);
                    float fadeOut4 = FadeOut(currentDialogData.value4, pos_4);
                    maxFadeTime = fadeOut0 > maxFadeTime ? fadeOut0 : maxFadeTime;
                    maxFadeTime = fadeOut1 > maxFadeTime ? fadeOut1 : maxFadeTime;
                    maxFadeTime = fadeOut2 > maxFadeTime ? fadeOut2 : maxFadeTime;
                    maxFadeTime = fadeOut3 > maxFadeTime ? fadeOut3 : maxFadeTime;
                    maxFadeTime = fadeOut4 > maxFadeTime ? fadeOut4 : maxFadeTime;

                    Timing.RunCoroutine(WaitSecAndGotoNextState(maxFadeTime));
                    break;
                }
            case FIELD_FADE_IN: { // 淡入對話
                    float maxFadeTime = 0f;
                    // Each column is "t" or "t,state0,state1" for its slot; the longest t decides
                    // the wait, as in FADE_OUT.
                    float fadeIn0 = FadeIn(currentDialogData.value0, pos_0);
                    float fadeIn1 = FadeIn(currentDialogData.value1, pos_1);
                    float fadeIn2 = FadeIn(currentDialogData.value2, pos_2);
                    float fadeIn3 = FadeIn(currentDialogData.value3, pos_3);
                    float fadeIn4 = FadeIn(currentDialogData.value4, pos_4);
                    maxFadeTime = fadeIn0 > maxFadeTime ? fadeIn0 : maxFadeTime;
                    maxFadeTime = fadeIn1 > maxFadeTime ? fadeIn1 : maxFadeTime;
                    maxFadeTime = fadeIn2 > maxFadeTime ? fadeIn2 : maxFadeTime;
                    maxFadeTime = fadeIn3 > maxFadeTime ? fadeIn3 : maxFadeTime;
                    maxFadeTime = fadeIn4 > maxFadeTime ? fadeIn4 : maxFadeTime;

                    Timing.RunCoroutine(WaitSecAndGotoNextState(maxFadeTime));
                    break;
                }
            case FIELD_LOAD_BG: { // 載入場景底圖(預設底圖)
                    // Only the first DynamicBackground under sprite_bg is checked. When its name
                    // matches value0 it is reused: the component is disabled, the object moved to
                    // last sibling and optionally faded in. Otherwise "BattleBG/" plus value0 is
                    // loaded; in both paths value1 is the fade seconds, and 0 or less shows it at
                    // once.
                    DynamicBackground dynamicBg = sprite_bg.GetComponentInChildren<DynamicBackground>();
                    if (dynamicBg != null && dynamicBg.gameObject.name == currentDialogData.value0) { // 切換底圖
                        dynamicBg.enabled = false;
                        dynamicBg.transform.SetAsLastSibling();

                        fadeTime = float.Parse(currentDialogData.value1, CultureInfo.InvariantCulture);
                        if (fadeTime > 0) { // 底圖淡入
                            RectTransform[] rects = dynamicBg.GetComponentsInChildren<RectTransform>();
                            for (int i = 0; i < rects.Length; i++) {
                                Image image = rects[i].GetComponent<Image>();
                                if (image != null) {
                                    Color fadeImage = image.color;
                                    image.color = new Color(fadeImage.r, fadeImage.g, fadeImage.b, 0f);
                                    LeanTween.alpha(rects[i], 1f, fadeTime);
                                }
                            }
                        }
                        Timing.RunCoroutine(WaitSecAndGotoNextState(fadeTime));
                    } else { // 初始底圖/使用特效表演切回初始底圖
                        string bgBundlePrefabName = "BattleBG/" + currentDialogData.value0;
                        ResourceManager.instance.LoadGameObject<Transform>(bgBundlePrefabName, (bg) => {
                            listLoadedBundlePrefabName.Add(bgBundlePrefabName);

                            // The loaded background takes sprite_bg's layer for every object under
                            // it, and SetBackgroundZAxis then restacks the z of all background
                            // images.
                            bg.transform.SetParent(sprite_bg.transform, false);
                            bg.name = currentDialogData.value0;
                            ZalvanoUtility.SetAllGameObjectLayer(bg.gameObject, sprite_bg.layer);
                            SetBackgroundZAxis(sprite_bg);
                            fadeTime = float.Parse(currentDialogData.value1, CultureInfo.InvariantCulture);
                            if (fadeTime > 0) { // 底圖淡入
                                RectTransform[] rects = bg.GetComponentsInChildren<RectTransform>();
                                for (int i = 0; i < rects.Length; i++) {
                                    Image image = rects[i].GetComponent<Image>();
                                    if (image != null) {
                                        Color fadeImage = image.color;
                                        image.color = new Color(fadeImage.r, fadeImage.g, fadeImage.b, 0f);
                                        LeanTween.alpha(rects[i], 1f, fadeTime);
                                    }
                                }
                            }
                            Timing.RunCoroutine(WaitSecAndGotoNextState(fadeTime));
                        });
                    }

                    break;
                }
            case FIELD_FADEOUT_BG: { // 底圖淡出(秒數)
                    // With a positive value0 every Image under sprite_bg tweens to alpha 0;
                    // otherwise each is set at once to transparent white, which also replaces its
                    // RGB.
                    fadeTime = float.Parse(currentDialogData.value0, CultureInfo.InvariantCulture);

                    if (fadeTime > 0) { // 底圖淡出
                        Image[] images = sprite_bg.GetComponentsInChildren<Image>();
                        for (int i = 0; i < images.Length; i++) {
                            LeanTween.alpha(images[i].GetComponent<RectTransform>(), 0f, fadeTime);
                        }
                    } else {
                        Image[] images = sprite_bg.GetComponentsInChildren<Image>();
                        for (int i = 0; i < images.Length; i++) {
                            images[i].color = new Color(1f, 1f, 1f, 0f);
                        }
                    }

                    Timing.RunCoroutine(WaitSecAndGotoNextState(fadeTime));
                    break;
                }
            case FIELD_MOVE_DIALOG_UI: { // 對話框淡出/浮現
                    // value1 is either a move duration, -1 for a 0.3 s fade-in or -2 for a 0.3 s
                    // fade-out; the fade cases advance from the tween's complete callback. MovePos
                    // runs first in every case, and value0 "0" skips the move.
                    float moveTime = float.Parse(currentDialogData.value1, CultureInfo.InvariantCulture);

                    MovePos(currentDialogData.value0, moveTime, image_messagebox.gameObject);

                    if (moveTime == -1) { // 淡入
                        image_messagebox.alpha = 0f;
                        LeanTween.alphaCanvas(image_messagebox, 1f, 0.3f).setOnComplete(State_Next);
                    } else if (moveTime == -2) { // 淡出
                        image_messagebox.alpha = 1f;
                        LeanTween.alphaCanvas(image_messagebox, 0f, 0.3f).setOnComplete(State_Next);
                    } else { // 移動
                        image_messagebox.alpha = 1f;
                        Timing.RunCoroutine(WaitSecAndGotoNextState(moveTime));
                    }

                    break;
                }
            case FIELD_SET_ANIM: { // 角色動畫
                    // value0 names a character image; value1 and value2 are comma-separated state
                    // lists played in that order on its slot, and the next row follows after a
                    // fixed 0.35 s.
                    SetAnim(currentDialogData.value0, currentDialogData.value1, currentDialogData.value2);

                    Timing.RunCoroutine(WaitSecAndGotoNextState(0.35f));
                    break;
                }
            case FIELD_WAIT_SECOND: { // 停頓
                    Timing.RunCoroutine(WaitSecAndGotoNextState(float.Parse(currentDialogData.value0, CultureInfo.InvariantCulture)));
                    break;
                }
            case FIELD_SET_GREY: { // 設定淡化色彩
                    // Each column is a grey level for its slot, or "0" to skip; tweenColor is
                    // false here, unlike the default used when text is shown.
                    SetGrey(currentDialogData.value0, pos_0, false);
                    SetGrey(currentDialogData.value1, pos_1, false);
                    SetGrey(currentDialogData.value2, pos_2, false);
                    SetGrey(currentDialogData.value3, pos_3, false);
                    SetGrey(currentDialogData.value4, pos_4, false);
                    State_Next();
                    break;
                }
            case FIELD_SET_BGM: { // 設定對話框Bgm
                    // Only the first SET_BGM of a dialog saves the track playing before it, so
                    // after several changes REVERT_BGM and EndDialog still return to the
                    // pre-dialog track.
                    if (tmpBgmName == null) {
                        tmpBgmName = SoundManager.instance.CurrentPlayingBGM;
                    }
                    SoundManager.instance.PlayBgm(currentDialogData.value0, float.Parse(currentDialogData.value1, CultureInfo.InvariantCulture), true);
                    State_Next();
                    break;
                }
            case FIELD_REVERT_BGM: { // 回復為原本對話BGM
                    SoundManager.instance.PlayBgm(tmpBgmName, float.Parse(currentDialogData.value0, CultureInfo.InvariantCulture), true);
                    tmpBgmName = null;
                    State_Next();
                    break;
                }
            case FIELD_SHAKE_CAMERA: { // 鏡頭震動
                    // value0 is the shake radius and value1 the seconds; the shake and the wait
                    // run side by side for the same time.
                    Timing.RunCoroutine(StartShakeCamera(float.Parse(currentDialogData.value0, CultureInfo.InvariantCulture), float.Parse(currentDialogData.value1, CultureInfo.InvariantCulture)));
                    Timing.RunCoroutine(WaitSecAndGotoNextState(float.Parse(currentDialogData.value1, CultureInfo.InvariantCulture)));
                    break;
                }

            case FIELD_PLAY_SOUNDFX: { // 播放音效
                    SoundManager.instance.PlaySound(currentDialogData.value0);
                    State_Next();
                    break;
                }

            case FIELD_SHOW_EFFECT: { // 播放特效
                    // Loads "Dialog/" plus value0, parents it under cameraTachieEffect at the
                    // "x,y,z" in value1 and advances as soon as it is placed; its key is unloaded
                    // by EndDialog.
                    string effectBundlePrefabName = "Dialog/" + currentDialogData.value0;
                    ResourceManager.instance.LoadGameObject<Transform>(effectBundlePrefabName, (trans) => {
                        listLoadedBundlePrefabName.Add(effectBundlePrefabName);

                        trans.SetParent(cameraTachieEffect, false);
                        string[] splitPos = currentDialogData.value1.Split(',');
                        trans.localPosition = new Vector3(float.Parse(splitPos[0], CultureInfo.InvariantCulture), float.Parse(splitPos[1], CultureInfo.InvariantCulture), float.Parse(splitPos[2], CultureInfo.InvariantCulture));

                        State_Next();
                    });
                    break;
                }

            case FIELD_SHOW_TEXT_CG: { // 顯示類型B對話
                    CanvasGroup canvasGroup = messageboxTypeB.GetComponent<CanvasGroup>();
                    // When the box is not fully visible, any tween on it is cancelled and it fades
                    // from 0 to 1 in 0.3 s; when it is already at 1 there is no fade, so
                    // consecutive rows do not flicker.
                    if (canvasGroup.alpha != 1f) {
                        LeanTween.cancel(messageboxTypeB, true);
                        canvasGroup.alpha = 0f;
                        LeanTween.alphaCanvas(canvasGroup, 1f, 0.3f);
                    }
                    messageboxTypeB.SetActive(true);

                    textNameTypeB.text = currentDialogData.value0;
                    textMessageTypeB.text = currentDialogData.value1.Replace("\\n", "\n");

                    if (string.IsNullOrEmpty(currentDialogData.value0) && string.IsNullOrEmpty(currentDialogData.value1)) {
                        State_Next();
                    } else {
                        zalvanoTypewriterEffect = textMessageTypeB.GetComponent<ZalvanoTypewriterEffect>();
                        // This box's typewriter ends in OnFinishTypewritingEffect, which only
                        // clears the typing flag and plays no end animation.
                        zalvanoTypewriterEffect.StartEffect(OnFinishTypewritingEffect);
                        Timing.RunCoroutine(WaitShowText());
                    }
                    break;
                }

            case FIELD_HIDE_TEXT_CG: { // 隱藏類型B對話
                    messageboxTypeB.SetActive(false);
                    State_Next();
                    break;
                }

            case FIELD_SET_TEXT_CG: { // 設定類型B對話(名稱、訊息)
                    textNameTypeB.text = currentDialogData.value0;
                    textMessageTypeB.text = currentDialogData.value1.Replace("\\n", "\n");
                    State_Next();
                    break;
                }

            case FIELD_SHOW_TEXT_BLACK: { // 顯示類型C對話
                    // Same fade rule as the type B box; this type has no empty-text check and
                    // always waits for a click.
                    CanvasGroup canvasGroup = messageboxTypeC.GetComponent<CanvasGroup>();
                    if (canvasGroup.alpha != 1f) {
                        LeanTween.cancel(messageboxTypeC, true);
                        canvasGroup.alpha = 0f;
                        LeanTween.alphaCanvas(canvasGroup, 1f, 0.3f);
                    }
                    messageboxTypeC.SetActive(true);

                    textNameTypeC.text = currentDialogData.value0;
                    textMessageTypeC.text = currentDialogData.value1.Replace("\\n", "\n");
                    zalvanoTypewriterEffect = textMessageTypeC.GetComponent<ZalvanoTypewriterEffect>();
                    zalvanoTypewriterEffect.StartEffect(OnFinishTypewritingEffect);
                    Timing.RunCoroutine(WaitShowText());
                    break;
                }

            case FIELD_HIDE_TEXT_BLACK: { // 隱藏類型C對話
                    messageboxTypeC.SetActive(false);
                    State_Next();
                    break;
                }

            case FIELD_SET_TEXT_BLACK: { // 設定類型C對話(名稱、訊息)
                    textNameTypeC.text = currentDialogData.value0;
                    textMessageTypeC.text = currentDialogData.value1.Replace("\\n", "\n");
                    State_Next();
                    break;
                }

            case FIELD_FADE_IN_OUT_BLACK: { // 淡入淡出黑色背景(淡入/淡出，秒數)
                    blockerCenter.gameObject.SetActive(true);
                    // value0 is parsed by bool.Parse, so "True" or "False" in any letter case;
                    // true fades from clear to opaque black and leaves the blocker on, false fades
                    // to clear and hides it on completion. value1 is the seconds.
                    if (bool.Parse(currentDialogData.value0)) { // 淡入
                        blockerCenter.color = new Color(0, 0, 0, 0);
                        LeanTween.alpha(blockerCenter.rectTransform, 1f, float.Parse(currentDialogData.value1, CultureInfo.InvariantCulture)).setOnComplete(OnCompleteAlpha_0);
                    } else {
                        blockerCenter.color = new Color(0, 0, 0, 1);
                        LeanTween.alpha(blockerCenter.rectTransform, 0f, float.Parse(currentDialogData.value1, CultureInfo.InvariantCulture)).setOnComplete(OnCompleteAlpha_1);
                    }
                    break;
                }

            case FIELD_FADE_IN_OUT_WHITE: { // 淡入淡出白色背景(淡入/淡出，秒數)
                    blockerCenter.gameObject.SetActive(true);
                    // Same as the black variant, but with white.
                    if (bool.Parse(currentDialogData.value0)) { // 淡入
                        blockerCenter.color = new Color(1, 1, 1, 0);
                        LeanTween.alpha(blockerCenter.rectTransform, 1f, float.Parse(currentDialogData.value1, CultureInfo.InvariantCulture)).setOnComplete(OnCompleteAlpha_0);
                    } else {
                        blockerCenter.color = new Color(1, 1, 1, 1);
                        LeanTween.alpha(blockerCenter.rectTransform, 0f, float.Parse(currentDialogData.value1, CultureInfo.InvariantCulture)).setOnComplete(OnCompleteAlpha_1);
                    }
                    break;
                }

            case FIELD_FADEOUT_DIALOG: { // 淡出整個對話框底圖與對話框
                    // Every object image under pos_sprite is destroyed first, then this object's
                    // CanvasGroup fades to 0 over value0 seconds, and the next row starts when
                    // that fade completes.
                    Image[] images = pos_sprite.GetComponentsInChildren<Image>();
                    for (int i = 0; i < images.Length; i++) {
                        Destroy(images[i].gameObject);
                    }
                    LeanTween.alphaCanvas(GetComponent<CanvasGroup>(), 0f, float.Parse(currentDialogData.value0, CultureInfo.InvariantCulture)).setOnComplete(OnCompleteFadeoutDialog);
                    break;
                }

            case FIELD_ED_STAFF_ROLL: { // 播放ED STAFF
                    // The next row waits for the roll's RollingTime, counted from when Setup has
                    // run on the opened UI.
                    UIManager.instance.OpenUI<EdStaffRollUI>("UI/ui_ed_staff_roll", (ui) => {
                        ui.Setup();
                        Timing.RunCoroutine(WaitSecAndGotoNextState(ui.RollingTime));
                    }, UIManager.TransferEffect.FADE);
                    break;
                }
            default: {
                    Debug.LogError("State_Next: data.type error=" + currentDialogData.type);
                    break;
                }
        }
    }

    /// <summary>
    /// Sets each image's z to count minus its index; three images get z 3, 2 and 1, so earlier
    /// images in hierarchy order get larger z.
    /// </summary>
    private void SetBackgroundZAxis(GameObject spriteBg) {
        Image[] images = spriteBg.GetComponentsInChildren<Image>();
        for (int i = 0, imageLen = images.Length; i < imageLen; i++) {
            Vector3 pos = images[i].transform.localPosition;
            images[i].transform.localPosition = new Vector3(pos.x, pos.y, imageLen - i);
        }
    }

    /// <summary>
    /// Complete callback for FADEOUT_DIALOG's fade; only advances.
    /// </summary>
    private void OnCompleteFadeoutDialog() {
        State_Next();
    }

    /// <summary>
    /// End-of-typing callback for the type B and C boxes; clearing the flag lets the next click
    /// advance.
    /// </summary>
    private void OnFinishTypewritingEffect() {
        isTypewriterEffect = false;
    }

    /// <summary>
    /// Complete callback for fade-in of the blocker, which stays shown.
    /// </summary>
    private void OnCompleteAlpha_0() {
        State_Next();
    }

    /// <summary>
    /// Complete callback for fade-out of the blocker; it is hidden before the next row runs.
    /// </summary>
    private void OnCompleteAlpha_1() {
        blockerCenter.gameObject.SetActive(false);
        State_Next();
    }

    #endregion

    /// <summary>
    /// Each frame sets the camera's local position to a random point within a circle of radius
    /// shakeAmount, with z 0, and counts shakeTime down by the frame time; afterwards the camera
    /// returns to local zero rather than to where it was.
    /// </summary>
    IEnumerator<float> StartShakeCamera(float shakeAmount, float shakeTime) {
        while (shakeTime > 0) {
            Vector2 randPos = Random.insideUnitCircle * shakeAmount;
            cameraTachie.transform.localPosition = randPos;
            shakeTime -= Time.deltaTime;
            yield return Timing.WaitForOneFrame;
        }
        cameraTachie.transform.localPosition = Vector3.zero;
    }

    /// <summary>
    /// Loads "Tachie/" plus the name, instantiates it into the slot with the slot's layer on the
    /// root only, and names it so later Find calls match; both branches raise totalSetSpriteCount
    /// exactly once.
    /// </summary>
    private void LoadImage(string spriteName, GameObject pos) {
        if (spriteName != FIELD_NONE) {
            string imageBundlePrefabName = "Tachie/" + spriteName;
            ResourceManager.instance.Load(imageBundlePrefabName, (prefab) => {
                listLoadedBundlePrefabName.Add(imageBundlePrefabName);

                GameObject objTachie = Instantiate(prefab) as GameObject;
                objTachie.name = spriteName;
                objTachie.transform.SetParent(pos.transform, false);
                objTachie.layer = pos.layer;

                totalSetSpriteCount++;
            });
        } else {
            totalSetSpriteCount++;
        }
    }

    /// <summary>
    /// Polls once per frame; if a load never calls back, the count never reaches 5 and the dialog
    /// stays on this row.
    /// </summary>
    private IEnumerator<float> WaitSetSpriteAndGotoNextState() {
        while (totalSetSpriteCount < 5) {
            yield return Timing.WaitForOneFrame;
        }
        State_Next();
    }

    /// <summary>
    /// Fades only an image found under pos_sprite; after the fade delay UnloadSprite searches all
    /// containers for the name again before destroying.
    /// </summary>
    private IEnumerator<float> StartUnloadSprite(string spriteName, string fadeTime) {
        float fadeDelay = FadeOutImage(fadeTime, pos_sprite.transform.Find(spriteName).gameObject);
        yield return Timing.WaitForSeconds(fadeDelay);

        UnloadSprite(spriteName);

        State_Next();
    }

    /// <summary>
    /// Searches pos_sprite, then slots 0 to 4, and destroys only the first match; Transform.Find
    /// with a plain name looks at direct children only, and a name found nowhere does nothing.
    /// </summary>
    private void UnloadSprite(string spriteName) {
        Transform spriteTrans = pos_sprite.transform.Find(spriteName);
        if (spriteTrans != null) {
            Destroy(spriteTrans.gameObject);
            return;
        }
        spriteTrans = pos_0.transform.Find(spriteName);
        if (spriteTrans != null) {
            Destroy(spriteTrans.gameObject);
            return;
        }
        spriteTrans = pos_1.transform.Find(spriteName);
        if (spriteTrans != null) {
            Destroy(spriteTrans.gameObject);
            return;
        }
        spriteTrans = pos_2.transform.Find(spriteName);
        if (spriteTrans != null) {
            Destroy(spriteTrans.gameObject);
            return;
        }
        spriteTrans = pos_3.transform.Find(spriteName);
        if (spriteTrans != null) {
            Destroy(spriteTrans.gameObject);
            return;
        }
        spriteTrans = pos_4.transform.Find(spriteName);
        if (spriteTrans != null) {
            Destroy(spriteTrans.gameObject);
            return;
        }
    }

    /// <summary>
    /// Finds the container that holds the named image and applies position, order and color to that
    /// whole container, not just to the matching child.
    /// </summary>
    private void SetSprite(string spriteName, string posValue, string colorValue, string orderValue) {
        GameObject spriteObj = pos_sprite.transform.Find(spriteName)?.gameObject;
        if (spriteObj != null) {
            SetPos(posValue, pos_sprite);
            SetSpriteOrder(orderValue, pos_sprite);
            SetColor(colorValue, pos_sprite);
            return;
        }
        spriteObj = pos_0.transform.Find(spriteName)?.gameObject;
        if (spriteObj != null) {
            SetPos(posValue, pos_0);
            SetSpriteOrder(orderValue, pos_0);
            SetColor(colorValue, pos_0);
            return;
        }
        spriteObj = pos_1.transform.Find(spriteName)?.gameObject;
        if (spriteObj != null) {
            SetPos(posValue, pos_1);
            SetSpriteOrder(orderValue, pos_1);
            SetColor(colorValue, pos_1);
            return;
        }
        spriteObj = pos_2.transform.Find(spriteName)?.gameObject;
        if (spriteObj != null) {
            SetPos(posValue, pos_2);
            SetSpriteOrder(orderValue, pos_2);
            SetColor(colorValue, pos_2);
            return;
        }
        spriteObj = pos_3.transform.Find(spriteName)?.gameObject;
        if (spriteObj != null) {
            SetPos(posValue, pos_3);
            SetSpriteOrder(orderValue, pos_3);
            SetColor(colorValue, pos_3);
            return;
        }
        spriteObj = pos_4.transform.Find(spriteName)?.gameObject;
        if (spriteObj != null) {
            SetPos(posValue, pos_4);
            SetSpriteOrder(orderValue, pos_4);
            SetColor(colorValue, pos_4);
            return;
        }
    }

    /// <summary>
    /// Parses "r,g,b,a" and applies it to every SpriteRenderer under the container; UI Image
    /// components are not changed.
    /// </summary>
    private void SetColor(string colorValue, GameObject pos) {
        if (colorValue != FIELD_NONE) {
            string[] splitColor = colorValue.Split(',');
            float r = float.Parse(splitColor[0], CultureInfo.InvariantCulture);
            float g = float.Parse(splitColor[1], CultureInfo.InvariantCulture);
            float b = float.Parse(splitColor[2], CultureInfo.InvariantCulture);
            float a = float.Parse(splitColor[3], CultureInfo.InvariantCulture);
            Color imageColor = new Color(r, g, b, a);
            SpriteRenderer[] images = pos.GetComponentsInChildren<SpriteRenderer>();
            for (int i = 0; i < images.Length; i++) {
                images[i].color = imageColor;
            }
        }
    }

    private void SetSpriteOrder(string sortingOrder, GameObject pos) {
        Debug.LogError("SetSpriteOrder需要修正");
        if (sortingOrder != FIELD_NONE) {
            int orderInLayer = int.Parse(sortingOrder);
            SpriteRenderer[] images = pos.GetComponentsInChildren<SpriteRenderer>();
            for (int i = 0; i < images.Length; i++) {
                images[i].sortingOrder = orderInLayer++;
            }
        }
    }

    /// <summary>
    /// Parses "x,y" and sets the container's local position with z reset to 0; extra comma parts
    /// are ignored.
    /// </summary>
    private void SetPos(string posValue, GameObject pos) {
        if (posValue != FIELD_NONE) {
            string[] splitPos = posValue.Split(',');
            float x = float.Parse(splitPos[0], CultureInfo.InvariantCulture);
            float y = float.Parse(splitPos[1], CultureInfo.InvariantCulture);
            pos.transform.localPosition = new Vector3(x, y, 0);
        }
    }

    /// <summary>
    /// Uses the same search order as UnloadSprite, then tweens the whole container that holds the
    /// name.
    /// </summary>
    private void MoveSpritePos(string spriteName, string posValue, float timeValue) {
        GameObject spriteObj = pos_sprite.transform.Find(spriteName)?.gameObject;
        if (spriteObj != null) {
            MovePos(posValue, timeValue, pos_sprite);
            return;
        }
        spriteObj = pos_0.transform.Find(spriteName)?.gameObject;
        if (spriteObj != null) {
            MovePos(posValue, timeValue, pos_0);
            return;
        }
        spriteObj = pos_1.transform.Find(spriteName)?.gameObject;
        if (spriteObj != null) {
            MovePos(posValue, timeValue, pos_1);
            return;
        }
        spriteObj = pos_2.transform.Find(spriteName)?.gameObject;
        if (spriteObj != null) {
            MovePos(posValue, timeValue, pos_2);
            return;
        }
        spriteObj = pos_3.transform.Find(spriteName)?.gameObject;
        if (spriteObj != null) {
            MovePos(posValue, timeValue, pos_3);
            return;
        }
        spriteObj = pos_4.transform.Find(spriteName)?.gameObject;
        if (spriteObj != null) {
            MovePos(posValue, timeValue, pos_4);
            return;
        }
    }

    /// <summary>
    /// Tweens the object's local position to "x,y" with z 0 over timeValue seconds; "0" leaves it
    /// in place.
    /// </summary>
    private void MovePos(string posValue, float timeValue, GameObject pos) {
        if (posValue != FIELD_NONE) {
            string[] splitPos = posValue.Split(',');
            float x = float.Parse(splitPos[0], CultureInfo.InvariantCulture);
            float y = float.Parse(splitPos[1], CultureInfo.InvariantCulture);
            LeanTween.moveLocal(pos, new Vector3(x, y, 0), timeValue);
        }
    }

    /// <summary>
    /// The column is the fade seconds. Child Images that carry an Animator are first set to opaque
    /// white and tweened to alpha 0, then tweens on the container are cancelled and its CanvasGroup
    /// fades to 0; the seconds are returned so the caller can wait, and 0 is returned for "0".
    /// </summary>
    private float FadeOut(string posValue, GameObject pos, bool fadeChildAlpha = true) {
        if (posValue != FIELD_NONE) {
            float fadeTime = float.Parse(posValue, CultureInfo.InvariantCulture);
            if (fadeChildAlpha) {
                Animator[] characters = pos.GetComponentsInChildren<Animator>();
                for (int i = 0; i < characters.Length; i++) {
                    characters[i].GetComponent<Image>().color = new Color(1, 1, 1, 1);
                    LeanTween.alpha(characters[i].transform as RectTransform, 0, fadeTime);
                }
            }
            CanvasGroup canvasGroup = pos.GetComponent<CanvasGroup>();
            // 先按流程關閉動畫
            LeanTween.cancel(pos, true);
            LeanTween.alphaCanvas(canvasGroup, 0, fadeTime);
            return fadeTime;
        } else {
            return 0;
        }
    }

    /// <summary>
    /// Fades the object's own alpha over the given seconds after cancelling its running tweens;
    /// returns those seconds, or 0 for "0".
    /// </summary>
    private float FadeOutImage(string posValue, GameObject pos) {
        if (posValue != FIELD_NONE) {
            float fadeTime = float.Parse(posValue, CultureInfo.InvariantCulture);
            RectTransform rect = pos.GetComponent<RectTransform>();
            // 先按流程關閉動畫
            LeanTween.cancel(pos, true);
            LeanTween.alpha(rect, 0, fadeTime);
            return fadeTime;
        } else {
            return 0;
        }
    }

    /// <summary>
    /// Accepts "t" or "t,state0,state1"; with three parts both states are played before fading.
    /// Animated child Images start at alpha 0.15 rather than 0, then both they and the container's
    /// CanvasGroup fade to 1 over t seconds, and t is returned.
    /// </summary>
    private float FadeIn(string posValue, GameObject pos, bool fadeChildAlpha = true) {
        if (posValue != FIELD_NONE) {
            string[] splitPos = posValue.Split(',');
            if (splitPos.Length == 3) {
                SetAnim(splitPos[1], splitPos[2], pos);
            }
            float fadeTime = float.Parse(splitPos[0], CultureInfo.InvariantCulture);
            if (fadeChildAlpha) {
                Animator[] characters = pos.GetComponentsInChildren<Animator>();
                for (int i = 0; i < characters.Length; i++) {
                    characters[i].GetComponent<Image>().color = new Color(1, 1, 1, 0.15f);
                    LeanTween.alpha(characters[i].transform as RectTransform, 1, fadeTime);
                }
            }
            CanvasGroup canvasGroup = pos.GetComponent<CanvasGroup>();
            // 先按流程關閉動畫
            LeanTween.cancel(pos, true);
            LeanTween.alphaCanvas(canvasGroup, 1, fadeTime);
            return fadeTime;
        } else {
            return 0;
        }
    }

    /// <summary>
    /// Mirror of FadeOutImage: tweens the object's alpha to 1 and returns the seconds.
    /// </summary>
    private float FadeInImage(string posValue, GameObject pos) {
        if (posValue != FIELD_NONE) {
            float fadeTime = float.Parse(posValue, CultureInfo.InvariantCulture);
            RectTransform rect = pos.GetComponent<RectTransform>();
            // 先按流程關閉動畫
            LeanTween.cancel(pos, true);
            LeanTween.alpha(rect, 1, fadeTime);
            return fadeTime;
        } else {
            return 0;
        }
    }

    /// <summary>
    /// Passes the parsed level to the first CharacterTachieController in the slot; a slot without
    /// one, or "0", is left alone.
    /// </summary>
    private void SetGrey(string posValue, GameObject pos, bool tweenColor = true) {
        if (posValue != FIELD_NONE) {
            CharacterTachieController tachie = pos.GetComponentInChildren<CharacterTachieController>();
            if (tachie != null) {
                tachie.SetGrey(float.Parse(posValue, CultureInfo.InvariantCulture), tweenColor);
            }
        }
    }

    /// <summary>
    /// Looks only in the five character slots, not pos_sprite; the first slot holding value0 plays
    /// the value1 list and then the value2 list.
    /// </summary>
    private void SetAnim(string value0, string value1, string value2) {
        if (pos_0.transform.Find(value0) != null) {
            SetAnim(value1, pos_0);
            SetAnim(value2, pos_0);
        } else if (pos_1.transform.Find(value0) != null) {
            SetAnim(value1, pos_1);
            SetAnim(value2, pos_1);
        } else if (pos_2.transform.Find(value0) != null) {
            SetAnim(value1, pos_2);
            SetAnim(value2, pos_2);
        } else if (pos_3.transform.Find(value0) != null) {
            SetAnim(value1, pos_3);
            SetAnim(value2, pos_3);
        } else if (pos_4.transform.Find(value0) != null) {
            SetAnim(value1, pos_4);
            SetAnim(value2, pos_4);
        }
    }

    /// <summary>
    /// Plays each comma-separated state in order on the slot's first CharacterTachieController; "0"
    /// or a slot without one does nothing.
    /// </summary>
    private void SetAnim(string posValue, GameObject pos) {
        if (posValue != FIELD_NONE) {
            CharacterTachieController tachie = pos.GetComponentInChildren<CharacterTachieController>();
            if (tachie != null) {
                string[] splitAnim = posValue.Split(',');
                for (int i = 0; i < splitAnim.Length; i++) {
                    tachie.SetAnimatorState(splitAnim[i]);
                }
            }
        }
    }

    /// <summary>
    /// Plays exactly two states with no "0" check; used by FadeIn when the value has three parts.
    /// </summary>
    private void SetAnim(string animState0, string animState1, GameObject pos) {
        CharacterTachieController tachie = pos.GetComponentInChildren<CharacterTachieController>();
        if (tachie != null) {
            tachie.SetAnimatorState(animState0);
            tachie.SetAnimatorState(animState1);
        }
    }

    /// <summary>
    /// Shared delay for timed steps; the next row starts after waitTime seconds.
    /// </summary>
    private IEnumerator<float> WaitSecAndGotoNextState(float waitTime) {
        yield return Timing.WaitForSeconds(waitTime);
        State_Next();
    }

    /// <summary>
    /// Plays the state on the first slot whose direct children include the speaker's name; the
    /// other slots are untouched, and no match does nothing.
    /// </summary>
    private void ShowTextAnim(string animState, string spriteName) {
        if (pos_0.transform.Find(spriteName) != null) {
            SetAnim(animState, pos_0);
        } else if (pos_1.transform.Find(spriteName) != null) {
            SetAnim(animState, pos_1);
        } else if (pos_2.transform.Find(spriteName) != null) {
            SetAnim(animState, pos_2);
        } else if (pos_3.transform.Find(spriteName) != null) {
            SetAnim(animState, pos_3);
        } else if (pos_4.transform.Find(spriteName) != null) {
            SetAnim(animState, pos_4);
        }
    }
    /// <summary>
    /// A slot holding the speaker moves to last sibling, drawn on top in UI order, and every other
    /// slot moves to first. Slots are handled 0 to 4, so with the speaker in pos_2 the order ends
    /// as pos_4, pos_3, pos_1, pos_0, any other siblings, then pos_2.
    /// </summary>
    private void SetSpeakingOrder(string spriteName) {
        if (pos_0.transform.Find(spriteName) == null) {
            pos_0.transform.SetAsFirstSibling();
        } else {
            pos_0.transform.SetAsLastSibling();
        }
        if (pos_1.transform.Find(spriteName) == null) {
            pos_1.transform.SetAsFirstSibling();
        } else {
            pos_1.transform.SetAsLastSibling();
        }
        if (pos_2.transform.Find(spriteName) == null) {
            pos_2.transform.SetAsFirstSibling();
        } else {
            pos_2.transform.SetAsLastSibling();
        }
        if (pos_3.transform.Find(spriteName) == null) {
            pos_3.transform.SetAsFirstSibling();
        } else {
            pos_3.transform.SetAsLastSibling();
        }
        if (pos_4.transform.Find(spriteName) == null) {
            pos_4.transform.SetAsFirstSibling();
        } else {
            pos_4.transform.SetAsLastSibling();
        }
    }

    /// <summary>
    /// The slot holding the speaker gets level 1 and every other slot 0.75; "0" as the speaker
    /// skips the step.
    /// </summary>
    private void ShowTextSetGrey(string posValue, bool tweenColor = true) {
        if (posValue == FIELD_NONE) {
            return;
        }
        if (pos_0.transform.Find(posValue) == null) {
            SetGrey("0.75", pos_0, tweenColor);
        } else {
            SetGrey("1", pos_0, tweenColor);
        }
        if (pos_1.transform.Find(posValue) == null) {
            SetGrey("0.75", pos_1, tweenColor);
        } else {
            SetGrey("1", pos_1, tweenColor);
        }
        if (pos_2.transform.Find(posValue) == null) {
            SetGrey("0.75", pos_2, tweenColor);
        } else {
            SetGrey("1", pos_2, tweenColor);
        }
        if (pos_3.transform.Find(posValue) == null) {
            SetGrey("0.75", pos_3, tweenColor);
        } else {
            SetGrey("1", pos_3, tweenColor);
        }
        if (pos_4.transform.Find(posValue) == null) {
            SetGrey("0.75", pos_4, tweenColor);
        } else {
            SetGrey("1", pos_4, tweenColor);
        }
    }

    private float mousePressDeltaTime;
    private bool isMousePress;
    private bool isMouseClick;
    /// <summary>
    /// True while text is typing; a click then completes the text instead of advancing.
    /// </summary>
    private bool isTypewriterEffect;
    /// <summary>
    /// Clears isMouseClick so a click from the previous line does not carry over, then polls each
    /// frame until OnClickDialogButton sets it; the first click during typing completes the text
    /// and a later one advances.
    /// </summary>
    private IEnumerator<float> WaitShowText() {
        isTypewriterEffect = true;
        isMouseClick = false;
        while (!isMouseClick) {
            yield return Timing.WaitForOneFrame;
        }
        State_Next();
    }

    /// <summary>
    /// Wired to the dialog area: while typing it completes the current typewriter, otherwise it
    /// lets WaitShowText advance.
    /// </summary>
    public void OnClickDialogButton() {
        Debug.Log("OnClickDialogButton");
        if (isTypewriterEffect) {
            zalvanoTypewriterEffect.FinishEffect();
        } else {
            isMouseClick = true;
        }
    }

    /// <summary>
    /// Toggles the log and skip buttons together.
    /// </summary>
    public void OnClickMenuBtn() {
        btnLog.SetActive(!btnLog.activeSelf);
        btnSkip.SetActive(!btnSkip.activeSelf);
    }

    /// <summary>
    /// Rebuilding is not needed here; because the step is already 0 or more, SetupLog only updates
    /// which entry is current and scrolls to the bottom.
    /// </summary>
    public void OnClickLogBtn() {
        imageLogBg.SetActive(!imageLogBg.activeSelf);
        if (imageLogBg.activeSelf) {
            SetupLog();
        }
    }

    /// <summary>
    /// Setting the step to Count makes the next State_Next end the dialog; while text is still
    /// typing, this call only completes the text, and the end follows the next click.
    /// </summary>
    public void OnClickSkipBtn() {
        currentDialogCategoryStep = currentDialogCategory.Count;
        OnClickDialogButton();
    }

    /// <summary>
    /// End-of-typing callback for the main box: the speaker plays the value4 states, then the flag
    /// clears so a click can advance.
    /// </summary>
    private void OnTypewriterEffectEnd() {
        ShowTextAnim(currentDialogData.value4, currentDialogData.value2);
        isTypewriterEffect = false;
    }
    #region 對話框功能

    /// <summary>
    /// Keeps one instance: a second copy destroys itself, and the kept one survives scene loads and
    /// is renamed to a fixed name.
    /// </summary>
    private void Awake() {
        if (m_instance != null && m_instance != this) {
            Debug.LogWarning("DialogManager2 has been instantiated.");
            Destroy(this.gameObject);
            return;
        }
        DontDestroyOnLoad(this.gameObject);
        m_instance = this;
        this.gameObject.name = "DialogManager2";
    }

    #endregion
}
