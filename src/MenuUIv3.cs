/*
 * Drives the in-battle menu overlay: the crystal (SP) counter, map progress, TP and the four skill
 * buttons, boss and realm buttons, fades, and the side panels it opens and closes. Almost all
 * input arrives as EventManager events that Start registers and OnDestroy removes, and each
 * handler unpacks its positional object[] arguments with exact casts. Panels opened through
 * UIManager are tracked by GameObject fields that are null while closed, and CloseAllSubMenuUI
 * clears every panel before another opens. The crystal group's position always depends on its
 * parent and the digit count of its text, so every path that changes either ends in
 * UpdateCrystalPos.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using MovementEffects;

/// <summary>
/// Skill buttons are indexed 0 to 3 throughout; any handler that switches on an index ignores
/// values outside that range.
/// </summary>
public class MenuUIv3 : MonoBehaviour
{

    const string SOUNDFX_BTN_SOUND_OPEN  = "btn_open";
    const string SOUNDFX_BTN_SOUND_CLICK = "btn_click";
    const string L10N_MENUUI_BACK_HOME_TOP = "MENUUI_BACK_HOME_TOP";

    public Image       imageFadeinout;
    public BattleTpSlider battleTpSlider;
    public Text        textBattleMobFleetime;
    public Animator    groupCrystal;
    public Text        textCrystal;
    public Text        textMap;
    public Slider      sliderProgress;
    public Text        textProgress;
    public GameObject btnJumptoBossArea;
    public GameObject btnRetireBoss;
    public BattleSkillButton battleSkillButton_0;
    public BattleSkillButton battleSkillButton_1;
    public BattleSkillButton battleSkillButton_2;
    public BattleSkillButton battleSkillButton_3;
    public CharacterUI uiCharacter;
    public PartnerUI   uiPartner;
    public EquipUI     uiEquip;
    GameObject uiStory;
    GameObject uiBag;
    GameObject uiShop;

    public CanvasGroup uiEventTouch;
    public GameObject[] listBattleMobHpSlider;
    public Transform[] listNeedsDisable;
    public Button realmbBtn;
    public Button btnAds;
    public Button btnOfflineReward;
    public RectTransform bgBlock;
    public Button btnMap;
    public Text textLevel;
    /// <summary>
    /// The SP figure on screen; it can run ahead of the player data while drops are added one by
    /// one in OnUpdateSp, and is resynced when the event carries no argument or a home-top tween
    /// finishes.
    /// </summary>
    long   currentPlayerSp = 0;
    /// <summary>
    /// Set only by the retire-boss event outside realms, and handed to ShopUI on every shop open.
    /// </summary>
    bool   isBattleBoss = false;
    public GameObject objRealmTip;
    /// <summary>
    /// While true, tap attacks leave open panels alone; set only by the MenuUiLockCloseState event.
    /// </summary>
    bool   lockCloseState = false;

    //背景貼圖發光間距
    const float TEXTURE_SPACE = 17.5f;

    /// <summary>
    /// Animator state and trigger hashes are computed once so Play and SetTrigger avoid string
    /// lookups on each SP change.
    /// </summary>
    readonly int HASH_GROUP_CRYSTAL      = Animator.StringToHash("anim_ui_menu_group_crystal");
    readonly int HASH_GROUP_CRYSTAL_NOSP = Animator.StringToHash("anim_ui_menu_group_crystal_nosp");
    readonly int HASH_TRIGGER_NOSP       = Animator.StringToHash("trigger_nosp");
    readonly string SCENE_NAME_HOME_TOP  = "HomeTop";

    /// <summary>
    /// Local anchors of the crystal group under its two possible parents, this menu and UIManager;
    /// UpdateCrystalPos shifts x from whichever applies.
    /// </summary>
    readonly Vector3 crystalPosAtMenu    = new Vector3(0, 339, 0);
    readonly Vector3 crystalPosAtManager = new Vector3(0, 490, 0);

    private void Start()
    {
        // Activating each slider once and then deactivating it lets Unity run the Awake and
        // OnEnable of its components now, while the slider still ends up hidden.
        foreach( var slider in listBattleMobHpSlider )
        {
            // Do this no joke
            slider.SetActive(true);
            slider.SetActive(false);
        }
        // The counter starts from the saved SP, and OnCharacterLevelup is run once at the end so
        // the level label is filled before any level-up event.
        currentPlayerSp = ZalvanoPlayerData.instance.SP;
        textCrystal.text = currentPlayerSp.ToString();
        UpdateCrystalPos();
        EventManager.instance.RegisterEvent(EventManager.EventID.CharacterLevelup,       OnCharacterLevelup);
        EventManager.instance.RegisterEvent(EventManager.EventID.SetSkillRuneLock,       OnSetSkillRuneLock);
        EventManager.instance.RegisterEvent(EventManager.EventID.UpdateSkillRune,        OnUpdateSkillRune);
        EventManager.instance.RegisterEvent(EventManager.EventID.MenuUiUpdateSkillCooldown, OnSkillCooldown);
        EventManager.instance.RegisterEvent(EventManager.EventID.MenuUiUpdateTp, OnUpdateTp);
        EventManager.instance.RegisterEvent(EventManager.EventID.MenuUiUpdateSp, OnUpdateSp);
        EventManager.instance.RegisterEvent(EventManager.EventID.MenuUiStopUpdateSp, OnStopUpdateSp);
        EventManager.instance.RegisterEvent(EventManager.EventID.MenuUiEnableGroupSkillButton, OnEnableGroupSkillButton);
        EventManager.instance.RegisterEvent(EventManager.EventID.MenuUiCriSubCooldownTime, OnCriSubCooldownTime);
        EventManager.instance.RegisterEvent(EventManager.EventID.MenuUiUpdateMap, OnUpdateMap);
        EventManager.instance.RegisterEvent(EventManager.EventID.MenuUiEnableJumpToBossBtn, OnEnableJumpToBossBtn);
        EventManager.instance.RegisterEvent(EventManager.EventID.MenuUiEnableEventTouchUI, OnEnableEventTouchUI);
        EventManager.instance.RegisterEvent(EventManager.EventID.MenuUiEnableRetireBossBtn, OnMenuUiEnableRetireBossBtn);
        EventManager.instance.RegisterEvent(EventManager.EventID.BattleTapAttack, OnBattleTapAttack);
        EventManager.instance.RegisterEvent(EventManager.EventID.MenuUiFadeinoutWhite, OnFadeinoutWhite);
        EventManager.instance.RegisterEvent(EventManager.EventID.MenuUiFadeinoutBlack, OnFadeinoutBlack);
        EventManager.instance.RegisterEvent(EventManager.EventID.BattleMobFleeTime, OnBattleMobFleeTime);
        EventManager.instance.RegisterEvent(EventManager.EventID.MenuUiOpenEquipUI, OnOpenEquipUI);
        EventManager.instance.RegisterEvent(EventManager.EventID.MenuUiSetGroupCrystalUIManager, OnSetGroupCrystalUIManager);
        EventManager.instance.RegisterEvent(EventManager.EventID.OnEnableRealmBtn, OnRealmBtnEnable);
        EventManager.instance.RegisterEvent(EventManager.EventID.CanvasMenuHomeTopVer, OnSetUiOutside);
        EventManager.instance.RegisterEvent(EventManager.EventID.MenuUiUpdateMapBtn, OnUpdateMapBtn);
        EventManager.instance.RegisterEvent(EventManager.EventID.GestureInput, OnGestureInput);
        EventManager.instance.RegisterEvent(EventManager.EventID.MenuUiOpenShop, OnMenuUiOpenShop);
        EventManager.instance.RegisterEvent(EventManager.EventID.MenuUiEnableAdsBtn, OnEnableAdsBtn);
        EventManager.instance.RegisterEvent(EventManager.EventID.MenuUiEnableOfflineRewardBtn, OnEnableOfflineRewardBtn);
        EventManager.instance.RegisterEvent(EventManager.EventID.MenuUiClickEscape,OnClickEscape);
        EventManager.instance.RegisterEvent(EventManager.EventID.MenuUiCloseAllSub,OnCloseAllSub);
        EventManager.instance.RegisterEvent(EventManager.EventID.MenuUiLockCloseState, OnLockCloseState);
        EventManager.instance.RegisterEvent(EventManager.EventID.MenuUiHomeTopOfflineRewardUpdateSp, OnHomeTopUpdateSp);
        OnCharacterLevelup();
    }

    /// <summary>
    /// Each registration in Start needs its matching UnRegisterEvent here, or the singleton
    /// EventManager keeps calling handlers on a destroyed menu; add and remove handlers in pairs.
    /// </summary>
    private void OnDestroy()
    {
        EventManager.instance.UnRegisterEvent(EventManager.EventID.CharacterLevelup,       OnCharacterLevelup);
        EventManager.instance.UnRegisterEvent(EventManager.EventID.SetSkillRuneLock,       OnSetSkillRuneLock);
        EventManager.instance.UnRegisterEvent(EventManager.EventID.UpdateSkillRune,        OnUpdateSkillRune);
        EventManager.instance.UnRegisterEvent(EventManager.EventID.MenuUiUpdateSkillCooldown, OnSkillCooldown);
        EventManager.instance.UnRegisterEvent(EventManager.EventID.MenuUiUpdateTp, OnUpdateTp);
        EventManager.instance.UnRegisterEvent(EventManager.EventID.MenuUiUpdateSp, OnUpdateSp);
        EventManager.instance.UnRegisterEvent(EventManager.EventID.MenuUiStopUpdateSp, OnStopUpdateSp);
        EventManager.instance.UnRegisterEvent(EventManager.EventID.MenuUiEnableGroupSkillButton, OnEnableGroupSkillButton);
        EventManager.instance.UnRegisterEvent(EventManager.EventID.MenuUiCriSubCooldownTime, OnCriSubCooldownTime);
        EventManager.instance.UnRegisterEvent(EventManager.EventID.MenuUiUpdateMap, OnUpdateMap);
        EventManager.instance.UnRegisterEvent(EventManager.EventID.MenuUiEnableJumpToBossBtn, OnEnableJumpToBossBtn);
        EventManager.instance.UnRegisterEvent(EventManager.EventID.MenuUiEnableEventTouchUI, OnEnableEventTouchUI);
        EventManager.instance.UnRegisterEvent(EventManager.EventID.MenuUiEnableRetireBossBtn, OnMenuUiEnableRetireBossBtn);
        EventManager.instance.UnRegisterEvent(EventManager.EventID.BattleTapAttack, OnBattleTapAttack);
        EventManager.instance.UnRegisterEvent(EventManager.EventID.MenuUiFadeinoutWhite, OnFadeinoutWhite);
        EventManager.instance.UnRegisterEvent(EventManager.EventID.MenuUiFadeinoutBlack, OnFadeinoutBlack);
        EventManager.instance.UnRegisterEvent(EventManager.EventID.BattleMobFleeTime, OnBattleMobFleeTime);
        EventManager.instance.UnRegisterEvent(EventManager.EventID.MenuUiOpenEquipUI, OnOpenEquipUI);
        EventManager.instance.UnRegisterEvent(EventManager.EventID.MenuUiSetGroupCrystalUIManager, OnSetGroupCrystalUIManager);
        EventManager.instance.UnRegisterEvent(EventManager.EventID.OnEnableRealmBtn, OnRealmBtnEnable);
        EventManager.instance.UnRegisterEvent(EventManager.EventID.CanvasMenuHomeTopVer, OnSetUiOutside);
        EventManager.instance.UnRegisterEvent(EventManager.EventID.MenuUiUpdateMapBtn, OnUpdateMapBtn);
        EventManager.instance.UnRegisterEvent(EventManager.EventID.GestureInput, OnGestureInput);
        EventManager.instance.UnRegisterEvent(EventManager.EventID.MenuUiOpenShop, OnMenuUiOpenShop);
        EventManager.instance.UnRegisterEvent(EventManager.EventID.MenuUiEnableAdsBtn, OnEnableAdsBtn);
        EventManager.instance.UnRegisterEvent(EventManager.EventID.MenuUiEnableOfflineRewardBtn, OnEnableOfflineRewardBtn);
        EventManager.instance.UnRegisterEvent(EventManager.EventID.MenuUiClickEscape,OnClickEscape);
        EventManager.instance.UnRegisterEvent(EventManager.EventID.MenuUiCloseAllSub,OnCloseAllSub);
        EventManager.instance.UnRegisterEvent(EventManager.EventID.MenuUiLockCloseState, OnLockCloseState);
        EventManager.instance.UnRegisterEvent(EventManager.EventID.MenuUiHomeTopOfflineRewardUpdateSp, OnHomeTopUpdateSp);
    }

    /// <summary>
    /// The three panel components are closed directly; the three UIManager panels are closed with a
    /// fade and their fields nulled, so each toggle button next sees its panel as closed and opens
    /// it.
    /// </summary>
    void CloseAllSubMenuUI()
    {
        uiCharacter.Close();
        uiPartner.Close();
        uiEquip.Close();
        UIManager.instance.CloseUI(uiStory, null, UIManager.TransferEffect.FADE);
        uiStory = null;
        UIManager.instance.CloseUI(uiBag, null, UIManager.TransferEffect.FADE);
        uiBag = null;
        UIManager.instance.CloseUI(uiShop, null, UIManager.TransferEffect.FADE);
        uiShop = null;
    }

    /// <summary>
    /// Alpha is reset to 1 because OnClickEventTouchUI leaves it at 0 after its fade-out.
    /// </summary>
    void OnEnableEventTouchUI(params object[] args)
    {
        uiEventTouch.alpha = 1;
        uiEventTouch.gameObject.SetActive(true);
    }

    /// <summary>
    /// Expects args[0] a string and args[1] a float in 0 to 1; the label truncates, so 0.456 shows
    /// 45 percent.
    /// </summary>
    void OnUpdateMap(params object[] args)
    {
        string mapName = (string)args[0];
        float progress = (float)args[1];
        textMap.text = mapName;
        textProgress.text = string.Format("進行度{0}%", (int)(progress * 100));
        // Zero snaps the slider back, for example on a new map, instead of tweening down; any
        // other value tweens from the current slider value over 0.1 seconds through OnTweenSlider.
        if (progress == 0)
        {
            sliderProgress.value = 0;
        }
        else
        {
            LeanTween.value(sliderProgress.gameObject, OnTweenSlider, sliderProgress.value, progress, 0.1f);
        }
    }

    void OnTweenSlider(float value)
    {
        sliderProgress.value = value;
    }

    void OnEnableGroupSkillButton(params object[] args)
    {
        var interactable = (bool)args[0];
        battleSkillButton_0.SetInteractable(interactable);
        battleSkillButton_1.SetInteractable(interactable);
        battleSkillButton_2.SetInteractable(interactable);
        battleSkillButton_3.SetInteractable(interactable);
    }

    /// <summary>
    /// args[0] must be a boxed int; the same id picks the button and is passed on to it.
    /// </summary>
    void OnSetSkillRuneLock(params object[] args)
    {
        var skillId = (int)args[0];
        switch (skillId)
        {
        case 0:
            battleSkillButton_0.SetFirstSkillData(skillId);
            break;
        case 1:
            battleSkillButton_1.SetFirstSkillData(skillId);
            break;
        case 2:
            battleSkillButton_2.SetFirstSkillData(skillId);
            break;
        case 3:
            battleSkillButton_3.SetFirstSkillData(skillId);
            break;
        }
    }

    void OnUpdateSkillRune(params object[] args)
    {
        // The as cast gives null for anything other than SkillData, and reading skillid then
        // throws a NullReferenceException.
        var skillData = args[0] as SkillData;
        switch (skillData.skillid)
        {
        case 0:
            battleSkillButton_0.SetSkillData(skillData);
            break;
        case 1:
            battleSkillButton_1.SetSkillData(skillData);
            break;
        case 2:
            battleSkillButton_2.SetSkillData(skillData);
            break;
        case 3:
            battleSkillButton_3.SetSkillData(skillData);
            break;
        }
    }

    /// <summary>
    /// Starts cooldown on the button whose index is in args[0], a boxed int.
    /// </summary>
    void OnSkillCooldown(params object[] args)
    {
        switch ((int)args[0])
        {
        case 0:
            battleSkillButton_0.EnableCooldown();
            break;
        case 1:
            battleSkillButton_1.EnableCooldown();
            break;
        case 2:
            battleSkillButton_2.EnableCooldown();
            break;
        case 3:
            battleSkillButton_3.EnableCooldown();
            break;
        }
    }

    /// <summary>
    /// The same TP count goes to the slider and all four buttons so each can judge for itself
    /// whether its skill is affordable.
    /// </summary>
    void OnUpdateTp(params object[] args)
    {
        int tpCount = (int)args[0];
        battleTpSlider.SetTpCount(tpCount);
        battleSkillButton_0.SetTpCount(tpCount);
        battleSkillButton_1.SetTpCount(tpCount);
        battleSkillButton_2.SetTpCount(tpCount);
        battleSkillButton_3.SetTpCount(tpCount);
    }

    /// <summary>
    /// Index -1 turns the chain off on button 0, 0 turns it on for button 1, and 1 turns it on for
    /// button 0; other values do nothing.
    /// </summary>
    void OnEnableSkillButtonChain(params object[] args)
    {
        switch ((int)args[0])
        {
        case -1:
            battleSkillButton_0.EnableSkillChain(false);
            break;
        case 0:
            battleSkillButton_1.EnableSkillChain(true);
            break;
        case 1:
            battleSkillButton_0.EnableSkillChain(true);
            break;
        }
    }

    /// <summary>
    /// Only buttons 0 and 1 have their cooldown shortened by the float in args[0].
    /// </summary>
    void OnCriSubCooldownTime(params object[] args)
    {
        float time = (float)args[0];
        battleSkillButton_0.SubCooldownTime(time);
        battleSkillButton_1.SubCooldownTime(time);
    }

    /// <summary>
    /// Unlike OnClickShopBtn this always opens, after closing every panel, and also sets
    /// OpenMoonMoonPackLayout on the shop.
    /// </summary>
    void OnMenuUiOpenShop(params object[] args)
    {
        CloseAllSubMenuUI();
        SoundManager.instance.PlaySound (SOUNDFX_BTN_SOUND_OPEN);
        UIManager.instance.OpenUI<ShopUI>("UI/ui_shop", (ui) =>
        {
            uiShop = ui.gameObject;
            ui.IsBattleBoss = isBattleBoss;
            ui.OpenMoonMoonPackLayout= true;
        }, UIManager.TransferEffect.FADE, false);
    }

    /// <summary>
    /// A gesture index fires the matching skill exactly as a click would, but only while that
    /// button is off cooldown.
    /// </summary>
    void OnGestureInput(params object[] args)
    {
        switch ((int)args[0])
        {
        case 0:
            if(battleSkillButton_0.isCooldown == false ) {
                battleSkillButton_0.OnClickSkillBtn(0);
            }
            break;
        case 1:
            if(battleSkillButton_1.isCooldown == false) {
                battleSkillButton_1.OnClickSkillBtn(1);
            }
            break;
        case 2:
            if(battleSkillButton_2.isCooldown == false) {
                battleSkillButton_2.OnClickSkillBtn(2);
            }
            break;
        case 3:
            if(battleSkillButton_3.isCooldown == false) {
                battleSkillButton_3.OnClickSkillBtn(3);
            }
            break;
        }
    }

    /// <summary>
    /// With no argument the counter is resynced from player data and the no-SP animation plays on
    /// zero. With a boxed long drop it adds to the running total, for example 90 plus 15 gives 105,
    /// three digits, so UpdateCrystalPos shifts the group left by 35.
    /// </summary>
    void OnUpdateSp(params object[] args)
    {
        if (args.Length == 0)
        {
            currentPlayerSp = ZalvanoPlayerData.instance.SP;
            if (ZalvanoPlayerData.instance.SP == 0)
            {
                groupCrystal.Play (HASH_GROUP_CRYSTAL_NOSP, 0, 0);
            }
        }
        else
        {
            var dropSp = (long)args[0];
            currentPlayerSp += dropSp;
            groupCrystal.Play (HASH_GROUP_CRYSTAL, 0, 0);
        }
        textCrystal.text = currentPlayerSp.ToString();
        UpdateCrystalPos();
    }

    void OnStopUpdateSp(params object[] args)
    {
        groupCrystal.SetTrigger (HASH_TRIGGER_NOSP);
    }

    /// <summary>
    /// args[0] must be a boxed int, the amount just gained. With SP 1500 and a gain of 300 the
    /// label counts from 1200 to 1500 over half a second, then three seconds later
    /// OnTweenSpComplete resyncs and hides the group.
    /// </summary>
    void OnHomeTopUpdateSp(params object[] args)
    {
        int startValue = (int)ZalvanoPlayerData.instance.SP - (int)args [0];
        int endValue = (int)ZalvanoPlayerData.instance.SP;
        UpdateCrystalPos ();
        // Cancelling first stops an earlier count-up still running on the same object from writing
        // over this one.
        LeanTween.cancel (groupCrystal.gameObject);
        LeanTween.value (groupCrystal.gameObject, OnTweenSp, startValue, endValue, 0.5f).setOnComplete(() =>
            {
                // Invoke finds the method by its name string, so renaming OnTweenSpComplete breaks
                // this call without a compile error.
                Invoke("OnTweenSpComplete", 3.0f);
            });
    }

    /// <summary>
    /// Runs each tween frame; the label shows the truncated value without changing currentPlayerSp.
    /// </summary>
    void OnTweenSp(float value)
    {
        groupCrystal.SetTrigger (HASH_TRIGGER_NOSP);
        textCrystal.text = ((int)value).ToString ();
    }

    void OnTweenSpComplete()
    {
        currentPlayerSp = ZalvanoPlayerData.instance.SP;
        textCrystal.text = currentPlayerSp.ToString();
        // Moving to x 10000 puts the group off-screen without deactivating it; the next
        // UpdateCrystalPos call brings it back to its anchor.
        groupCrystal.gameObject.transform.localPosition = new Vector3 (10000, 0, 0);
    }

    /// <summary>
    /// The character, partner and equip buttons act as toggles: an active panel closes with the
    /// click sound, an inactive one first closes all others and then opens with the open sound.
    /// </summary>
    public void OnClickCharacterBtn()
    {
        if( uiCharacter.gameObject.activeSelf )
        {
            uiCharacter.Close();
            SoundManager.instance.PlaySound(SOUNDFX_BTN_SOUND_CLICK);
        }
        else
        {
            CloseAllSubMenuUI();
            uiCharacter.Open();
            SoundManager.instance.PlaySound (SOUNDFX_BTN_SOUND_OPEN);
        }
    }

    public void OnClickPartnerBtn()
    {
        if( uiPartner.gameObject.activeSelf )
        {
            uiPartner.Close();
            SoundManager.instance.PlaySound(SOUNDFX_BTN_SOUND_CLICK);
        }
        else
        {
            CloseAllSubMenuUI();
            uiPartner.Open();
            SoundManager.instance.PlaySound (SOUNDFX_BTN_SOUND_OPEN);
        }
    }

    public void OnClickEquipBtn()
    {
        if( uiEquip.gameObject.activeSelf )
        {
            uiEquip.Close();
            SoundManager.instance.PlaySound(SOUNDFX_BTN_SOUND_CLICK);
        }
        else
        {
            CloseAllSubMenuUI();
            uiEquip.Open();
            SoundManager.instance.PlaySound (SOUNDFX_BTN_SOUND_OPEN);
        }
    }

    /// <summary>
    /// uiBag is assigned only in the open callback, so it stays null until UIManager reports the
    /// panel open; non-null means open and a click closes it.
    /// </summary>
    public void OnClickBagBtn()
    {
        if (uiBag == null)
        {
            SoundManager.instance.PlaySound (SOUNDFX_BTN_SOUND_OPEN);
            CloseAllSubMenuUI();
            UIManager.instance.OpenUI<BagUI>("UI/ui_bag", (ui) =>
                {
                    uiBag = ui.gameObject;
                }, UIManager.TransferEffect.FADE, false);
        }
        else
        {
            SoundManager.instance.PlaySound (SOUNDFX_BTN_SOUND_CLICK);
            UIManager.instance.CloseUI(uiBag, null, UIManager.TransferEffect.FADE);
            uiBag = null;
        }
    }

    /// <summary>
    /// Same toggle as the bag, but without sounds.
    /// </summary>
    public void OnClickStoryBtn()
    {
        if (uiStory == null)
        {
            CloseAllSubMenuUI();
            UIManager.instance.OpenUI<SelectStoryMenuUI>("UI/ui_menu_select_story", (ui) =>
                {
                    uiStory = ui.gameObject;
                }, UIManager.TransferEffect.FADE, false);
        }
        else
        {
            UIManager.instance.CloseUI(uiStory, null, UIManager.TransferEffect.FADE);
            uiStory = null;
        }
    }

    public void OnClickShopBtn()
    {
        if (uiShop == null)
        {
            CloseAllSubMenuUI();
            SoundManager.instance.PlaySound (SOUNDFX_BTN_SOUND_OPEN);
            UIManager.instance.OpenUI<ShopUI>("UI/ui_shop", (ui) =>
                {
                    uiShop = ui.gameObject;
                    ui.IsBattleBoss = isBattleBoss;
                }, UIManager.TransferEffect.FADE, false);
        }
        else
        {
            SoundManager.instance.PlaySound (SOUNDFX_BTN_SOUND_CLICK);
            UIManager.instance.CloseUI(uiShop, null, UIManager.TransferEffect.FADE);
            uiShop = null;
        }
    }

    public void OnClickMenuBtn()
    {
        Debug.Log("OnClickMenuBtn");
    }

    public void OnClickMissionBtn()
    {
        Debug.Log("OnClickMissionBtn");
        CloseAllSubMenuUI();
        EventManager.instance.SendEvent(EventManager.EventID.UI_OpenMissionUI);
    }

    static UIManager.OpenComplete<CommonInfoUI> att = null;
    static CommonInfoUI.CommonUICallback atu;
    /// <summary>
    /// Also reached by the escape event. Nothing happens in the home-top scene; elsewhere a confirm
    /// dialog asks to return there.
    /// </summary>
    public void OnClickMapBtn()
    {
        // The fully qualified name is the Unity scene manager; the plain SceneManager used in
        // OnStartChangeScene is the project's own singleton.
        if (UnityEngine.SceneManagement.SceneManager.GetActiveScene ().name == SCENE_NAME_HOME_TOP)
        {
            return;
        }
        SoundManager.instance.PlaySound (SOUNDFX_BTN_SOUND_OPEN);
        EventManager.instance.SendEvent (EventManager.EventID.CloseBossSkillEffectUI, false);
        UIManager.instance.OpenUI<CommonInfoUI>("UI/ui_commonInfo", (ui) => 
            {
                ui.Setup(LocalizationManager.instance.GetString(L10N_MENUUI_BACK_HOME_TOP, true), null, 
                    () => {
                        BattleScene battleScene = (BattleScene)FindObjectOfType (typeof(BattleScene));
                        if (battleScene != null)
                        {
                            if (battleScene.IsShowMobDie == true)
                            {
                                Debug.LogWarning ("怪物死亡,目前無法轉換場景");
                                return;
                            }
                        }
                        // Pausing battle and clearing the pool cache come before the fade, so
                        // nothing from the battle keeps running or stays cached while the screen
                        // darkens.
                        EventManager.instance.SendEvent (EventManager.EventID.BattlePauseEvent, false);
                        GameObjectPoolManager.instance.DestroyCachedGameObject ();
                        // bgBlock fades to full opacity over 0.4 seconds, and only then does the
                        // scene change start, so the switch happens behind a covered screen.
                        LeanTween.alpha (bgBlock, 1, 0.4f).setOnComplete (() => 
                            {
                                Timing.RunCoroutine(OnStartChangeScene (SCENE_NAME_HOME_TOP));
                        });
                    }, 
                    () => {
                    Debug.Log("OnClickBtnCancel: cancel");
                });
            }, UIManager.TransferEffect.FADE, false);
    }

    public void OnClickSettingsBtn()
    {
        CloseAllSubMenuUI();
        SoundManager.instance.PlaySound (SOUNDFX_BTN_SOUND_OPEN);
        UIManager.instance.OpenUI<SettingsUI>("UI/ui_settings", null, UIManager.TransferEffect.FADE, false);
    }

    /// <summary>
    /// Sends RealmUIOpen with argument 1; the realm UI itself is opened elsewhere.
    /// </summary>
    public void OnClickOpenRealmUIBtn()
    {
        SoundManager.instance.PlaySound (SOUNDFX_BTN_SOUND_OPEN);
        EventManager.instance.SendEvent(EventManager.EventID.RealmUIOpen, 1);
    }

    /// <summary>
    /// A request to enable is overridden to false when the player has no realm remaining times, and
    /// the tip object follows the button state.
    /// </summary>
    void OnRealmBtnEnable(params object[] args)
    {
        bool enable = (bool)args[0];
        if (enable && ZalvanoPlayerData.instance.ListRealmRemainTime.Count == 0)
        {
            enable = false;
        }
        realmbBtn.interactable = enable;
        objRealmTip.SetActive(enable);
    }

    /// <summary>
    /// Any tap attack in battle closes all panels unless lockCloseState is set.
    /// </summary>
    void OnBattleTapAttack(params object[] args)
    {
        if (lockCloseState)
        {
            return;
        }
        CloseAllSubMenuUI();
    }

    /// <summary>
    /// Shows a full white overlay and fades it out over 0.5 seconds, deactivating it at the end.
    /// </summary>
    void OnFadeinoutWhite(params object[] args)
    {
        imageFadeinout.gameObject.SetActive(true);
        imageFadeinout.color = Color.white;
        LeanTween.alpha(imageFadeinout.GetComponent<RectTransform>(), 0, 0.5f).setOnComplete(() =>
            {
                imageFadeinout.gameObject.SetActive(false);
            });
    }

    /// <summary>
    /// Starts fully transparent black, fades in over 0.5 seconds and out over another 0.5, one
    /// second in all, then deactivates.
    /// </summary>
    void OnFadeinoutBlack(params object[] args)
    {
        imageFadeinout.gameObject.SetActive(true);
        imageFadeinout.color = new Color(0, 0, 0, 0);
        LeanTween.alpha(imageFadeinout.GetComponent<RectTransform>(), 1, 0.5f).setOnComplete(() =>
            {
                LeanTween.alpha(imageFadeinout.GetComponent<RectTransform>(), 0, 0.5f).setOnComplete(() =>
                    {
                        imageFadeinout.gameObject.SetActive(false);
                    });
            });
    }

    /// <summary>
    /// args[1], a boxed float, is read only when showing; 4.8 seconds displays as 4.
    /// </summary>
    void OnBattleMobFleeTime(params object[] args)
    {
        bool isShow = (bool)args[0];
        textBattleMobFleetime.gameObject.SetActive(isShow);
        if (isShow)
        {
            textBattleMobFleetime.text = ((int)((float)args[1])).ToString();
        }
    }

    /// <summary>
    /// In a realm or god realm, meaning either selected index is not -1, the button is always
    /// hidden, whatever args[0] asks.
    /// </summary>
    void OnEnableJumpToBossBtn(params object[] args)
    {
        if (ZalvanoPlayerData.instance.SelectRealmIdx != -1 || ZalvanoPlayerData.instance.SelectGodRealmIdx != -1)
        {
            btnJumptoBossArea.SetActive(false);
            return;
        }

        btnJumptoBossArea.SetActive((bool)args[0]);
    }

    /// <summary>
    /// Same realm rule as the jump button; outside realms args[0] also sets isBattleBoss for the
    /// shop.
    /// </summary>
    void OnMenuUiEnableRetireBossBtn(params object[] args)
    {
        if (ZalvanoPlayerData.instance.SelectRealmIdx != -1 || ZalvanoPlayerData.instance.SelectGodRealmIdx != -1)
        {
            btnRetireBoss.SetActive(false);
            return;
        }
        btnRetireBoss.SetActive((bool)args[0]);
        isBattleBoss = (bool)args[0];
    }

    /// <summary>
    /// Logs at error level on every click, and sends the jump event only when player data allows
    /// it.
    /// </summary>
    public void OnClickJumptoBossBtn()
    {
        Debug.LogError("OnClickJumptoBossBtn: CanJumpToBossArea=" + ZalvanoPlayerData.instance.CanJumpToBossArea);
        if (ZalvanoPlayerData.instance.CanJumpToBossArea == true)
        {
            SoundManager.instance.PlaySound (SOUNDFX_BTN_SOUND_CLICK);
            EventManager.instance.SendEvent(EventManager.EventID.BattleJumpToBossArea);
        }
    }

    public void OnClickRetireBossBtn()
    {
        SoundManager.instance.PlaySound (SOUNDFX_BTN_SOUND_CLICK);
        EventManager.instance.SendEvent(EventManager.EventID.MenuUiClickRetireBossBtn);
    }

    /// <summary>
    /// The overlay fades over 0.3 seconds, and the click event is sent only after it is hidden.
    /// </summary>
    public void OnClickEventTouchUI()
    {
        LeanTween.alphaCanvas(uiEventTouch, 0, 0.3f).setOnComplete(() =>
            {
                uiEventTouch.gameObject.SetActive(false);
                EventManager.instance.SendEvent(EventManager.EventID.MenuUiClickEventTouchUI);
            });
    }

    /// <summary>
    /// Listed transforms are pushed to x 10000, off-screen, rather than deactivated; ones already
    /// there are skipped, and the progress label is cleared.
    /// </summary>
    void OnSetUiOutside(params object[] args)
    {
        Vector3 pos = new Vector3(10000, 0, 0);
        foreach (Transform sub in listNeedsDisable)
        {
            if (sub.localPosition != pos)
            {
                sub.transform.localPosition = pos;
            }
        }
        textProgress.text = string.Empty;
    }

    void OnOpenEquipUI(params object[] args)
    {
        OnClickEquipBtn();
    }

    /// <summary>
    /// Reparenting uses worldPositionStays false so the local anchor applies under the new parent.
    /// The layer is copied because UpdateCrystalPos compares layers to tell which parent holds the
    /// group, so it must be set before that call.
    /// </summary>
    void OnSetGroupCrystalUIManager(params object[] args)
    {
        bool toUIManager = (bool)args[0];
        if (toUIManager)
        {
            groupCrystal.transform.SetParent(UIManager.instance.transform, false);
            groupCrystal.gameObject.layer = UIManager.instance.gameObject.layer;
            groupCrystal.transform.localPosition = crystalPosAtManager;
        }
        else
        {
            groupCrystal.transform.SetParent(transform, false);
            groupCrystal.gameObject.layer = gameObject.layer;
            groupCrystal.transform.localPosition = crystalPosAtMenu;
        }
        UpdateCrystalPos ();
    }

    /// <summary>
    /// Shows an info dialog with the localized TEST_VERSION_NOT_OPEN text and no title or
    /// callbacks.
    /// </summary>
    void IsNotOpen()
    {
        UIManager.instance.OpenUI<CommonInfoUI>("UI/ui_commonInfo", (ui) =>
            {
                ui.Setup(string.Empty, LocalizationManager.instance.GetString("TEST_VERSION_NOT_OPEN", false), null, null);
            }, UIManager.TransferEffect.FADE, false);
    }

	/// <summary>
	/// Reads the level from the current character in player data rather than from the event
	/// arguments, so it also works when called with none, as in Start.
	/// </summary>
	void OnCharacterLevelup(params object[] args)
	{
		int level = ZalvanoPlayerData.instance.GetCurrentCharacterData().Level;
		textLevel.text = level.ToString();
	}

	/// <summary>
	/// The ads button hides itself when clicked and comes back only through this event.
	/// </summary>
	void OnEnableAdsBtn(params object[] args)
	{
		btnAds.gameObject.SetActive(true);
	}

	public void OnClickAdsBtn()
	{
        btnAds.gameObject.SetActive(false);
		SoundManager.instance.PlaySound (SOUNDFX_BTN_SOUND_OPEN);
		UIManager.instance.OpenUI<AdsUI>("UI/ui_ads", null, UIManager.TransferEffect.FADE, false);
	}

	void OnEnableOfflineRewardBtn(params object[] args)
	{
		btnOfflineReward.gameObject.SetActive(true);
	}

	/// <summary>
	/// Opens the offline reward prefab, which is loaded as an AdsUI.
	/// </summary>
	public void OnClickOfflineRewardBtn()
	{
		btnOfflineReward.gameObject.SetActive(false);
		SoundManager.instance.PlaySound (SOUNDFX_BTN_SOUND_OPEN);
		UIManager.instance.OpenUI<AdsUI>("UI/ui_offline_reward", null, UIManager.TransferEffect.FADE, false);
	}

	void OnUpdateMapBtn(params object[] args)
	{
		btnMap.interactable = (bool)args[0];
	}

    void OnClickEscape(params object[] args)
    {
        OnClickMapBtn();
    }

    void OnCloseAllSub(params object[] args)
    {
        CloseAllSubMenuUI();
    }

    void OnLockCloseState(params object[] args)
    {
        lockCloseState = (bool)args[0];
    }

    /// <summary>
    /// A coroutine yielding floats for Timing; it waits until the loading screen's opening
    /// coroutine finishes before asking for the scene change.
    /// </summary>
    IEnumerator<float> OnStartChangeScene(string sceneName)
    {
        yield return Timing.WaitUntilDone(Timing.RunCoroutine(SceneManager.instance.StartOpenLoadingUI(false)));
        SceneManager.instance.ChangeScene(sceneName);
    }

    void UpdateCrystalPos()
    {
        // The group shifts left by 17.5 for each digit after the first, which keeps the number
        // lined up. For example, "12345" gives offsetX = 70, so at the menu x = -70.
        float offsetX = (textCrystal.text.Length - 1) * TEXTURE_SPACE;
        // The layer is the only record of the current parent: matching this object's layer selects
        // the menu anchor, any other layer the UIManager anchor.
        if (groupCrystal.gameObject.layer == gameObject.layer)
        {
            groupCrystal.transform.localPosition = new Vector3 (crystalPosAtMenu.x - offsetX, crystalPosAtMenu.y, crystalPosAtMenu.z);
        }
        else
        {
            groupCrystal.transform.localPosition = new Vector3 (crystalPosAtManager.x - offsetX, crystalPosAtManager.y, crystalPosAtManager.z);
        }
    }

}
