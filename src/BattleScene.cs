/*
 * Runs one battle screen from load to exit. StartBattleScene registers event handlers, loads data
 * tables and waits for the character. Setup(areaID) then starts a chain: preload mob prefabs, load
 * the background, run the hero in, then spawn mobs one at a time. Taps, skill buttons, the fairy
 * and a looping partner coroutine all damage the current mob. The first path that sees its HP at
 * zero sets isShowMobDie and starts State_ShowMobDie, which drops rewards, counts the wave and
 * chooses the next mob, area, map, realm or the home scene. Shared bool flags and the
 * receivedAnimAtkEvent queue keep these concurrent coroutines in step, and OnDisable must
 * unregister exactly the handlers StartBattleScene registered.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using MovementEffects;
using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// A MonoBehaviour whose coroutines run on the Timing scheduler, so each long step is a chain of
/// coroutines that wait on each other with WaitUntilDone or poll flags frame by frame.
/// </summary>
public class BattleScene : MonoBehaviour
{
    /// <summary>
    /// Sound played through SoundManager.PlaySound whenever a tap attack or a skill hit rolls a
    /// critical.
    /// </summary>
    const string SOUNDFX_SWORD_CRI = "Sword_cri";

    /// <summary>
    /// Animator state hashes for the three coin drop animations. DropOutSp and OnBattleDropOutAdsSp
    /// pick one per coin with Random.Range(0, 3), whose integer upper bound is exclusive, so only
    /// 0, 1 and 2 occur. Hashing once here avoids hashing the strings for every coin.
    /// </summary>
    static readonly int HASH_ANIM_COIN_0 = Animator.StringToHash("anim_coin_0");
    static readonly int HASH_ANIM_COIN_1 = Animator.StringToHash("anim_coin_1");
    static readonly int HASH_ANIM_COIN_2 = Animator.StringToHash("anim_coin_2");

    /// <summary>
    /// sceneCamera的offset
    /// </summary>
    public GameObject sceneCameraBackOffset;

    /// <summary>
    /// Parent of the loaded DynamicBackground; State_LoadResourceAndStart makes the background its
    /// first sibling so it sits before the other children.
    /// </summary>
    public Transform canvasBack;

    /// <summary>
    /// 角色
    /// </summary>
    public GameObject offsetZalvano;

    /// <summary>
    /// 角色本地攻擊造成的傷害
    /// </summary>
    public GameObject battleDamageEffect;

    /// <summary>
    /// 畫面下方的小精靈
    /// </summary>
    public FairyAnimController fairyAnimController;

    /// <summary>
    /// 怪物的GameObject群
    /// </summary>
    public Transform mobGroup;
    /// <summary>
    /// Template cloned for every mob in LoadRandomMobResource. Its own localPosition is the base
    /// spawn point and is never changed; each clone is placed relative to it.
    /// </summary>
    public GameObject mobOffset;

    /// <summary>
    /// 沙Pi圖層
    /// </summary>
    public Transform spOffset;
    /// <summary>
    /// Pool key for SP coin objects; StartBattleScene preloads 150 of them under this key before
    /// the first mob can be killed.
    /// </summary>
    const string KEY_BATLE_DROPOUT_SP = "sp_offset";

    /// <summary>
    /// 寶箱落點
    /// </summary>
    public GameObject chestOffset;

    /// <summary>
    /// 武器落點
    /// </summary>
    public GameObject weaponOffset;
    
    /// <summary>
    /// 卡片落點
    /// </summary>
    public GameObject cardOffset;

    /// <summary>
    /// 礦落點
    /// </summary>
    public GameObject mineOffset;

    /// <summary>
    /// 夥伴拉姆
    /// </summary>
    public Transform partnerOffset;

    /// <summary>
    /// 戰鬥傷害數字
    /// </summary>
    const string KEY_BATLE_DAMAGE_TEXT = "offset_damage_effect";

    /// <summary>
    /// 黑幕過場
    /// </summary>
    public Image imageFadeinout;

    /// <summary>
    /// 屬性剋制特效
    /// </summary>
    public GameObject battleElementInhabitEffect;
    /// <summary>
    /// Pool key for the element effect; ShowBattleDamageEffect takes one object under this key and
    /// one under KEY_BATLE_DAMAGE_TEXT for every hit.
    /// </summary>
    const string KEY_BATLE_ELEMENT_INHABIT_EFFECT = "element_inhabit_effect";

    /// <summary>
    /// Holds the player's battle HP, TP, attack stats and animations. StartBattleScene waits until
    /// its characterData is non-null before using it.
    /// </summary>
    public CharacterControllerBase characterControllerBase;

    /// <summary>
    /// Current character record; its Level drives fairy SP drops and its CurrentSkillRuneList holds
    /// the four skill slot ids read by the skill code.
    /// </summary>
    ZalvanoCharacterData currentPlayerCharacterData;

    /// <summary>
    /// The table fields below are assigned once in StartBattleScene after the table load coroutines
    /// finish. Setup and everything it starts read them.
    /// </summary>
    Dictionary<int, MobData> mobTable = null;
    Dictionary<int, MobStatsData> mobStatsTable = null;
    Dictionary<int, CharacterData> characterTable = null;
    Dictionary<int, AreaData> areaDicTable = null;
    /// <summary>
    /// Gives both the full mob list of a group (for preloading) and a random entry (for each
    /// spawn).
    /// </summary>
    MobGroupTable mobGroupTable = null;
    SkillTable skillTable;
    AreaTable areaTable;
    Dictionary<int, WeaponData> weaponTable;
    Dictionary<int, ItemData> itemTable;
    /// <summary>
    /// Chooses between first-kill and normal drop lists in DropItemAndWeapon.
    /// </summary>
    DropgroupTable dropgroupTable;
    Dictionary<int, PartnerData> partnerTable;
    /// <summary>
    /// Maps a cleared area id to background and character choices that UpdateHometopSetting writes
    /// to PlayerPrefs.
    /// </summary>
    IndexSetTable indexSetTable;
    PartnerRankupTable partnerRankupTable;

    /// <summary>
    /// Area count of the current map. State_LoadResourceAndStart passes areaGroupNum + 1 to the
    /// background width, one more than the area count.
    /// </summary>
    int areaGroupNum;  //作用大地圖關卡數量
    /// <summary>
    /// Prefabs keyed by "Battle/" + model. State_PreloadMobResource fills it once per Setup and
    /// ClearPreloadMobResource empties it.
    /// </summary>
    Dictionary<string, GameObject> dicPreloadMob = new Dictionary<string, GameObject>();
    /// <summary>
    /// Set false only for boss_towertop areas. When false, the camera is not placed one area back
    /// and the run-in scroll is skipped.
    /// </summary>
    bool enablePlayRun = true;  //是否嘗試地圖併跑
    /// <summary>
    /// Set in Start and cleared in OnDisable. WaitAnimEvent polls it so that waits left over from a
    /// torn-down scene end instead of running to their timeout.
    /// </summary>
    bool isBattleScene = false;  //是否還停留在BattleScene
    /// <summary>
    /// Set by OnBattleBossAtk when a dodge succeeds. Skill 0 checks it to add one extra hit, then
    /// clears it.
    /// </summary>
    bool isDodgeSuccess = false;
    /// <summary>
    /// Set by State_ShowDialog just before the touch prompt is shown; OnClickEventTouch clears it,
    /// which lets the dialog load.
    /// </summary>
    bool isShowEventTouch = false;
    bool showDebugUI;  //是否顯示debugUI
    /// <summary>
    /// Master gate for taps, skills and the fairy. It is false while a mob enters or dies and
    /// becomes true only at the end of State_ShowNextPhaseMob.
    /// </summary>
    bool canAttackMob = false;  //是否可攻擊怪物，在顯示怪物進場時皆強制為不可攻擊
    /// <summary>
    /// Set by OnClickTapAttack and cleared at the end of State_TapAttackMob. Skill presses wait on
    /// it in StartWaitTapAttackEnd.
    /// </summary>
    bool isTapAttackMob = false;  //是否正在tap攻擊
    /// <summary>
    /// Set by OnBattleSkillStart (not for the fairy button) and cleared by the skill coroutines
    /// when they finish. It blocks taps, the fairy, partner clicks, boss jumps and retire.
    /// </summary>
    bool isSkillAttackMob = false;  //是否正在使用技能
    /// <summary>
    /// Guards State_ShowNextPhaseMob against double start. Every caller tests it, logs if already
    /// set, and otherwise sets it before running the coroutine; the coroutine clears it after the
    /// mob is shown.
    /// </summary>
    bool isShowNextPhaseMob = false;  //是否正在顯示下個怪物
    /// <summary>
    /// Set to the result of fairyAnimController.Attack() in OnClickFairy and cleared when the fairy
    /// hit arrives in OnBattleFairyAttack. State_ShowMobDie waits up to 10 s for it.
    /// </summary>
    bool isFairyAttackMob = false;  //是否正在小精靈攻擊
    /// <summary>
    /// True while State_PartnerAttackMob runs. The partner loop and click handler refuse a second
    /// attack, and area moves wait for it to clear.
    /// </summary>
    bool isPartnerAttackMob = false;  //是否正在搭檔攻擊
    /// <summary>
    /// Each path that finds mob HP at zero checks this flag, sets it and then starts
    /// State_ShowMobDie. A kill found by two paths in the same frame therefore runs the death
    /// sequence only once.
    /// </summary>
    bool isShowMobDie = false;  //true: 怪物死亡的動畫正在播映中(鎖定所有攻擊)
    /// <summary>
    /// Set by chain skill 0 and passed as forceCri to every hit of that chain;
    /// State_SkillAttackMobChain resets it when done.
    /// </summary>
    bool forceSkillCri = false;  //狂刀必爆
    public bool IsShowMobDie { get { return isShowMobDie; } }

    /// <summary>
    /// -1 until Setup runs. Area moves change it by ++ and --, so consecutive area ids are assumed
    /// to be neighbouring areas of one map.
    /// </summary>
    int currentAreaID = -1;  //現在area id
    /// <summary>
    /// Next tap animation, always 1 to 3. State_TapAttackMob moves it randomly after each tap and
    /// mob deaths reset it to 1.
    /// </summary>
    int currentTapCombo = 1;
    /// <summary>
    /// Damage factor from the SkillMultiple animation event's second argument, used by the
    /// anim-event driven skill loops.
    /// </summary>
    float currentComboSkillFactor = 1f;  //tap技能的倍率計算
    /// <summary>
    /// Factor from PartnerAtkMultiple events; reset to 1 after every partner attack, so a stale
    /// factor never carries into the next attack.
    /// </summary>
    float currentPartnerComboSkillFactor = 1f;  //partner技能的倍率計算
    /// <summary>
    /// Seconds left before the ad chest is armed. OnDisable stores it in PlayerPrefs when above
    /// zero, so the countdown resumes in the next session.
    /// </summary>
    float currentAdsWaitTime;  //計時器解鎖廣告寶箱時間
    DynamicBackground currentBG;
    /// <summary>
    /// Local positions captured before any tween moves hero or partner. Run-ins and new partners
    /// start from them.
    /// </summary>
    Vector3 zalvanoOffsetStartPos;
    Vector3 partnerOffsetStartPos;

    /// <summary>
    /// Set true at the start of each tweened scroll in MoveBattleBgLocalX; its loop runs only while
    /// this stays true.
    /// </summary>
    bool isMoveBattleBgLocalX;

    /// <summary>
    /// Handles of coroutines that are restarted or killed elsewhere. IsValid checks on them prevent
    /// duplicate loops, and OnDisable kills all five.
    /// </summary>
    CoroutineHandle coroutineStatePartnerAttackMob;
    CoroutineHandle coroutineAutoAttackMob;
    CoroutineHandle coroutineStartRevertMp;
    CoroutineHandle coroutineStartCountdownAdsChest;
    CoroutineHandle coroutineSkillEffectAttackMob;

    BattleMobData currentBattleMobData;
    List<QuestData> currentQuestCompleteList;
    /// <summary>
    /// Queue of animation events from character and mob handlers. Waiters remove one matching entry
    /// at a time, so two identical events satisfy two waits, and the skill code also pushes its own
    /// events into it.
    /// </summary>
    List<BattleAnimEvent> receivedAnimAtkEvent = new List<BattleAnimEvent>();

    PartnerAnimController currentPartnerAnimController;
    PartnerData currentPartnerData;
    SkillData currentSkillData;

    /// <summary>
    /// PlayerPrefs keys written by UpdateHometopSetting when an area clear unlocks a new background
    /// or character choice.
    /// </summary>
    public const string PLAYER_PREFS_BG_ID = "zalvano_hometop_bg_id";
    public const string PLAYER_PREFS_CHARA_ID = "zalvano_hometop_chara_id";

    string currentBgName;
    /// <summary>
    /// Sum over all owned partners, built by OnUpdatePartnerTotalAtk. It drives partner damage and
    /// the offline reward calls.
    /// </summary>
    int currentParnerTotalAtk;
    /// <summary>
    /// Armed when the ad countdown ends at character level 10 or more; the next minion kill
    /// consumes it in DropAdsChest.
    /// </summary>
    bool dropAdsChest;  //是否有有進行額外獎勵的掉落(看廣告則獲得的獎勵)
    /// <summary>
    /// Set by OnBattleSkillStart when a chain skill takes over. The running State_SkillAttackMob
    /// and its WaitAnimDelayHit/Event helpers see it and stop; State_SkillAttackMob clears it on
    /// exit.
    /// </summary>
    bool breakCurrentSkill;  //打斷目前使用的技能

    //=======================技能符石=======================
    bool enableSkill02ChainSkill01;
    /// <summary>
    /// Seconds subtracted from the partner attack interval by a skill 3 rune; 0 when that rune is
    /// absent.
    /// </summary>
    float subAtkPen;
    /// <summary>
    /// Sent with MenuUiCriSubCooldownTime on each critical tap when above zero.
    /// </summary>
    float criSubCooldownTime;
    bool enableSkill01ChainSkill02;
    /// <summary>
    /// When this or tutorialMoonMoon is set, the first tap starts StartAutoAttackMob, which keeps
    /// tapping every frame.
    /// </summary>
    bool enableMoonMoon;  //啟用自動攻擊
    bool tutorialMoonMoon;  //使用教學月月祝福
    //=======================技能符石=======================
    
    bool isPause;  //暫停戰鬥
    /// <summary>
    /// Objects tagged BattleCamera, captured when an opening or tower-top boss is cleared;
    /// State_PreloadMobResource reactivates them and clears the array on the next load.
    /// </summary>
    GameObject[] listBattleCamera;  //地圖末端為開場特效用
    const string ZALVANO_ADS_WAITTIME = "ZALVANO_ADS_WAITTIME";

    /// <summary>
    /// Added to this GameObject the first time Setup runs and kept for later areas.
    /// </summary>
    RealmFinder realmFinder;
    /// <summary>
    /// Set before BattleShowQuestClear is sent; OnShowQuestClearComplete clears it, and several
    /// exits wait for that before changing area or scene.
    /// </summary>
    bool isShowingQuestClear = false;
    /// <summary>
    /// RetireUI opened by State_ShowPlayerDieUI; State_GotoPrevAreaPos closes it and resets this to
    /// null.
    /// </summary>
    GameObject retireUI = null;

    /// <summary>
    /// Entry point; all setup runs inside the StartBattleScene coroutine so it can wait on loads.
    /// </summary>
    void Start()
    {
        // Set before the coroutine starts so anim-event waits started during setup are not ended
        // early.
        isBattleScene = true;
        Timing.RunCoroutine(StartBattleScene());
    }

    IEnumerator<float> StartBattleScene()
    {
        // Handlers are registered before any table is loaded. OnDisable unregisters the same list,
        // so an entry added here needs its match there or the handler outlives the scene.
        EventManager.instance.RegisterEvent(EventManager.EventID.BattleCharAnimEvent, OnCharAnimEvent);
        EventManager.instance.RegisterEvent(EventManager.EventID.BattleMobAnimEvent, OnMobAnimEvent);
        EventManager.instance.RegisterEvent(EventManager.EventID.BattlePauseEvent, OnBattlePauseEvent);
        EventManager.instance.RegisterEvent(EventManager.EventID.BattleFairyAttack, OnBattleFairyAttack);
        EventManager.instance.RegisterEvent(EventManager.EventID.BattleFairyRecoverHp, OnBattleFairyRecoverHp);
        EventManager.instance.RegisterEvent(EventManager.EventID.BattleGetExp, OnBattleGetExp);
        EventManager.instance.RegisterEvent(EventManager.EventID.MenuUiClickSkillBtn, OnBattleClickSkillBtn);
        EventManager.instance.RegisterEvent(EventManager.EventID.BattleClickPartner, OnBattleClickPartner);
        EventManager.instance.RegisterEvent(EventManager.EventID.BattleBossAtk, OnBattleBossAtk);
        EventManager.instance.RegisterEvent(EventManager.EventID.UI_OpenMissionUI, OnOpenMissionUI);
        EventManager.instance.RegisterEvent(EventManager.EventID.BattleJumpToBossArea, OnBattleJumpToBossArea);
        EventManager.instance.RegisterEvent(EventManager.EventID.RetireUiBossBtn, OnBattleRetireBoss);
        EventManager.instance.RegisterEvent(EventManager.EventID.ContinueUiBossBtn, OnBattleContinueBoss);
        EventManager.instance.RegisterEvent(EventManager.EventID.MenuUiClickEventTouchUI, OnClickEventTouch);
        EventManager.instance.RegisterEvent(EventManager.EventID.MenuUiClickRetireBossBtn, OnClickMenuUiRetireBoss);
        EventManager.instance.RegisterEvent(EventManager.EventID.BattleFadeInOutEffect, OnBattleFadeInOutEffect);
        EventManager.instance.RegisterEvent(EventManager.EventID.BattleMobFlee, OnBattleMobFlee);
        EventManager.instance.RegisterEvent(EventManager.EventID.SetCurrentPartner, OnSetCurrentPartner);
        EventManager.instance.RegisterEvent(EventManager.EventID.BattleJumpToRealmArea, OnBattleJumpToRealmArea);
        EventManager.instance.RegisterEvent(EventManager.EventID.UpdatePartnerSkillBuff, OnUpdatePartnerTotalAtk);
        EventManager.instance.RegisterEvent(EventManager.EventID.UpdateSkillRune, OnUpdateSkillRune);
        EventManager.instance.RegisterEvent(EventManager.EventID.SettingsEnableMoonMoon, OnSettingsEnableMoonMoon);
        EventManager.instance.RegisterEvent(EventManager.EventID.BattleDropOutAdsSp, OnBattleDropOutAdsSp);
        EventManager.instance.RegisterEvent(EventManager.EventID.StartCountdownAdsChest, OnStartCountdownAdsChest);
        EventManager.instance.RegisterEvent(EventManager.EventID.TutorialEvent, OnStartCheckTutorialEvent);
        EventManager.instance.RegisterEvent(EventManager.EventID.BattleShowQuestClearComplete, OnShowQuestClearComplete);

        // Start positions are read here, before State_GotoStartPos or any tween moves hero or
        // partner.
        zalvanoOffsetStartPos = offsetZalvano.transform.localPosition;
        partnerOffsetStartPos = partnerOffset.localPosition;

        // The shared tables load only once per run; interval and realm below reload on every
        // battle start. Each load is awaited in turn, so the order here is the order they load.
        if (!ZalvanoPlayerData.IsloadTableComplete)
        {
            //area_ed和area_ed_dungeon共用
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(TableManager.instance.StartLoadTable<AreaTable>("area")));
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(TableManager.instance.StartLoadTable<QuestTable>("quest")));
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(TableManager.instance.StartLoadTable<MobGroupTable>("mob_group")));
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(TableManager.instance.StartLoadTable<MobTable>("mob")));
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(TableManager.instance.StartLoadTable<MobStatsTable>("mob_stats")));
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(TableManager.instance.StartLoadTable<CharacterTable>("character")));
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(TableManager.instance.StartLoadTable<SkillTable>("skill")));
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(TableManager.instance.StartLoadTable<ItemTable>("item")));
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(TableManager.instance.StartLoadTable<WeaponTable>("weapon")));
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(TableManager.instance.StartLoadTable<WeaponStatTable>("weapon_stat")));
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(TableManager.instance.StartLoadTable<DropgroupTable>("dropgroup")));
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(TableManager.instance.StartLoadTable<PartnerTable>("partner")));
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(TableManager.instance.StartLoadTable<PartnerRankupTable>("partner_rankup")));
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(TableManager.instance.StartLoadTable<PartnerCollectTable>("partner_collect")));
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(TableManager.instance.StartLoadTable<OfflineRewardTable>("offline_reward")));
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(TableManager.instance.StartLoadTable<IndexSetTable>("indexSet")));
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(TableManager.instance.StartLoadTable<TutorialTable>("tutorial")));
        }
        yield return Timing.WaitUntilDone(Timing.RunCoroutine(TableManager.instance.StartLoadTable<IntervalTable>("interval")));
        yield return Timing.WaitUntilDone(Timing.RunCoroutine(TableManager.instance.StartLoadTable<RealmTable>("realm")));

        // Keep direct references to the loaded tables; most of them are used as plain dictionaries
        // keyed by id.
        areaTable = TableManager.instance.GetLoadedTable<AreaTable>("area");
        areaDicTable = areaTable.dicTableData;
        mobGroupTable = TableManager.instance.GetLoadedTable<MobGroupTable>("mob_group");
        mobTable = TableManager.instance.GetLoadedTable<MobTable>("mob").dicTableData;
        mobStatsTable = TableManager.instance.GetLoadedTable<MobStatsTable>("mob_stats").dicTableData;
        characterTable = TableManager.instance.GetLoadedTable<CharacterTable>("character").dicTableData;
        skillTable = TableManager.instance.GetLoadedTable<SkillTable>("skill");
        itemTable = TableManager.instance.GetLoadedTable<ItemTable>("item").dicTableData;
        weaponTable = TableManager.instance.GetLoadedTable<WeaponTable>("weapon").dicTableData;
        dropgroupTable = TableManager.instance.GetLoadedTable<DropgroupTable>("dropgroup");
        partnerTable = TableManager.instance.GetLoadedTable<PartnerTable>("partner").dicTableData;
        partnerRankupTable = TableManager.instance.GetLoadedTable<PartnerRankupTable>("partner_rankup");
        indexSetTable = TableManager.instance.GetLoadedTable<IndexSetTable>("indexSet");

        // The character controller fills characterData on its own; poll one frame at a time until
        // it exists before reading any HP.
        while (characterControllerBase.characterData == null)
        {
            yield return Timing.WaitForOneFrame;
        }
        // The same RevertHP(-1) call is made at every mob spawn in State_ShowNextPhaseMob.
        characterControllerBase.RevertHP(-1);

        currentPlayerCharacterData = ZalvanoPlayerData.instance.GetCurrentCharacterData();

        skillTable.UpdateSkillUnlock();  //更新技能解鎖情形(不會主動update, 因為也會在其他方法update)
        // Called with no arguments, so isTutorial is false and the saved PlayerPrefs setting
        // (default 1) decides enableMoonMoon.
        OnSettingsEnableMoonMoon();  //月月祝福
        // Sends skill button state for all four slots; the UpdateSkillRune events it sends also
        // reach OnUpdateSkillRune and set the rune flags.
        SetupSkillButtonData();

        // 150 coin objects are pooled before play starts, so kill rewards take coins from the pool
        // instead of creating them.
        yield return Timing.WaitUntilDone(Timing.RunCoroutine(GameObjectPoolManager.instance.PreloadGameObject(KEY_BATLE_DROPOUT_SP, spOffset.gameObject, 150)));
        Debug.Log("ALL tables are loaded");
        // Starts the ad chest countdown, resuming a saved remainder if OnDisable stored one.
        coroutineStartCountdownAdsChest = Timing.RunCoroutine(StartCountdownAdsChest());
        // Debug mode 2 passes area 0, which Setup logs as a debug area and returns from. Debug
        // mode 1 only turns on showDebugUI and does not call Setup here.
        if (ZalvanoDefineScriptableObject.instance.BattleSceneDebugMode2)
        {
            Setup(0);
        }
        else if (ZalvanoDefineScriptableObject.instance.BattleSceneDebugMode)
        {
            showDebugUI = true;
        }
        else
        {
            Setup(ZalvanoPlayerData.instance.CurrentAreaID);
        }
    }

    void OnDisable()
    {
        // Stop the tracked loops so none keeps running against this object after it is disabled.
        Timing.KillCoroutines(coroutineStatePartnerAttackMob);
        Timing.KillCoroutines(coroutineAutoAttackMob);
        Timing.KillCoroutines(coroutineStartRevertMp);
        Timing.KillCoroutines(coroutineStartCountdownAdsChest);
        Timing.KillCoroutines(coroutineSkillEffectAttackMob);

        // A positive remainder is saved so StartCountdownAdsChest resumes it. Zero or below
        // deletes the key, so the next countdown draws a fresh random time.
        if (currentAdsWaitTime > 0)
        {
            PlayerPrefs.SetFloat(ZALVANO_ADS_WAITTIME, currentAdsWaitTime);
        }
        else
        {
            PlayerPrefs.DeleteKey(ZALVANO_ADS_WAITTIME);
        }
        PlayerPrefs.Save();

        // Mirror of the registrations in StartBattleScene.
        EventManager.instance.UnRegisterEvent(EventManager.EventID.BattleCharAnimEvent, OnCharAnimEvent);
        EventManager.instance.UnRegisterEvent(EventManager.EventID.BattleMobAnimEvent, OnMobAnimEvent);
        EventManager.instance.UnRegisterEvent(EventManager.EventID.BattlePauseEvent, OnBattlePauseEvent);
        EventManager.instance.UnRegisterEvent(EventManager.EventID.BattleFairyAttack, OnBattleFairyAttack);
        EventManager.instance.UnRegisterEvent(EventManager.EventID.BattleFairyRecoverHp, OnBattleFairyRecoverHp);
        EventManager.instance.UnRegisterEvent(EventManager.EventID.BattleGetExp, OnBattleGetExp);
        EventManager.instance.UnRegisterEvent(EventManager.EventID.MenuUiClickSkillBtn, OnBattleClickSkillBtn);
        EventManager.instance.UnRegisterEvent(EventManager.EventID.BattleClickPartner, OnBattleClickPartner);
        EventManager.instance.UnRegisterEvent(EventManager.EventID.BattleBossAtk, OnBattleBossAtk);
        EventManager.instance.UnRegisterEvent(EventManager.EventID.UI_OpenMissionUI, OnOpenMissionUI);
        EventManager.instance.UnRegisterEvent(EventManager.EventID.BattleJumpToBossArea, OnBattleJumpToBossArea);
        EventManager.instance.UnRegisterEvent(EventManager.EventID.RetireUiBossBtn, OnBattleRetireBoss);
        EventManager.instance.UnRegisterEvent(EventManager.EventID.ContinueUiBossBtn, OnBattleContinueBoss);
        EventManager.instance.UnRegisterEvent(EventManager.EventID.MenuUiClickEventTouchUI, OnClickEventTouch);
        EventManager.instance.UnRegisterEvent(EventManager.EventID.MenuUiClickRetireBossBtn, OnClickMenuUiRetireBoss);
        EventManager.instance.UnRegisterEvent(EventManager.EventID.BattleFadeInOutEffect, OnBattleFadeInOutEffect);
        EventManager.instance.UnRegisterEvent(EventManager.EventID.BattleMobFlee, OnBattleMobFlee);
        EventManager.instance.UnRegisterEvent(EventManager.EventID.SetCurrentPartner, OnSetCurrentPartner);
        EventManager.instance.UnRegisterEvent(EventManager.EventID.BattleJumpToRealmArea, OnBattleJumpToRealmArea);
        EventManager.instance.UnRegisterEvent(EventManager.EventID.UpdatePartnerSkillBuff, OnUpdatePartnerTotalAtk);
        EventManager.instance.UnRegisterEvent(EventManager.EventID.UpdateSkillRune, OnUpdateSkillRune);
        EventManager.instance.UnRegisterEvent(EventManager.EventID.SettingsEnableMoonMoon, OnSettingsEnableMoonMoon);
        EventManager.instance.UnRegisterEvent(EventManager.EventID.BattleDropOutAdsSp, OnBattleDropOutAdsSp);
        EventManager.instance.UnRegisterEvent(EventManager.EventID.StartCountdownAdsChest, OnStartCountdownAdsChest);
        EventManager.instance.UnRegisterEvent(EventManager.EventID.TutorialEvent, OnStartCheckTutorialEvent);
        EventManager.instance.UnRegisterEvent(EventManager.EventID.BattleShowQuestClearComplete, OnShowQuestClearComplete);
        // Cleared last; any WaitAnimEvent still polling sees false and stops.
        isBattleScene = false;
    }

    public void Setup(int areaID)
    {
        // Attacks stay locked through the whole load and run-in chain until State_ShowNextPhaseMob
        // reopens them.
        canAttackMob = false;
        currentAreaID = areaID;

        UnityEngine.Debug.Log("Setup: currentAreaID=" + currentAreaID);
        // An unknown id logs and returns with currentAreaID already set but nothing loaded.
        if (!areaDicTable.ContainsKey(currentAreaID))
        {
            UnityEngine.Debug.LogWarning("ALL area END");
            return;
        }

        //(testMode用)不可以打的debug區域
        if (currentAreaID == 0 || areaDicTable[currentAreaID].category == AreaCategory.debug)
        {
            UnityEngine.Debug.LogError("AreaCategory.debug");
            return;
        }

        var bgmName = areaDicTable[currentAreaID].bgmName;
        SoundManager.instance.PlayBgm(bgmName);

        // Tower-top areas disable the map run, so later steps neither offset the camera nor
        // scroll.
        enablePlayRun = areaDicTable[currentAreaID].category == AreaCategory.boss_towertop ? false : true;
        fairyAnimController.ShowFairy();
        // Number of areas in this area's map, later used to size the background.
        areaGroupNum = areaTable.GetAreaGroupNum(areaDicTable[currentAreaID].mapid);
        // Sets this area's wave counter: 0 normally, already full when a boss jump is pending.
        GetQuestCompleteList();
        // Camera back to zero; State_LoadResourceAndStart may move it to one area before the
        // current one.
        sceneCameraBackOffset.transform.localPosition = Vector3.zero;

        //更新夥伴能力值
        OnUpdatePartnerTotalAtk();

        // The partner loop runs once for the whole battle; OnSetCurrentPartner is the place that
        // stops and restarts it.
        if (!coroutineStatePartnerAttackMob.IsValid)
        {
            coroutineStatePartnerAttackMob = Timing.RunCoroutine(State_PartnerBuffAttackMob());
        }

        // The || short-circuits: CheckOfflineReward runs only when CalculateOfflineReward returns
        // false. Either returning true shows the offline reward button.
        if (ZalvanoPlayerData.instance.CalculateOfflineReward(currentParnerTotalAtk) || ZalvanoPlayerData.instance.CheckOfflineReward(currentParnerTotalAtk))
        {
            EventManager.instance.SendEvent(EventManager.EventID.MenuUiEnableOfflineRewardBtn);
        }

        UpdateCharacterExpUI();
        UpdateCharacterTpUI();
        EventManager.instance.SendEvent(EventManager.EventID.MenuUiEnableGroupSkillButton, false);
        UpdateCharacterHpBar(true);
        // Mob HP bar stays hidden until State_ShowNextPhaseMob shows the new mob.
        UpdateMobHpBar(false);

        if (realmFinder == null)  //用來搶先啟動使區域清單儘快完成
        {
            realmFinder = gameObject.AddComponent<RealmFinder>();
            realmFinder.Setup();
        }
        // RealmFinder is told the active area on every Setup, including realm areas.
        realmFinder.OnRealmAcitve(areaID);
        // First link of the load chain; the rest of the chain is started from inside it.
        Timing.RunCoroutine(State_PreloadMobResource());
    }

    IEnumerator<float> State_PreloadMobResource()
    {
        // Loading UI is opened and awaited before anything is destroyed or loaded.
        yield return Timing.WaitUntilDone(Timing.RunCoroutine(SceneManager.instance.StartOpenLoadingUI(false)));

        // Cameras captured after an opening boss clear are switched back on before the next area
        // loads.
        if (listBattleCamera != null)
        {
            foreach (GameObject go in listBattleCamera)
            {
                go.SetActive(true);
            }
            listBattleCamera = null;
        }
        // Previous map's prefabs are destroyed and their cache unloaded before this map's set
        // loads.
        ClearPreloadMobResource();

        // Every mob model of every area in the current map is loaded up front, not just the
        // current area's.
        List<AreaData> listArea = areaTable.GetAreaList(areaDicTable[currentAreaID].mapid);

        for (int i = 0; i < listArea.Count; i++)
        {
            List<MobGroupData> listMobGroupData = mobGroupTable.GetAllMobGroupData(listArea[i].mobgroup);

            for (int j = 0; j < listMobGroupData.Count; j++)
            {
                MobData mobData = mobTable[listMobGroupData[j].mobid];
                string bundlePrefabName = "Battle/" + mobData.model;

                // Models shared by several groups load once thanks to this key check.
                if (!dicPreloadMob.ContainsKey(bundlePrefabName))
                {
                    // The load callback clears waitLoading, and the loop below yields frame by
                    // frame until it does, so the prefabs load strictly one after another.
                    bool waitLoading = true;
                    ResourceManager.instance.LoadGameObject<Transform>(bundlePrefabName, (trans) =>
                    {
                        // Kept inactive in the dictionary; LoadRandomMobResource creates mobs
                        // through ResourceManager.Load rather than reading this dictionary.
                        trans.gameObject.SetActive(false);
                        dicPreloadMob.Add(bundlePrefabName, trans.gameObject);
                        waitLoading = false;
                        UnityEngine.Debug.Log("State_PreloadMobResource: bundlePrefabName=" + bundlePrefabName);
                    });

                    while (waitLoading)
                    {
                        yield return Timing.WaitForOneFrame;
                    }
                }
            }
        }

        // Next link of the chain, after all models are in.
        Timing.RunCoroutine(State_LoadResourceAndStart());
    }

    void ClearPreloadMobResource()
    {
        // Each entry is both destroyed and unloaded from the resource cache by its key; the
        // dictionary is cleared after the loop.
        foreach (KeyValuePair<string, GameObject> pair in dicPreloadMob)
        {
            Destroy(pair.Value);
            ResourceManager.instance.UnloadCache(pair.Key);
        }
        dicPreloadMob.Clear();
    }

    IEnumerator<float> LoadRandomMobResource()
    {
        // Picks one random entry of the area's mob group and a random level. Random.Range with int
        // arguments excludes the upper bound, so maxLv + 1 makes maxLv reachable: minLv 5, maxLv 7
        // gives 5, 6 or 7.
        AreaData areaData = areaDicTable[currentAreaID];
        MobGroupData mobGroupData = mobGroupTable.GetRandomMobGroupData(areaData.mobgroup);
        MobData mobData = mobTable[mobGroupData.mobid];
        MobStatsData mobStatsData = mobStatsTable[UnityEngine.Random.Range(areaData.minLv, areaData.maxLv + 1)];

        // The old mob is destroyed first, which sets currentBattleMobData to null; the wait loop
        // below depends on that null until the load callback runs.
        DestroyCurrentBattleMob();

        //先不preload
        ResourceManager.instance.Load("Battle/" + mobData.model, (obj) =>
        {
            GameObject goRes = Instantiate(obj) as GameObject;
            GameObject goMobOffset = Instantiate(mobOffset);
            goRes.transform.SetParent(goMobOffset.transform, false);
            goMobOffset.SetActive(true);
            goMobOffset.transform.SetParent(mobGroup, false);
            goMobOffset.transform.localScale = Vector3.one;
            // Area 0 and tower-top mobs spawn at the template position. Others move 1440 units per
            // area index to match the camera offset used in MoveBattleBgLocalX, for example index
            // 3 gives +4320.
            if (currentAreaID == 0 || areaData.category == AreaCategory.boss_towertop)
            {
                goMobOffset.transform.localPosition = mobOffset.transform.localPosition;
            }
            else
            {
                goMobOffset.transform.localPosition = mobOffset.transform.localPosition + new Vector3(1440 * GetAreaPosIndex(currentAreaID), 0, 0);
            }

            // Prefabs that lack BattleMobData get one added so the rest of the code can rely on
            // it.
            currentBattleMobData = goRes.GetComponent<BattleMobData>();

            if (currentBattleMobData == null)
            {
                currentBattleMobData = goRes.AddComponent<BattleMobData>();
            }
            currentBattleMobData.Setup(mobData, mobStatsData);
            currentBattleMobData.animator = goRes.GetComponent<Animator>();
            // mob_offset is the cloned template that parents the model, so DestroyCurrentBattleMob
            // removes model and template together.
            currentBattleMobData.mob_offset = currentBattleMobData.animator.transform.parent.gameObject;
            // Hidden until State_ShowNextPhaseMob activates it, so the mob is not seen before its
            // entrance.
            currentBattleMobData.mob_offset.SetActive(false);
        });

        // The load is asynchronous; wait until the callback has set both the data and its
        // animator.
        while (currentBattleMobData == null || currentBattleMobData.animator == null)
        {
            yield return Timing.WaitForOneFrame;
        }

        // The attack tutorial starts only in the configured area and only until it has been
        // completed.
        if (!TutorialManager.instance.IsCompleteTutorial(TutorialManager.TUTORIAL_STATE.ATTACK) &&  currentAreaID == ZalvanoDefineScriptableObject.instance.Tutiroal_Attack_AreaID)
        {
            Timing.RunCoroutine(TutorialManager.instance.StartTutorial(TutorialManager.TUTORIAL_STATE.ATTACK));
        }
    }

    IEnumerator<float> State_LoadResourceAndStart()
    {
        //背景開始生成的路
        if (currentBG != null)
        {
            // Old background destroyed and its cache unloaded before the new one loads.
            Destroy(currentBG.gameObject);
        }

        ResourceManager.instance.UnloadCache(currentBgName, true);

        // Background prefab name comes from the area's background field under BattleBG/.
        currentBgName = "BattleBG/" + areaDicTable[currentAreaID].background;
        bool isBgLoadEnd = false;

        ResourceManager.instance.LoadGameObject<DynamicBackground>(currentBgName, (goBG) =>
        {
            goBG.transform.SetParent(canvasBack, false);
            goBG.transform.SetAsFirstSibling();
            currentBG = goBG;
            // Background width is set for areaGroupNum + 1 segments; a map of 5 areas passes 6.
            currentBG.SetBgWidth(1012, areaGroupNum + 1);
            isBgLoadEnd = true;
        });

        // Wait for the async background load before positioning the camera on it.
        while (!isBgLoadEnd)
        {
            yield return Timing.WaitForOneFrame;
        }

        // The camera starts one area short of the current one so the run-in scroll moves forward
        // exactly one area. Example: index 3 puts the camera at 2880 and the scroll later stops at
        // 4320.
        if (enablePlayRun)
        {
            int idx = GetAreaPosIndex(currentAreaID) - 1;
            sceneCameraBackOffset.transform.localPosition = new Vector3(1440 * idx, 0, 0);
            currentBG.SetOffsetY(idx);
        }

        // Tips are initialized before the loading UI closes.
        yield return Timing.WaitUntilDone(Timing.RunCoroutine(TipManager.instance.Init()));

        SceneManager.instance.CloseLoadingUI();
        Timing.RunCoroutine(State_GotoStartPos());
    }

    IEnumerator<float> State_DebugGotoStartPos()
    {
        // A partner attack still in flight would overlap the mob change, so wait it out.
        while (isPartnerAttackMob)
        {
            Debug.LogError("State_GotoStartPos: isPartnerAttackMob");
            yield return Timing.WaitForOneFrame;
        }

        // Same single-start guard as every other caller of State_ShowNextPhaseMob.
        if (isShowNextPhaseMob)
        {
            Debug.LogError("State_ShowNextPhaseMob 不可重複");
        }
        else
        {
            isShowNextPhaseMob = true;
            Timing.RunCoroutine(State_ShowNextPhaseMob(true));
        }
    }

    IEnumerator<float> State_GotoStartPos()
    {
        // Button and map state by mode. God realm and realm both hide retire and jump buttons and
        // disable the realm button; only realm marks the finder as challenging. With a jump
        // pending the map progress is not refreshed.
        if (ZalvanoPlayerData.instance.SelectGodRealmIdx != -1)
        {
            EventManager.instance.SendEvent(EventManager.EventID.MenuUiEnableRetireBossBtn, false);
            EventManager.instance.SendEvent(EventManager.EventID.MenuUiEnableJumpToBossBtn, false);
            EventManager.instance.SendEvent(EventManager.EventID.MenuUiUpdateMap, areaDicTable[currentAreaID].areaname, GetQuestCompleteProgress());
            EventManager.instance.SendEvent(EventManager.EventID.OnEnableRealmBtn, false);
        }
        else if (ZalvanoPlayerData.instance.SelectRealmIdx != -1)
        {
            EventManager.instance.SendEvent(EventManager.EventID.MenuUiEnableRetireBossBtn, false);
            EventManager.instance.SendEvent(EventManager.EventID.MenuUiEnableJumpToBossBtn, false);
            EventManager.instance.SendEvent(EventManager.EventID.MenuUiUpdateMap, areaDicTable[currentAreaID].areaname, GetQuestCompleteProgress());
            EventManager.instance.SendEvent(EventManager.EventID.OnEnableRealmBtn, false);
            realmFinder.isChallenge = true;
        }
        else if (ZalvanoPlayerData.instance.CanJumpToBossArea)
        {
            EventManager.instance.SendEvent(EventManager.EventID.OnEnableRealmBtn, true);
        }
        else
        {
            EventManager.instance.SendEvent(EventManager.EventID.MenuUiUpdateMap, areaDicTable[currentAreaID].areaname, GetQuestCompleteProgress());
            EventManager.instance.SendEvent(EventManager.EventID.OnEnableRealmBtn, true);
        }

        characterControllerBase.PlayRun();
        // Hero starts one area width to the left and tweens back to its start x over 2 s; the 2 s
        // wait matches the tween.
        offsetZalvano.transform.localPosition = zalvanoOffsetStartPos - new Vector3(1440, 0, 0);
        LeanTween.moveLocalX(offsetZalvano, zalvanoOffsetStartPos.x, 2f);
        yield return Timing.WaitForSeconds(2);
        characterControllerBase.PlayIdle();
        yield return Timing.WaitForSeconds(1);

        // Partner loading is async, so wait until its controller is assigned, then 0.7 s more
        // before moving on.
        if (ZalvanoPlayerData.instance.CurrentPartnerID != 0)
        {
            OnSetCurrentPartner();
            while (currentPartnerAnimController == null)
            {
                yield return Timing.WaitForOneFrame;
            }
            yield return Timing.WaitForSeconds(0.7f);
        }

        // Do not start moving or spawning while a partner attack is still resolving.
        while (isPartnerAttackMob)
        {
            Debug.LogError("State_GotoStartPos: isPartnerAttackMob");
            yield return Timing.WaitForOneFrame;
        }

        // Skipped for tower-top areas; otherwise hero and partner run while the camera scrolls one
        // area forward.
        if (enablePlayRun)
        {
            if (currentPartnerAnimController != null)
            {
                currentPartnerAnimController.Run(true);
            }
            characterControllerBase.PlayRun();
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(MoveBattleBgLocalX(true)));

            if (currentPartnerAnimController != null)
            {
                currentPartnerAnimController.Run(false);
            }
            characterControllerBase.PlayIdle();
        }

        // Free MoonMoon trial: current UTC unix time is compared with the stored end time. Past
        // the end, the trial flag is cleared and the second tutorial runs once; before it, the
        // trial keeps auto attack on.
        if (TutorialManager.instance.IsCompleteTutorial(TutorialManager.TUTORIAL_STATE.FREE_MOON_MOON))
        {
            long nowUnixTime = ZalvanoPlayerData.ToUnixTime(System.DateTime.UtcNow);
            if (nowUnixTime >= ZalvanoPlayerData.instance.tutorialMoonMoonEndingTime)
            {
                tutorialMoonMoon = false;
                if (!TutorialManager.instance.IsCompleteTutorial(TutorialManager.TUTORIAL_STATE.FREE_MOON_MOON2))
                {
                    Debug.Log("[月月祝福]試用時間結束");
                    yield return Timing.WaitUntilDone(Timing.RunCoroutine(TutorialManager.instance.StartTutorial(TutorialManager.TUTORIAL_STATE.FREE_MOON_MOON2)));
                }
            }
            else
            {
                tutorialMoonMoon = true;
            }
        }

        EventManager.instance.SendEvent(EventManager.EventID.MenuUiUpdateMapBtn, ZalvanoPlayerData.instance.isClearPrologue);

        // The entrance here also plays the area's before dialog.
        if (isShowNextPhaseMob)
        {
            Debug.LogError("State_ShowNextPhaseMob 不可重複");
        }
        else
        {
            isShowNextPhaseMob = true;
            Timing.RunCoroutine(State_ShowNextPhaseMob(true));
        }
    }

    IEnumerator<float> MoveBattleBgLocalX(bool isTween = true, bool showJumpAreaEffect = false)
    {
        // Moves the camera to 1440 × area index. Tweened mode scrolls at 720 units per second for
        // at most 2 s and snaps on arrival; one area (1440 units) takes exactly 2 s. Untweened
        // mode fades, waits 0.5 s, resets the background Y offset and jumps.
        Transform transOffset = sceneCameraBackOffset.transform;
        int areaPosIndex = GetAreaPosIndex(currentAreaID);
        Vector3 targetPos = new Vector3(1440 * areaPosIndex, 0, 0);

        if (isTween)
        {
            isMoveBattleBgLocalX = true;
            currentBG.EnableScroll(true, areaPosIndex);

            // The loop ends on arrival or when the 2 s cap is passed; the final assignment below
            // snaps the camera either way.
            const float MAX_TOTAL_DELTATIME = 2f;
            float totalDeltaTime = 0;
            while (totalDeltaTime <= MAX_TOTAL_DELTATIME && isMoveBattleBgLocalX)
            {
                //iTween.MoveBy 1sec -> speed 720
                totalDeltaTime += Time.deltaTime;
                transOffset.localPosition += new Vector3(720 * Time.deltaTime, 0, 0);
                // The jump fade is sent once, at 1.5 s, and the flag is cleared so it is not sent
                // again.
                if (showJumpAreaEffect && totalDeltaTime >= (MAX_TOTAL_DELTATIME * 0.75f))  //2(0.75f) = 1.5
                {
                    showJumpAreaEffect = false;
                    EventManager.instance.SendEvent(EventManager.EventID.MenuUiFadeinoutBlack);
                }

                // Arrival stops background scroll, snaps exactly to target and leaves early.
                if (transOffset.localPosition.x >= targetPos.x)
                {
                    currentBG.EnableScroll(false, 0);
                    transOffset.localPosition = targetPos;
                    yield break;
                }

                yield return Timing.WaitForOneFrame;
            }
            currentBG.EnableScroll(false, 0);  //大王例外地圖沒動也會關閉
        }
        else
        {
            // Untweened move: fade first, then move after half a second.
            EventManager.instance.SendEvent(EventManager.EventID.MenuUiFadeinoutBlack);
            yield return Timing.WaitForSeconds(0.5f);
            currentBG.RevertOffsetY();
        }

        transOffset.localPosition = targetPos;
    }

    /// <summary>
    /// 暫停戰鬥
    /// </summary>
    void OnBattlePauseEvent(params object[] args)
    {
        // args[0] true resumes, false pauses. The flag blocks taps, skills, the fairy and the
        // partner loop; the animators of character and current mob are paused or resumed with it.
        bool isResume = (bool)args[0];
        if (isResume)
        {
            isPause = false;
        }
        else
        {
            isPause = true;
        }

        characterControllerBase.SetEnableAnimator(isResume);
        if (currentBattleMobData != null)
        {
            currentBattleMobData.SetEnable(isResume);
        }
    }

    void OnCharAnimEvent(params object[] args)
    {
        // Every character event is queued for the waiting coroutines; SkillMultiple also carries a
        // float factor in args[1].
        BattleAnimEvent ev = (BattleAnimEvent)args[0];
        receivedAnimAtkEvent.Add(ev);
        if (ev == BattleAnimEvent.SkillMultiple)
        {
            currentComboSkillFactor = (float)args[1];
        }
    }

    void OnMobAnimEvent(params object[] args)
    {
        // Mob-side events, including partner attack events, go into the same queue;
        // PartnerAtkMultiple carries a float factor in args[1].
        BattleAnimEvent ev = (BattleAnimEvent)args[0];
        receivedAnimAtkEvent.Add(ev);
        if (ev == BattleAnimEvent.PartnerAtkMultiple)
        {
            currentPartnerComboSkillFactor = (float)args[1];
        }
    }

    void OnBattleGetExp(params object[] args)
    {
        UpdateCharacterExpUI();
    }

    void OnBattleBossAtk(params object[] args)
    {
        // A dodge leaves damage at 0 and marks isDodgeSuccess for an extra skill 0 hit; otherwise
        // args[0] is a float damage truncated to int.
        int atkDamage = 0;
        if (characterControllerBase.isDodgeAddDamage)
        {
            isDodgeSuccess = true;
            characterControllerBase.PlaySkill_01_Shadow();
        }
        else
        {
            atkDamage = (int)((float)args[0]);
        }

        // Hits arriving with no mob, or after the mob's HP has reached zero, are ignored.
        if (currentBattleMobData == null)
        {
            return;
        }

        if (currentBattleMobData.currentHp <= 0)
        {
            return;
        }

        // The controller applies its own reduction and returns the damage taken; the HP bar
        // updates only when that is above zero.
        atkDamage = characterControllerBase.CalculateDamage(atkDamage);

        if (atkDamage > 0)
        {
            UpdateCharacterHpBar(false);
        }

        // canAttackMob gates the death UI; State_ShowPlayerDieUI clears it, so later hits cannot
        // open the retire UI again.
        if (characterControllerBase.battleHP <= 0 && canAttackMob)
        {
            EventManager.instance.SendEvent(EventManager.EventID.BattleCharacterDie);
            EventManager.instance.SendEvent(EventManager.EventID.MenuUiEnableRetireBossBtn, false);
            Timing.RunCoroutine(State_ShowPlayerDieUI());
        }
    }
    
    void OnBattleJumpToBossArea(params object[] args)
    {
        // Jumping is refused while a skill, a mob entrance or a mob death is playing.
        if (isSkillAttackMob)
        {
            return;
        }
        if (isShowNextPhaseMob)
        {
            Debug.LogError("還在顯示怪物出場, 無法跳到boss");
            return;
        }
        if (isShowMobDie)
        {
            Debug.LogError("還在顯示怪物死亡, 無法跳到boss");
            return;
        }

        // The button is disabled before the check, and the flag is cleared inside, so a jump
        // happens at most once per grant.
        EventManager.instance.SendEvent(EventManager.EventID.MenuUiEnableJumpToBossBtn, false);
        
        if (ZalvanoPlayerData.instance.CanJumpToBossArea)
        {
            ZalvanoPlayerData.instance.CanJumpToBossArea = false;
            UpdateMobHpBar(false);
            DestroyCurrentBattleMob();
            // If the next area is a tower-top, the game restarts through Setup on that area;
            // otherwise it scrolls into the next area as usual.
            if (areaDicTable.ContainsKey(currentAreaID + 1))
            {
                if (areaDicTable[currentAreaID + 1].category == AreaCategory.boss_towertop)
                {
                    ZalvanoPlayerData.instance.CurrentAreaID = currentAreaID + 1;
                    ZalvanoPlayerData.instance.LastAreaID = ZalvanoPlayerData.instance.CurrentAreaID;
                    UpdateMobHpBar(false);
                    DestroyCurrentBattleMob();
                    Setup(ZalvanoPlayerData.instance.CurrentAreaID);
                }
                else
                {
                    Timing.RunCoroutine(State_GotoNextAreaPos());
                }
            }
            else
            {
                Timing.RunCoroutine(State_GotoNextAreaPos());
            }
        }
    }

    /// <summary>
    /// 開啟任務UI
    /// </summary>
    /// <param name="args"></param>
    void OnOpenMissionUI(params object[] args)
    {
    }

    void OnBattleClickSkillBtn(params object[] args)
    {
        // Auto attack stops on any skill press, and the skill starts only after the current tap
        // attack finishes.
        int skillBtnIndex = (int)args[0];
        OnReleaseTapAttack();
        Timing.RunCoroutine(StartWaitTapAttackEnd(skillBtnIndex));
    }

    IEnumerator<float> StartWaitTapAttackEnd(int btnIndex)
    {
        // Polls isTapAttackMob once per frame; OnBattleSkillStart then applies its own gates.
        while (isTapAttackMob)
        {
            yield return Timing.WaitForOneFrame;
        }

        OnBattleSkillStart(btnIndex);
    }

    /// <summary>
    /// 等待接收到動畫事件
    /// </summary>
    IEnumerator<float> WaitAnimEvent(BattleAnimEvent animEvent, float maxWaitTime = 10f)
    {
        // Consumes one matching queued event. Returns early if the scene is gone or after
        // maxWaitTime seconds (10 by default), logging an error, so callers continue whether or
        // not the event came.
        while (!receivedAnimAtkEvent.Remove(animEvent))
        {
            if (!isBattleScene)
            {
                Debug.LogError("WaitAnimEvent: BattleScene is destroy");
                yield break;
            }

            maxWaitTime -= Time.deltaTime;
            if (maxWaitTime <= 0)
            {
                Debug.LogError("WaitAnimEvent: maxWaitTime, animEvent=" + animEvent);
                yield break;
            }

            yield return Timing.WaitForOneFrame;
        }
    }

    /// <summary>
    /// 顯示怪物死亡
    /// </summary>
    IEnumerator<float> State_ShowMobDie(BattleMobDieType dieType = BattleMobDieType.Normal)
    {
        // Locks attacks and hides retire and skill buttons while the death sequence runs.
        canAttackMob = false;
        EventManager.instance.SendEvent(EventManager.EventID.MenuUiEnableRetireBossBtn, false);
        EventManager.instance.SendEvent(EventManager.EventID.MenuUiEnableGroupSkillButton, false);

        // Only a Normal death sends BattleMobDie.
        if (dieType == BattleMobDieType.Normal)
        {
            EventManager.instance.SendEvent(EventManager.EventID.BattleMobDie, true);
        }

        {
            float waitTime = 10f;
            // Skill and partner attacks get up to 10 s to finish, then the fairy gets up to 10 s;
            // a timeout only logs and moves on.
            while (isSkillAttackMob || isPartnerAttackMob)
            {
                waitTime -= Time.deltaTime;
                if (waitTime < 0)
                {
                    Debug.LogError("State_ShowMobDie: isSkillAttackMob");
                    break;
                }
                yield return Timing.WaitForOneFrame;
            }
        }
        
        {
            float waitTime = 10f;
            while (isFairyAttackMob)
            {
                waitTime -= Time.deltaTime;
                if (waitTime < 0)
                {
                    Debug.LogError("State_ShowMobDie: isFairyAttackMob");
                    break;
                }
                yield return Timing.WaitForOneFrame;
            }
        }

        AreaCategory areaCategory = areaDicTable[currentAreaID].category;
        Vector2 startPartnerAndWeaponTuto = new Vector2(0, 0);
        // A fleeing mob gives no SP, items or ad chest and does not count toward the wave or the
        // realm counter.
        if (dieType != BattleMobDieType.Flee)
        {
            DropOutSp();
            startPartnerAndWeaponTuto = DropItemAndWeapon();
            // The ad chest drops only in minion areas and only once it has been armed.
            if (dropAdsChest && (areaCategory == AreaCategory.minion))
            {
                DropAdsChest();
            }
            EventManager.instance.SendEvent(EventManager.EventID.RealmCounter);
        }

        // Waits up to 15 s for the mob's MobDie animation event before continuing.
        yield return Timing.WaitUntilDone(Timing.RunCoroutine(WaitAnimEvent(BattleAnimEvent.MobDie, 15f)));

        // DropItemAndWeapon returns a vector whose x counts card drops and y counts weapon drops
        // that arrived while those tutorials are unfinished.
        if (startPartnerAndWeaponTuto.x != 0)
        {
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(TutorialManager.instance.StartTutorial(TutorialManager.TUTORIAL_STATE.SUMMON_PARTNER)));
        }
        if (startPartnerAndWeaponTuto.y != 0)
        {
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(TutorialManager.instance.StartTutorial(TutorialManager.TUTORIAL_STATE.WEAPON_LV_UP)));
        }

        UpdateMobHpBar(false);

        bool isComplete = false;
        if (dieType != BattleMobDieType.Flee)
        {
            // Adds one wave to the area and reports whether the wave total is reached.
            isComplete = UpdateQuestCompleteState();
        }
        
        // Map progress refresh: always in realms, skipped while a boss jump is pending, otherwise
        // sent.
        if (ZalvanoPlayerData.instance.SelectRealmIdx != -1 || ZalvanoPlayerData.instance.SelectGodRealmIdx != -1)
        {
            EventManager.instance.SendEvent(EventManager.EventID.MenuUiUpdateMap, areaDicTable[currentAreaID].areaname, GetQuestCompleteProgress());
        }
        else if (ZalvanoPlayerData.instance.CanJumpToBossArea)
        {
            //代表拿到王城或律時修行進度100(修行以外通常為60),不更新allbattle進度,避免被前端看見
        }
        else
        {
            EventManager.instance.SendEvent(EventManager.EventID.MenuUiUpdateMap, areaDicTable[currentAreaID].areaname, GetQuestCompleteProgress());
        }

        // Realm change and tower-top areas always take the completion path on the last wave; other
        // areas take it only when no boss jump is pending.
        bool checkCanJumpToBossArea = true;
        if (areaCategory == AreaCategory.realm_changearea || areaCategory == AreaCategory.boss_towertop)
        {
            checkCanJumpToBossArea = false;
        }
        else
        {
            //大于或律修行和討伐
            checkCanJumpToBossArea = ZalvanoPlayerData.instance.CanJumpToBossArea;
        }
        if (isComplete && !checkCanJumpToBossArea)
        {
            Debug.Log("quest complete");
            ZalvanoAnalyticsManager.LogArea(ZalvanoPlayerData.instance.CurrentAreaID.ToString());
            if (areaCategory == AreaCategory.boss_home || areaCategory == AreaCategory.boss_op || areaCategory == AreaCategory.boss_towertop)
            {
                ZalvanoAnalyticsManager.LogMap(ZalvanoPlayerData.instance.CurrentAreaID.ToString());
            }

            DestroyCurrentBattleMob();
            // Skill kills pass their button index cast to this type. Only non-negative die types
            // wait for SkillEnd, which the skill coroutines already queued, so this normally
            // returns at once.
            if (dieType >= 0)
            {
                yield return Timing.WaitUntilDone(Timing.RunCoroutine(WaitAnimEvent(BattleAnimEvent.SkillEnd)));
            }
            // Leftover events are dropped before the next area so old events cannot satisfy new
            // waits.
            receivedAnimAtkEvent.Clear();

            // Opening and tower-top boss clears collect the BattleCamera objects, which the next
            // preload reactivates.
            bool isOpening = areaCategory == AreaCategory.boss_op || areaCategory == AreaCategory.boss_towertop;
            if (isOpening)
            {
                listBattleCamera = GameObject.FindGameObjectsWithTag("BattleCamera");
            }

            yield return Timing.WaitUntilDone(Timing.RunCoroutine(State_ShowDialog(false, isOpening)));

            // Only the first unfinished tutorial in this chain is handled. The GOD_REALM case in
            // its area advances the saved area, starts the tutorial and exits without the category
            // switch below.
            if (!TutorialManager.instance.IsCompleteTutorial(TutorialManager.TUTORIAL_STATE.PROGRESS))
            {
                yield return Timing.WaitUntilDone(Timing.RunCoroutine(TutorialManager.instance.StartTutorial(TutorialManager.TUTORIAL_STATE.PROGRESS)));
                //下個教學排除戰鬥現象
            }
            else if (!TutorialManager.instance.IsCompleteTutorial(TutorialManager.TUTORIAL_STATE.GOD_REALM))
            {
                if (currentAreaID == ZalvanoDefineScriptableObject.instance.Tutiroal_Realm_AreaID)
                {
                    ZalvanoPlayerData.instance.CurrentAreaID++;
                    ZalvanoPlayerData.instance.LastAreaID = ZalvanoPlayerData.instance.CurrentAreaID;
                    Timing.RunCoroutine(TutorialManager.instance.StartTutorial(TutorialManager.TUTORIAL_STATE.GOD_REALM));
                    isShowMobDie = false;
                    yield break;
                }
            }
            else if (!TutorialManager.instance.IsCompleteTutorial(TutorialManager.TUTORIAL_STATE.FREE_MOON_MOON))
            {
                if (currentAreaID == ZalvanoDefineScriptableObject.instance.Tutiroal_FreeMoonMoon_AreaID)
                {
                    Timing.RunCoroutine(TutorialManager.instance.StartTutorial(TutorialManager.TUTORIAL_STATE.FREE_MOON_MOON));
                }
            }

            // Exit by area category. Each case either starts the next area, map or scene itself or
            // falls through to the clear of isShowMobDie and the save after the switch.
            switch (areaCategory)
            {
                case AreaCategory.minion:
                case AreaCategory.boss:
                    // A minion or boss area followed by a tower-top saves and goes through the map
                    // change; any other next area scrolls in within this map.
                    if (areaDicTable.ContainsKey(currentAreaID + 1))
                    {
                        AreaCategory nextCategory = areaDicTable[currentAreaID + 1].category;
                        if (nextCategory == AreaCategory.boss_towertop)
                        {
                            ZalvanoPlayerData.SaveToPlayerPrefs(true);
                            Timing.RunCoroutine(State_GotoNextAreaMap(true));
                            isShowMobDie = false;
                            yield break;
                        }
                    }

                    UpdateHometopSetting(currentAreaID);
                    Timing.RunCoroutine(State_GotoNextAreaPos());
                    isShowMobDie = false;
                    break;
                // A changearea boss saves the cleared map and moves to the next map with the quest
                // clear animation.
                case AreaCategory.boss_changearea:
                    ZalvanoPlayerData.instance.SaveClearMap(areaDicTable[currentAreaID].mapid);
                    UpdateHometopSetting(currentAreaID);
                    Timing.RunCoroutine(State_GotoNextAreaMap(true, true));
                    isShowMobDie = false;
                    break;
                case AreaCategory.boss_op:  //序章第一次通關
                    // Repeat clears move the saved area one step if that area exists and go home
                    // after 1 s; the first clear below plays the opening movie first.
                    if (ZalvanoPlayerData.instance.isClearPrologue)
                    {
                        if (areaDicTable.ContainsKey(currentAreaID + 1))
                        {
                            ZalvanoPlayerData.instance.CurrentAreaID += 1;
                            ZalvanoPlayerData.instance.LastAreaID = ZalvanoPlayerData.instance.CurrentAreaID;
                        }

                        yield return Timing.WaitForSeconds(1);
                        ChangeToHomeTopScene();
                    }
                    else
                    {
                        ZalvanoPlayerData.instance.isClearPrologue = true;
                        ZalvanoPlayerData.instance.SaveClearMap(areaDicTable[currentAreaID].mapid);
                        UpdateHometopSetting(currentAreaID);
                        // The back button is blocked while the movie plays and restored in the
                        // movie's end callback, after the scene change starts.
                        UIManager.instance.StopUseBackBtn = true;
                        //開場劇情動畫
                        UIManager.instance.OpenUI<MoviePlayerUI>("UI/ui_movieplayer", (ui) =>
                        {
                            ui.Setup(() =>
                            {
                                Debug.Log("===OP END===");
                                if (areaDicTable.ContainsKey(currentAreaID + 1))
                                {
                                    ZalvanoPlayerData.instance.CurrentAreaID += 1;
                                    ZalvanoPlayerData.instance.LastAreaID = ZalvanoPlayerData.instance.CurrentAreaID;
                                }
                                ChangeToHomeTopScene();
                                UIManager.instance.StopUseBackBtn = false;
                            });
                        }, UIManager.TransferEffect.NONE, false);
                    } 
                    break;

                case AreaCategory.boss_home:
                    // Home boss: saves the map and advances the saved area, then shows quest
                    // clear, runs hero and partner off, and goes home once the clear animation
                    // reports it is done.
                    ZalvanoPlayerData.instance.SaveClearMap(areaDicTable[currentAreaID].mapid);
                    UpdateHometopSetting(currentAreaID);
                    if (areaDicTable.ContainsKey(currentAreaID + 1))
                    {
                        ZalvanoPlayerData.instance.CurrentAreaID += 1;
                        ZalvanoPlayerData.instance.LastAreaID = ZalvanoPlayerData.instance.CurrentAreaID;
                    }
                    isShowingQuestClear = true;
                    yield return Timing.WaitForSeconds(ZalvanoDefineScriptableObject.instance.QuestClearPauseTime);
                    EventManager.instance.SendEvent(EventManager.EventID.BattleShowQuestClear);
                    if (currentPartnerAnimController != null)
                    {
                        currentPartnerAnimController.Run(true);
                    }
                    characterControllerBase.PlayRun();
                    // Both tween to x 1440 over 2 s; the 4 s wait covers the tween before the
                    // partner leaves.
                    LeanTween.moveLocalX(offsetZalvano, 1440, 2f);
                    LeanTween.moveLocalX(partnerOffset.gameObject, 1440, 2f);
                    yield return Timing.WaitForSeconds(4);
                    if (currentPartnerAnimController != null)
                    {
                        currentPartnerAnimController.Moveout(true);
                        currentPartnerAnimController = null;
                    }
                    while (isShowingQuestClear)
                    {
                        yield return Timing.WaitForOneFrame;
                    }
                    yield return Timing.WaitForSeconds(0.2f);
                    ChangeToHomeTopScene();
                    break;
                case AreaCategory.debug:
                    Timing.RunCoroutine(State_DebugGotoNextAreaPos());
                    isShowMobDie = false;
                    break;
                case AreaCategory.boss_towertop:
                case AreaCategory.realm_changearea:
                    // God realm cleared: the saved area returns to where the player left, the
                    // clear is saved and logged, then the same quest clear and run-off sequence
                    // leads home.
                    if (isComplete && ZalvanoPlayerData.instance.SelectGodRealmIdx != -1)
                    {
                        ZalvanoPlayerData.instance.CurrentAreaID = ZalvanoPlayerData.instance.LastAreaID;
                        ZalvanoPlayerData.instance.SaveClearGodRealm();
                        ZalvanoAnalyticsManager.LogGodRealm("clear", ZalvanoPlayerData.instance.SelectGodRealmIdx.ToString());
                        isShowingQuestClear = true;
                        yield return Timing.WaitForSeconds(ZalvanoDefineScriptableObject.instance.QuestClearPauseTime);

                        EventManager.instance.SendEvent(EventManager.EventID.BattleShowQuestClear);
                        // Only realm change areas run off; a tower-top god realm goes home without
                        // moving.
                        if (areaCategory == AreaCategory.realm_changearea)//寳箱結束後回家型態無跳躍
                        {
                            if (currentPartnerAnimController != null)
                            {
                                currentPartnerAnimController.Run(true);
                            }
                            characterControllerBase.PlayRun();
                            LeanTween.moveLocalX(offsetZalvano, 1440, 2f);
                            LeanTween.moveLocalX(partnerOffset.gameObject, 1440, 2f);
                            yield return Timing.WaitForSeconds(4);
                            if (currentPartnerAnimController != null)
                            {
                                currentPartnerAnimController.Moveout(true);
                                currentPartnerAnimController = null;
                            }
                        }

                        while (isShowingQuestClear)
                        {
                            yield return Timing.WaitForOneFrame;
                        }
                        yield return Timing.WaitForSeconds(0.2f);
                        ChangeToHomeTopScene();
                    }
                    else if (isComplete && ZalvanoPlayerData.instance.SelectRealmIdx != -1)
                    {
                        // Realm cleared: currentAreaID is set one below the area the player left,
                        // so State_GotoNextAreaMap's increment lands back on it. With LastAreaID
                        // 40 this sets 39 and the map change returns to 40.
                        currentAreaID = ZalvanoPlayerData.instance.LastAreaID - 1;
                        int realmIdx = ZalvanoPlayerData.instance.SelectRealmIdx;

                        ZalvanoAnalyticsManager.LogRealm("clear", ZalvanoPlayerData.instance.ListRealmId[realmIdx].ToString());

                        // The realm entry and its remaining time are removed at the same index so
                        // the two lists stay aligned.
                        ZalvanoPlayerData.instance.ListRealmId.RemoveAt(realmIdx);
                        ZalvanoPlayerData.instance.ListRealmRemainTime.RemoveAt(realmIdx);
                        ZalvanoPlayerData.instance.SelectRealmIdx = -1;

                        EventManager.instance.SendEvent(EventManager.EventID.RealmClearTimeOver);

                        // currentAreaID + 2 is the area after the one left. If that area was at
                        // 100% and the next is a boss type, the boss jump is granted again.
                        if (ZalvanoPlayerData.instance.LastAreaProgress == 100 && areaDicTable.ContainsKey(currentAreaID + 2))
                        {
                            //跳躍型態的關卡 可以進行跳躍, 更新跳躍按鈕
                            if (areaDicTable[currentAreaID + 2].category == AreaCategory.boss_changearea)
                            {
                                ZalvanoPlayerData.instance.CanJumpToBossArea = true;
                            }
                            else if (areaDicTable[currentAreaID + 2].category == AreaCategory.boss)
                            {
                                ZalvanoPlayerData.instance.CanJumpToBossArea = true;
                            }
                            else if (areaDicTable[currentAreaID + 2].category == AreaCategory.boss_home)
                            {
                                ZalvanoPlayerData.instance.CanJumpToBossArea = true;
                            }
                            else if (areaDicTable[currentAreaID + 2].category == AreaCategory.boss_towertop)
                            {
                                ZalvanoPlayerData.instance.CanJumpToBossArea = true;
                            }
                        }

                        //realm_changearea最終關不會播放清除動畫, 因此跳過這段
                        Timing.RunCoroutine(State_GotoNextAreaMap(true, true));
                    }
                    else if (areaCategory == AreaCategory.boss_towertop && isComplete && !ZalvanoPlayerData.instance.CanJumpToBossArea)
                    {
                        //代表打完王城100%(ZalvanoPlayerData.instance.CanJumpToBossArea)後99%的小怪 代表第一次進入王城
                        ZalvanoPlayerData.instance.SaveClearMap(areaDicTable[currentAreaID].mapid);
                        UpdateHometopSetting(currentAreaID, true);
                        ZalvanoPlayerData.instance.CurrentAreaID = -1;
                        ZalvanoPlayerData.instance.LastAreaID = -1;
                        ZalvanoPlayerData.instance.UnlockPartner(713);  //解鎖夥伴: 尤斯提納
                        TipManager.instance.SaveHomeSettingTarget(713);
                        yield return Timing.WaitUntilDone(Timing.RunCoroutine(SceneManager.instance.StartOpenEdLoadingUI()));
                        yield return Timing.WaitForSeconds(1f);
                        ChangeToHomeTopScene();
                    }
                    // 大於或律關卡沒有事件或重把近中被清除還卡在區域最後一隻怪需跳轉
                    else if (areaCategory == AreaCategory.realm_changearea && isComplete)//資料異常跳轉
                    {
                        Debug.LogWarning("紀錄異常");
                        bool backHome = false;
                        if (areaDicTable.ContainsKey(ZalvanoPlayerData.instance.LastAreaID))
                        {
                            if (areaDicTable[ZalvanoPlayerData.instance.LastAreaID].category != AreaCategory.realm_changearea)
                            {
                                currentAreaID = ZalvanoPlayerData.instance.LastAreaID - 1;
                                Timing.RunCoroutine(State_GotoNextAreaMap(true, true));
                            }
                            else
                            {
                                backHome = true;
                            }
                        }
                        else
                        {
                            backHome = true;
                        }
                        if (backHome)//資料完全異常 回家清除紀錄和時間
                        {
                            ZalvanoPlayerData.instance.CurrentAreaID = -1;
                            ZalvanoPlayerData.instance.LastAreaID = -1;
                            ZalvanoPlayerData.instance.SelectRealmIdx = -1;
                            ZalvanoPlayerData.instance.SelectGodRealmIdx = -1;
                            isShowingQuestClear = true;
                            yield return Timing.WaitForSeconds(ZalvanoDefineScriptableObject.instance.QuestClearPauseTime);

                            EventManager.instance.SendEvent(EventManager.EventID.BattleShowQuestClear);
                            if (areaCategory == AreaCategory.realm_changearea)//寳箱結束後回家型態無跳躍
                            {
                                if (currentPartnerAnimController != null)
                                {
                                    currentPartnerAnimController.Run(true);
                                }
                                characterControllerBase.PlayRun();
                                LeanTween.moveLocalX(offsetZalvano, 1440, 2f);
                                LeanTween.moveLocalX(partnerOffset.gameObject, 1440, 2f);
                                yield return Timing.WaitForSeconds(4);
                                if (currentPartnerAnimController != null)
                                {
                                    currentPartnerAnimController.Moveout(true);
                                    currentPartnerAnimController = null;
                                }
                            }

                            while (isShowingQuestClear)
                            {
                                yield return Timing.WaitForOneFrame;
                            }
                            yield return Timing.WaitForSeconds(0.2f);
                            ChangeToHomeTopScene();
                        }
                    }
                    break;
                default:
                    Debug.LogWarning("areaCategory=" + areaCategory);
                    isShowMobDie = false;
                    break;
            }
            // Cleared here for every case that did not already leave, then the player data is
            // saved.
            isShowMobDie = false;
            ZalvanoPlayerData.SaveToPlayerPrefs(true);
            yield break;
        }
        else if (areaCategory == AreaCategory.minion || areaCategory == AreaCategory.boss)
        {
            // A regular area kill clears any realm selection. isPause takes RealmFinder's
            // kill-amount check, which pauses battle when it returns true.
            ZalvanoPlayerData.instance.SelectRealmIdx = -1;
            isPause = realmFinder.CheckReachKillAmount();  //大陸清除條件暫停
        }
        // Normal next-mob path: remove the mob, wait for the queued SkillEnd, drop leftover
        // events, then spawn.
        DestroyCurrentBattleMob();
        if (dieType >= 0)
        {
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(WaitAnimEvent(BattleAnimEvent.SkillEnd)));
        }
        receivedAnimAtkEvent.Clear();
        isShowMobDie = false;

        if (isShowNextPhaseMob)
        {
            Debug.LogError("State_ShowNextPhaseMob 不可重複");
        }
        else
        {
            // The character level-up tutorial starts once SP reaches 9 and the tutorial is still
            // open.
            if (ZalvanoPlayerData.instance.SP >= 9 && !TutorialManager.instance.IsCompleteTutorial(TutorialManager.TUTORIAL_STATE.CHARACTER_LV_UP))
            {
                yield return Timing.WaitUntilDone(Timing.RunCoroutine(TutorialManager.instance.StartTutorial(TutorialManager.TUTORIAL_STATE.CHARACTER_LV_UP)));
            }
            isShowNextPhaseMob = true;
            Timing.RunCoroutine(State_ShowNextPhaseMob());
        }
    }

    /// <summary>
    /// 顯示角色死亡
    /// </summary>
    IEnumerator<float> State_ShowPlayerDieUI()
    {
        // The retire UI shows the continue cost, and its pay button is usable only when Violet is
        // at least that cost.
        Debug.Log("State_ShowPlayerDieUI");
        canAttackMob = false;

        UIManager.instance.OpenUI<RetireUI>("UI/ui_retire", (comp) =>
        {
            retireUI = comp.gameObject;
            EventManager.instance.SendEvent(EventManager.EventID.UpdateVioletAmountWindow, true);
            comp.textCost.text = comp.violetCost.ToString();
            comp.costBtn.interactable = ZalvanoPlayerData.instance.Violet >= comp.violetCost ? true : false;
        }, UIManager.TransferEffect.ANIMATION);

        yield break;
    }

    /// <summary>
    /// 顯示下個攻擊怪物
    /// </summary>
    IEnumerator<float> State_ShowNextPhaseMob(bool showDialog = false)
    {
        Debug.Log("State_ShowNextPhaseMob");
        // Refills HP before each mob. Map text: a realm area shows wave progress; a pending boss
        // jump shows a full bar (1f); otherwise wave progress.
        characterControllerBase.RevertHP(-1);
        if (ZalvanoPlayerData.instance.LastAreaID != currentAreaID)
        {
            EventManager.instance.SendEvent(EventManager.EventID.MenuUiUpdateMap, areaDicTable[currentAreaID].areaname, GetQuestCompleteProgress());
        }
        else if (ZalvanoPlayerData.instance.CanJumpToBossArea)
        {
            EventManager.instance.SendEvent(EventManager.EventID.MenuUiUpdateMap, areaDicTable[currentAreaID].areaname, 1f);
            //代表拿到王城或律時修行進度100(修行以外通常為60),不更新allbattle進度,避免被前端看見
        }
        else
        {
            EventManager.instance.SendEvent(EventManager.EventID.MenuUiUpdateMap, areaDicTable[currentAreaID].areaname, GetQuestCompleteProgress());
        }

        // Before dialog plays only when the caller asked for it (area entrances).
        if (showDialog)
        {
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(State_ShowDialog(true)));
        }
        EventManager.instance.SendEvent(EventManager.EventID.MenuUiEnableJumpToBossBtn, ZalvanoPlayerData.instance.CanJumpToBossArea);
        
        // Spawns the mob hidden, then shows it and waits up to 10 s for its MobShow animation
        // event.
        yield return Timing.WaitUntilDone(Timing.RunCoroutine(LoadRandomMobResource()));
        currentBattleMobData.mob_offset.SetActive(true);
        yield return Timing.WaitUntilDone(Timing.RunCoroutine(WaitAnimEvent(BattleAnimEvent.MobShow)));

        // The retire button appears only for the boss categories listed here.
        if (areaDicTable[currentAreaID].category == AreaCategory.boss 
            || areaDicTable[currentAreaID].category == AreaCategory.boss_changearea 
            || areaDicTable[currentAreaID].category == AreaCategory.boss_op
            || areaDicTable[currentAreaID].category == AreaCategory.boss_home
            || areaDicTable[currentAreaID].category == AreaCategory.boss_towertop)
        {
            EventManager.instance.SendEvent(EventManager.EventID.MenuUiEnableRetireBossBtn, true);
        }

        UpdateMobHpBar(true);
        // Flags clear only after the entrance finishes, so attacks and a second spawn stay blocked
        // until then; any leftover skill flag is also forced false.
        isShowNextPhaseMob = false;
        isSkillAttackMob = false;
        canAttackMob = true;
        EventManager.instance.SendEvent(EventManager.EventID.MenuUiEnableGroupSkillButton, true);
    }

    IEnumerator<float> State_GotoPrevAreaPos()
    {
        UpdateMobHpBar(false);

        // Two decrements: the first one is used for the map text of the previous area, the second
        // lets State_GotoNextAreaPos's ++ land back on it. From 12 the text shows 11, the camera
        // jumps to area 10, and the scroll then moves it to 11.
        currentAreaID--;
        if (ZalvanoPlayerData.instance.SelectRealmIdx != -1)
        {
            EventManager.instance.SendEvent(EventManager.EventID.MenuUiUpdateMap, areaDicTable[currentAreaID].areaname, GetQuestCompleteProgress());
        }
        else if (ZalvanoPlayerData.instance.CanJumpToBossArea)
        {
            //可跳躍時不更新進度
        }
        else
        {
            EventManager.instance.SendEvent(EventManager.EventID.MenuUiUpdateMap, areaDicTable[currentAreaID].areaname, GetQuestCompleteProgress());
        }

        currentAreaID--;
        // Untweened move with the fade, so the camera jumps to the area before the target.
        yield return Timing.WaitUntilDone(Timing.RunCoroutine(MoveBattleBgLocalX(false, true)));
        DestroyCurrentBattleMob();

        UpdateCharacterHpBar(false);
        Debug.Log("State_GotoPrevAreaPos: currentAreaID=" + currentAreaID);
        Timing.RunCoroutine(State_GotoNextAreaPos());

        // Closes the retire UI if State_ShowPlayerDieUI opened one.
        if (null != retireUI)
        {
            UIManager.instance.CloseUI(retireUI, null, UIManager.TransferEffect.FADE);
            EventManager.instance.SendEvent(EventManager.EventID.UpdateVioletAmountWindow, false);
            retireUI = null;
        }
    }

    IEnumerator<float> State_DebugGotoNextAreaPos()
    {
        Debug.Log("State_DebugGotoNextAreaPos");
        canAttackMob = false;

        // Debug flow always uses area 0 and stops if the table has no such area.
        currentAreaID = 0;
        if (!areaDicTable.ContainsKey(currentAreaID))
        {
            Debug.LogError("Can't find debug area in table");
            yield break;
        }
        ZalvanoPlayerData.instance.CurrentAreaID = currentAreaID;
        while (isPartnerAttackMob)
        {
            Debug.LogError("State_DebugGotoNextAreaPos: isPartnerAttackMob");
            yield return Timing.WaitForOneFrame;
        }
        if (isShowNextPhaseMob)
        {
            Debug.LogError("State_ShowNextPhaseMob 不可重複");
        }
        else
        {
            isShowNextPhaseMob = true;
            Timing.RunCoroutine(State_ShowNextPhaseMob(true));
        }
    }

    IEnumerator<float> State_GotoNextAreaPos()
    {
        canAttackMob = false;
        // Advances one area and records it as the last area with progress 0. A missing id leaves
        // attacks locked and returns.
        currentAreaID++;
        Debug.Log("State_GotoNextArea: currentAreaID=" + currentAreaID);
        ZalvanoPlayerData.instance.LastAreaID = currentAreaID;
        ZalvanoPlayerData.instance.LastAreaProgress = 0;

        if (!areaDicTable.ContainsKey(currentAreaID))
        {
            Debug.LogWarning("ALL level END");
            yield break;
        }
        ZalvanoPlayerData.instance.CurrentAreaID = currentAreaID;
        // Resets the new area's wave counter before any mob spawns.
        GetQuestCompleteList();
        // Waits for a partner attack to end, then hero and partner run while the camera scrolls
        // one area, then the next mob enters with its before dialog.
        while (isPartnerAttackMob)
        {
            Debug.LogError("State_GotoNextAreaPos: isPartnerAttackMob");
            yield return Timing.WaitForOneFrame;
        }

        if (currentPartnerAnimController != null)
        {
            currentPartnerAnimController.Run(true);
        }
        characterControllerBase.PlayRun();
        yield return Timing.WaitUntilDone(Timing.RunCoroutine(MoveBattleBgLocalX(true)));

        if (currentPartnerAnimController != null)
        {
            currentPartnerAnimController.Run(false);
        }
        characterControllerBase.PlayIdle();

        if (isShowNextPhaseMob)
        {
            Debug.LogError("State_ShowNextPhaseMob 不可重複");
        }
        else
        {
            isShowNextPhaseMob = true;
            Timing.RunCoroutine(State_ShowNextPhaseMob(true));
        }
    }

    IEnumerator<float> State_GotoNextAreaMap(bool moveoutAnimation = true, bool needPlaySpineQuestClear = false)
    {
        UpdateCharacterHpBar(true);

        // Moves past the last area of the map. LastAreaID is updated only outside realms so a
        // realm clear keeps the area to return to. Past the end of the table, ResetCurrentAreaID
        // supplies the area to use.
        currentAreaID++;
        if (ZalvanoPlayerData.instance.SelectRealmIdx == -1 && ZalvanoPlayerData.instance.SelectGodRealmIdx == -1)
        {
            ZalvanoPlayerData.instance.LastAreaID = currentAreaID;
        }
        Debug.Log("State_GotoNextAreaMap: currentAreaID=" + currentAreaID);
        if (!areaDicTable.ContainsKey(currentAreaID))
        {
            Debug.LogWarning("ALL level END");
            ZalvanoPlayerData.instance.ResetCurrentAreaID();
            currentAreaID = ZalvanoPlayerData.instance.CurrentAreaID;
        }
        fairyAnimController.HideFairy();
        ZalvanoPlayerData.instance.CurrentAreaID = currentAreaID;

        // Quest clear is shown only when asked; the loop below waits for its complete event in
        // both branches.
        if (needPlaySpineQuestClear)
        {
            isShowingQuestClear = true;
            yield return Timing.WaitForSeconds(ZalvanoDefineScriptableObject.instance.QuestClearPauseTime);

            EventManager.instance.SendEvent(EventManager.EventID.BattleShowQuestClear);
        }

        // With the run-off, hero and partner tween to x 1440 over 2 s and the partner is removed
        // after 4 s; without it the partner leaves at once.
        if (moveoutAnimation)
        {
            if (currentPartnerAnimController != null)
            {
                currentPartnerAnimController.Run(true);
            }
            characterControllerBase.PlayRun();
            LeanTween.moveLocalX(offsetZalvano, 1440, 2f);
            LeanTween.moveLocalX(partnerOffset.gameObject, 1440, 2f);
            yield return Timing.WaitForSeconds(4);
            if (currentPartnerAnimController != null)
            {
                currentPartnerAnimController.Moveout(true);
                currentPartnerAnimController = null;
            }
            characterControllerBase.PlayIdle();
        }
        else
        {
            if (currentPartnerAnimController != null)
            {
                currentPartnerAnimController.Moveout(true);
                currentPartnerAnimController = null;
            }
        }

        while (isShowingQuestClear)
        {
            yield return Timing.WaitForOneFrame;
        }
        // Full Setup for the new area starts the load chain again; the ads reward tip check
        // follows.
        Setup(currentAreaID);
        TipManager.instance.CheckAdsRewardTime();
    }

    IEnumerator<float> State_ShowDialog(bool beforeOrAfterDialog, bool isOPMode = false)
    {
        // Global debug switch that skips every dialog.
        if (ZalvanoDefineScriptableObject.instance.DialogIgnoreMode)
        {
            Debug.LogWarning("Ignore Dialog.");
            yield break;
        }

        string dialogCategory = string.Empty;
        // Chooses the before or after dialog id of the area. An id of "0" or one already in the
        // read list plays nothing.
        if (beforeOrAfterDialog)
        {
            dialogCategory = areaDicTable[currentAreaID].dialog_category_before;
        }
        else
        {
            dialogCategory = areaDicTable[currentAreaID].dialog_category_after;
        }

        if (dialogCategory == "0" || ZalvanoPlayerData.instance.ListReadedStoryID.Contains(dialogCategory))
        {
            yield break;
        }

        UnityEngine.Debug.LogFormat("State_ShowDialog: beforeOrAfterDialog={0}, currentAreaID={1}", beforeOrAfterDialog, currentAreaID);
        //等待UIManager將UI都清完
        while (UIManager.instance.UiDataList.Count != 0 || TutorialManager.instance.IsDoingTutorial())
        {
            yield return Timing.WaitForOneFrame;
        }

        yield return Timing.WaitForSeconds(1);

        //顯示EventTouchUI
        EventManager.instance.SendEvent(EventManager.EventID.MenuUiEnableEventTouchUI);
        isShowEventTouch = true;
        while (isShowEventTouch)
        {
            yield return Timing.WaitForOneFrame;
        }

        // The dialog manager loads asynchronously; its end callback clears isShowDialog and the
        // loop waits on that.
        bool isShowDialog = true;
        ResourceManager.instance.LoadGameObject<DialogManager2>("Dialog/DialogManager2", (comp) =>
        {
            comp.StartDialog(dialogCategory, (dialogID) =>
            {
                isShowDialog = false;
            }, isOPMode);
        });

        while (isShowDialog)
        {
            yield return Timing.WaitForOneFrame;
        }
    }

    IEnumerator<float> State_ShowReward()
    {
        characterControllerBase.PlayRun();
        LeanTween.moveLocalX(offsetZalvano, 1440, 2f);
        yield return Timing.WaitForSeconds(4);
        characterControllerBase.PlayIdle();
        yield break;
    }

    void OnBattleJumpToRealmArea(params object[] args)
    {
        // Outside a realm challenge, or while a skill, entrance or death is playing, the request
        // only unpauses battle and does nothing else.
        if (!realmFinder.isChallenge || isSkillAttackMob || isShowNextPhaseMob || isShowMobDie)
        {
            isPause = false;
            return;
        }
        canAttackMob = false;
        // The current area is saved as the area to return to after the realm.
        ZalvanoPlayerData.instance.LastAreaID = currentAreaID;
        UpdateMobHpBar(false);
        Timing.RunCoroutine(State_GoRealmArea());
    }

    void DestroyCurrentBattleMob()
    {
        // Destroys the whole offset object, and nulling the field is what the spawn wait in
        // LoadRandomMobResource relies on.
        if (currentBattleMobData != null)
        {
            Destroy(currentBattleMobData.mob_offset);
            currentBattleMobData = null;
        }
    }

    IEnumerator<float> State_GoRealmArea()
    {
        EventManager.instance.SendEvent(EventManager.EventID.OnEnableRealmBtn, false);

        // An unknown realm area only logs an error and moves nothing.
        if (areaDicTable.ContainsKey(realmFinder.selectRealmAreaId))
        {
            UpdateCharacterHpBar(true);

            fairyAnimController.HideFairy();
            ZalvanoPlayerData.instance.CurrentAreaID = realmFinder.selectRealmAreaId;
            ZalvanoPlayerData.instance.SelectRealmIdx = realmFinder.selectIdx;
            ZalvanoAnalyticsManager.LogRealm("enter", ZalvanoPlayerData.instance.ListRealmId[realmFinder.selectIdx].ToString());

            // Progress stored for the area left: 100 when a boss jump is pending, otherwise wave
            // fraction × 100, e.g. 3 of 5 waves stores 60.
            if (ZalvanoPlayerData.instance.CanJumpToBossArea)  //這個區域可以跳躍代表通關, 跳入大陸開100%
            {
                ZalvanoPlayerData.instance.LastAreaProgress = 100;
                EventManager.instance.SendEvent(EventManager.EventID.MenuUiEnableJumpToBossBtn, false);
            }
            else
            {
                ZalvanoPlayerData.instance.LastAreaProgress = (int)(GetQuestCompleteProgress() * 100);
            }
            ZalvanoPlayerData.SaveToPlayerPrefs(false);

            DestroyCurrentBattleMob();
            if (currentPartnerAnimController != null)
            {
                currentPartnerAnimController.Run(true);
            }
            characterControllerBase.PlayRun();
            LeanTween.moveLocalX(offsetZalvano, 1440, 2f);
            LeanTween.moveLocalX(partnerOffset.gameObject, 1440, 2f);
            // Hero and partner run off for 4 s; battle is unpaused, the partner removed, and Setup
            // loads the realm area.
            yield return Timing.WaitForSeconds(4);

            isPause = false;
            if (currentPartnerAnimController != null)
            {
                currentPartnerAnimController.Moveout(true);
                currentPartnerAnimController = null;
            }
            characterControllerBase.PlayIdle();
            Setup(realmFinder.selectRealmAreaId);
        }
        else
        {
            UnityEngine.Debug.LogError("Can't find Select Realm ID :" + realmFinder.selectRealmAreaId);
        }
    }

    void OnBattleDropOutAdsSp(params object[] args)
    {
        // Splits an ad SP reward into 50 coins; SP is credited at once and each coin carries a
        // share. The last coin adds the remainder: 1234 SP gives 49 coins of 24 and one of 24 + 34
        // = 58, summing to 1234.
        int sp = (int)args[0];
        int batchNum = 50;  //將sp分成幾批次
        ZalvanoPlayerData.instance.SP += sp;
        EventManager.instance.SendEvent(EventManager.EventID.LogUISetMessage, LogUIItemType.SP, sp);
        for (int i = 0; i < batchNum; i++)
        {
            GameObjectPoolData poolData = GameObjectPoolManager.instance.EnableGameObject(KEY_BATLE_DROPOUT_SP, spOffset.gameObject);
            // Coins scatter within ±70 horizontally and ±30 around -90 vertically of the SP layer.
            poolData.go.transform.localPosition = new Vector3(UnityEngine.Random.Range(-70, 70),
                                                          UnityEngine.Random.Range(-30, 30) - 90, 0);
            int rand = UnityEngine.Random.Range(0, 3);
            Animator dropoutAnimator = poolData.go.GetComponentInChildren<Animator>();
            dropoutAnimator.enabled = true;
            switch (rand)
            {
                case 0:
                    dropoutAnimator.Play(HASH_ANIM_COIN_0, 0, 0);
                    break;
                case 1:
                    dropoutAnimator.Play(HASH_ANIM_COIN_1, 0, 0);
                    break;
                case 2:
                    dropoutAnimator.Play(HASH_ANIM_COIN_2, 0, 0);
                    break;
                default:
                    Debug.LogError("error randomNum=" + rand);
                    break;
            }

            long coinSp = 0;
            if (i == batchNum - 1)
            {
                coinSp = sp / batchNum + (sp % batchNum);
            }
            else
            {
                coinSp = sp / batchNum;
            }

            poolData.go.GetComponentInChildren<CoinDropout>().Setup(coinSp, poolData);
        }
        TipManager.instance.CheckCharacterLvTip();
    }

    void DropOutSp(bool isFairyAttack = false)
    {
        //SP
        int batchNum = currentBattleMobData.sp_num;
        int totalSp = currentBattleMobData.sp;
        totalSp = (int)(totalSp * characterControllerBase.PartnerSP);

        // Fairy drops ignore the mob: total is max(level² × multiplier, 100), then scaled by the
        // fairy SP bonus. Level 5 with multiplier 3 gives 75, raised to 100.
        if (isFairyAttack)
        {
            //小精靈掉落SP數量
            batchNum = ZalvanoDefineScriptableObject.instance.fairyDropSpNum;
            totalSp = Mathf.Max(currentPlayerCharacterData.Level * currentPlayerCharacterData.Level * ZalvanoDefineScriptableObject.instance.fairyDropSpMultiplier, 100);
            totalSp = (int)(totalSp * characterControllerBase.PartnerFairySP);
            ZalvanoPlayerData.instance.SP += totalSp;
        }
        else
        {
            ZalvanoPlayerData.instance.SP += totalSp;
        }

        EventManager.instance.SendEvent(EventManager.EventID.LogUISetMessage, LogUIItemType.SP, totalSp);

        // Same split as ad SP: equal shares, remainder on the last coin. A batch count of 0 spawns
        // no coins, but the SP is still credited above.
        for (int i = 0; i < batchNum; i++)
        {
            GameObjectPoolData poolData = GameObjectPoolManager.instance.EnableGameObject(KEY_BATLE_DROPOUT_SP, spOffset.gameObject);
            poolData.go.transform.localPosition = new Vector3(UnityEngine.Random.Range(-70, 50) + 235,
                                                          UnityEngine.Random.Range(-60, 50) - 121, 0);
            int rand = UnityEngine.Random.Range(0, 3);
            Animator dropoutAnimator = poolData.go.GetComponentInChildren<Animator>();
            dropoutAnimator.enabled = true;
            switch (rand)
            {
                case 0:
                    dropoutAnimator.Play(HASH_ANIM_COIN_0, 0, 0);
                    break;
                case 1:
                    dropoutAnimator.Play(HASH_ANIM_COIN_1, 0, 0);
                    break;
                case 2:
                    dropoutAnimator.Play(HASH_ANIM_COIN_2, 0, 0);
                    break;
                default:
                    Debug.LogError("error randomNum=" + rand);
                    break;
            }

            long coinSp = 0;
            if (i == batchNum - 1)
            {
                coinSp = totalSp / batchNum + (totalSp % batchNum);
            }
            else
            {
                coinSp = totalSp / batchNum;
            }

            poolData.go.GetComponentInChildren<CoinDropout>().Setup(coinSp, poolData);
        }
        TipManager.instance.CheckCharacterLvTip();
        TipManager.instance.CheckWeaponTipState();
    }

    Vector2 DropItemAndWeapon()
    {
        Vector2 startPartnerAndWeaponTuto = new Vector2(0, 0);

        List<DropgroupData> dropDataList = null;
        // Until IsNoFirstDrop reports true for this mob id, the first-drop group is used; both
        // calls pass the partner card drop bonus.
        if (ZalvanoPlayerData.instance.IsNoFirstDrop(currentBattleMobData.mobid))
        {
            dropDataList = dropgroupTable.GetDropgroupDataListByDropGroupId(currentBattleMobData.dropGroupId, characterControllerBase.PartnerCardDrop);
        }
        else
        {
            dropDataList = dropgroupTable.GetDropgroupDataListByDropGroupId(currentBattleMobData.dropGroupIdFirst, characterControllerBase.PartnerCardDrop);
        }

        for (int i = 0; i < dropDataList.Count; i++)
        {
            DropgroupData dropData = dropDataList[i];
            // Items and cards are added to inventory. Card category items show the card drop and
            // count toward the partner tutorial; other items show the mine drop.
            switch (dropData.type)
            {
                case DropgroupType.item:
                case DropgroupType.card:
                    ItemData itemData = itemTable[dropData.itemId];
                    ZalvanoPlayerData.instance.AddItemCount(dropData.itemId, dropData.count);
                    EventManager.instance.SendEvent(EventManager.EventID.LogUISetMessage, LogUIItemType.ITEM, itemData.name, dropData.count, itemData.icon);
                    //mine
                    if (itemData.category == ItemCategory.card)
                    {
                        //card
                        if (!TutorialManager.instance.IsCompleteTutorial(TutorialManager.TUTORIAL_STATE.SUMMON_PARTNER))
                        {
                            startPartnerAndWeaponTuto += new Vector2(1, 0);
                        }
                        TipManager.instance.CheckPartnerCardState();
                        cardOffset.SetActive(true);
                        cardOffset.GetComponentInChildren<ItemDropout>().Setup(0, null);
                    }
                    else
                    {
                        TipManager.instance.CheckWeaponTipState();
                        mineOffset.SetActive(true);
                        mineOffset.GetComponentInChildren<ItemDropout>().Setup(0, null);
                    }
                    SoundManager.instance.PlaySound("lvup_general");
                    break;
                // Weapons are added by id and count toward the weapon level tutorial while it is
                // unfinished.
                case DropgroupType.weapon:
                    WeaponData weaponData = weaponTable[dropData.itemId];
                    ZalvanoPlayerData.instance.AddWeapon(weaponData.id);
                    EventManager.instance.SendEvent(EventManager.EventID.LogUISetMessage, LogUIItemType.WEAPON, weaponData.name, weaponData.icon);
                    if (!TutorialManager.instance.IsCompleteTutorial(TutorialManager.TUTORIAL_STATE.WEAPON_LV_UP))
                    {
                        startPartnerAndWeaponTuto += new Vector2(0, 1);
                    }
                    TipManager.instance.CheckWeaponTipState();
                    weaponOffset.SetActive(true);
                    weaponOffset.GetComponentInChildren<ItemDropout>().Setup(0, null);
                    SoundManager.instance.PlaySound("lvup_general");
                    break;
                default:
                    Debug.LogError("DropItem: error type");
                    break;
            }
        }
        return startPartnerAndWeaponTuto;
    }

    void DropAdsChest()
    {
        // One-shot: clearing dropAdsChest means the next chest needs a new countdown.
        if (dropAdsChest)
        {
            dropAdsChest = false;
            chestOffset.SetActive(true);
            chestOffset.GetComponentInChildren<ChestDropout>().Setup(0, null);
        }
    }

    void SetupSkillButtonData()
    {
        // Four skill slots. A rune id of 0 locks the slot; any other id sends its SkillData, which
        // OnUpdateSkillRune also receives.
        for (int i = 0; i < 4; i++)
        {
            int skillRuneId = currentPlayerCharacterData.CurrentSkillRuneList[i];
            if (skillRuneId == 0)
            {
                EventManager.instance.SendEvent(EventManager.EventID.SetSkillRuneLock, i);
            }
            else
            {
                SkillData skillData = skillTable.GetSkillData(skillRuneId);
                EventManager.instance.SendEvent(EventManager.EventID.UpdateSkillRune, skillData);
            }
        }
    }

    /// <summary>
    /// 技能攻打怪物
    /// </summary>
    /// <param name="skillBtnIndex">技能按鈕編號(0, 1, 2, 3)</param>
    IEnumerator<float> State_SkillAttackMob(int skillBtnIndex)
    {
        // Stale skill events are removed so a previous skill's SkillEnd cannot end this one.
        ClearSkillAnimEvent();
        EventManager.instance.SendEvent(EventManager.EventID.MenuUiUpdateSkillCooldown, skillBtnIndex);

        // Button 2 is the fairy potion and does not touch currentSkillData; the other buttons load
        // their rune and reset its data.
        if (skillBtnIndex != 2)
        {
            currentSkillData = skillTable.GetSkillData(currentPlayerCharacterData.CurrentSkillRuneList[skillBtnIndex]);
            currentSkillData.RevertSkillData();
        }

        if (skillBtnIndex == 0)
        {
            EventManager.instance.SendEvent(EventManager.EventID.BattleSkillStart, skillBtnIndex);
            EventManager.instance.SendEvent(EventManager.EventID.BattleMobBlockCheckDie, true);
            characterControllerBase.AddSkillData(currentSkillData);
            characterControllerBase.PlaySkill_01();
        }
        else if (skillBtnIndex == 1)
        {
            EventManager.instance.SendEvent(EventManager.EventID.BattleSkillStart, skillBtnIndex);
            EventManager.instance.SendEvent(EventManager.EventID.BattleMobBlockCheckDie, true);
            // A sustain_atk rune on skill 1 starts a separate blade coroutine that keeps hitting
            // after the skill ends.
            if(currentSkillData.rune_effect_type == RuneEffectType.sustain_atk)
            {
                Debug.LogWarning("發動後將留下迴旋刀刃，每0.5秒造成200%傷害，持續15秒; rune_value=" + currentSkillData.rune_value);
                coroutineSkillEffectAttackMob = Timing.RunCoroutine(State_SkillEffectAttackMob(currentSkillData));
            }
            characterControllerBase.AddSkillData(currentSkillData);
            characterControllerBase.PlaySkill_02();
        }
        else if (skillBtnIndex == 2)
        {
            // Fairy potion: waits for the fairy animation, applies the rune effect by type, and
            // returns without damage, TP cost or a skill end event.
            SkillData rune = skillTable.GetSkillData(currentPlayerCharacterData.CurrentSkillRuneList[2]);

            yield return Timing.WaitUntilDone(Timing.RunCoroutine(fairyAnimController.StartSkill(rune.anim)));
            switch (rune.rune_effect_type)
            {
                case RuneEffectType.fairy_mp:
                    Debug.LogWarning("投擲魔力藥水，每秒恢復 10 點魔力，持續 10 秒。");
                    characterControllerBase.FairyRevertTp((int)rune.rune_value);
                    break;
                case RuneEffectType.fairy_def:
                    Debug.LogWarning("投擲堅毅藥水，受到傷害減少 25%，持續 10 秒。");
                    characterControllerBase.FairyDef(rune.rune_value);
                    break;
                case RuneEffectType.fairy_cri:
                    Debug.LogWarning("投擲爆擊藥水，爆擊率上升 10%，持續 10 秒。");
                    characterControllerBase.FairyCri((int)rune.rune_value);
                    break;
            }
            yield break;
        }
        else if (skillBtnIndex == 3)
        {
            EventManager.instance.SendEvent(EventManager.EventID.BattleSkillStart, skillBtnIndex);
            EventManager.instance.SendEvent(EventManager.EventID.BattleMobBlockCheckDie, true);
            characterControllerBase.AddSkillData(currentSkillData);
            // Skill 3's animation starts only when the cut-in UI finishes opening, inside its
            // callback.
            UIManager.instance.OpenUI<ZalvanoSkillCutinUI>("SkillCutin/skillcutin_zalvano",(ui)=> {
                characterControllerBase.PlaySkill_04();
                }, UIManager.TransferEffect.NONE);
        }
        else
        {
            Debug.LogError("State_SkillAttackMob沒有這個技能: skillBtnIndex=" + skillBtnIndex);
            isSkillAttackMob = false;
            currentSkillData = null;
            yield break;
        }
        // The mob receives the skill data, then its TP cost is subtracted.
        currentBattleMobData.AddSkillData(currentSkillData);
        CalculateTp();

        // Skill hits are driven by fixed timers rather than animation events. Skill 0: one hit at
        // full factor after 0.45 s, awaited; a successful dodge adds a second full hit 0.05 s
        // later, not awaited.
        if (skillBtnIndex == 0)
        {
            //通常攻击技能
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(WaitAnimDelayHit(0.45f, 1f)));
            if (isDodgeSuccess)
            {
                Timing.RunCoroutine(WaitAnimDelayHit(0.05f, 1f));
            }
            isDodgeSuccess = false;
            Timing.RunCoroutine(WaitAnimDelayEvent(0.03f, BattleAnimEvent.SkillCheckMobDie));

            //0.132secs == 4picture  //0.033 == 1picture
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(WaitAnimDelayEvent(0.033f, BattleAnimEvent.SkillEnd)));
            // After clearing, a SkillEnd is queued by hand, so later WaitAnimEvent(SkillEnd) calls
            // return at once.
            ClearSkillAnimEvent();
            
            //fake: 使如跳躍攻擊連等動畫完畢
            receivedAnimAtkEvent.Add(BattleAnimEvent.SkillEnd);
        }
        else if (skillBtnIndex == 1)
        {
            //多重攻擊技能
            //每次我的攻击是0.037秒 wait也要填对
            Timing.RunCoroutine(WaitAnimDelayHit(0.3f, 0.037f));
            // This and the call just above start 28 hit timers in the same frame, from 0.30 s to
            // 1.11 s, each at factor 0.037; together about 1.036 times one skill hit.
            Timing.RunCoroutine(WaitAnimDelayHit(0.33f, 0.037f));
            Timing.RunCoroutine(WaitAnimDelayHit(0.36f, 0.037f));
            Timing.RunCoroutine(WaitAnimDelayHit(0.39f, 0.037f));
            Timing.RunCoroutine(WaitAnimDelayHit(0.42f, 0.037f));
            Timing.RunCoroutine(WaitAnimDelayHit(0.45f, 0.037f));
            Timing.RunCoroutine(WaitAnimDelayHit(0.51f, 0.037f));
            Timing.RunCoroutine(WaitAnimDelayHit(0.54f, 0.037f));
            Timing.RunCoroutine(WaitAnimDelayHit(0.57f, 0.037f));
            Timing.RunCoroutine(WaitAnimDelayHit(0.6f, 0.037f));
            Timing.RunCoroutine(WaitAnimDelayHit(0.63f, 0.037f));
            Timing.RunCoroutine(WaitAnimDelayHit(0.66f, 0.037f));
            Timing.RunCoroutine(WaitAnimDelayHit(0.69f, 0.037f));
            Timing.RunCoroutine(WaitAnimDelayHit(0.72f, 0.037f));
            Timing.RunCoroutine(WaitAnimDelayHit(0.75f, 0.037f));
            Timing.RunCoroutine(WaitAnimDelayHit(0.78f, 0.037f));
            Timing.RunCoroutine(WaitAnimDelayHit(0.81f, 0.037f));
            Timing.RunCoroutine(WaitAnimDelayHit(0.84f, 0.037f));
            Timing.RunCoroutine(WaitAnimDelayHit(0.87f, 0.037f));
            Timing.RunCoroutine(WaitAnimDelayHit(0.9f, 0.037f));
            Timing.RunCoroutine(WaitAnimDelayHit(0.93f, 0.037f));
            Timing.RunCoroutine(WaitAnimDelayHit(0.96f, 0.037f));
            Timing.RunCoroutine(WaitAnimDelayHit(0.99f, 0.037f));
            Timing.RunCoroutine(WaitAnimDelayHit(1.02f, 0.037f));
            Timing.RunCoroutine(WaitAnimDelayHit(1.05f, 0.037f));
            Timing.RunCoroutine(WaitAnimDelayHit(1.08f, 0.037f));
            Timing.RunCoroutine(WaitAnimDelayHit(1.11f, 0.037f));
            // SkillCheckMobDie is sent 0.03 s in while the hits are still pending; the skill then
            // waits until 1.3 s for SkillEnd.
            Timing.RunCoroutine(WaitAnimDelayEvent(0.03f, BattleAnimEvent.SkillCheckMobDie));

            //0.132secs == 4picture  //0.033 == 1picture
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(WaitAnimDelayEvent(1.3f, BattleAnimEvent.SkillEnd)));
            ClearSkillAnimEvent();

            //fake: 使如跳躍攻擊連等動畫完畢
            receivedAnimAtkEvent.Add(BattleAnimEvent.SkillEnd);
        }
        else if (skillBtnIndex == 3)
        {
            //特殊攻擊技能
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(WaitAnimDelayHit(2.4f, 0.043f)));//19帧攻击帧
            // Skill 3 hits run one after another, each waiting for the previous, so delays add up
            // after the 2.4 s first hit. 24 hits at factor 0.043 total about 1.032 times one skill
            // hit.
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(WaitAnimDelayHit(0.067f, 0.043f)));
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(WaitAnimDelayHit(0.067f, 0.043f)));
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(WaitAnimDelayHit(0.133f, 0.043f)));
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(WaitAnimDelayHit(0.067f, 0.043f)));
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(WaitAnimDelayHit(0.067f, 0.043f)));
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(WaitAnimDelayHit(0.067f, 0.043f)));
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(WaitAnimDelayHit(0.067f, 0.043f)));
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(WaitAnimDelayHit(0.067f, 0.043f)));
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(WaitAnimDelayHit(0.15f, 0.043f)));//24帧攻击帧
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(WaitAnimDelayHit(0.067f, 0.043f)));
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(WaitAnimDelayHit(0.067f, 0.043f)));
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(WaitAnimDelayHit(0.15f, 0.043f)));//27帧攻击帧
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(WaitAnimDelayHit(0.067f, 0.043f)));
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(WaitAnimDelayHit(0.067f, 0.043f)));
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(WaitAnimDelayHit(0.067f, 0.043f)));//30
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(WaitAnimDelayHit(0.78f, 0.043f)));//39帧攻击帧
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(WaitAnimDelayHit(0.067f, 0.043f)));//32帧攻击帧
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(WaitAnimDelayHit(0.067f, 0.043f)));
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(WaitAnimDelayHit(0.067f, 0.043f)));//34
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(WaitAnimDelayHit(0.067f, 0.043f)));//35
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(WaitAnimDelayHit(0.067f, 0.043f)));//36帧攻击帧
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(WaitAnimDelayHit(0.067f, 0.043f)));
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(WaitAnimDelayHit(0.067f, 0.043f)));//38帧攻击帧
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(WaitAnimDelayEvent(0.03f, BattleAnimEvent.SkillCheckMobDie)));
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(WaitAnimDelayEvent(0.2f, BattleAnimEvent.SkillEnd)));
            ClearSkillAnimEvent();

            //fake: 使如跳躍攻擊連等動畫完畢
            receivedAnimAtkEvent.Add(BattleAnimEvent.SkillEnd);
        }
        else
        {
            float maxWaitTime = 15;
            while (receivedAnimAtkEvent.Contains(BattleAnimEvent.SkillMultiple) || !receivedAnimAtkEvent.Remove(BattleAnimEvent.SkillCheckMobDie))
            {
                if (!isBattleScene)
                {
                    Debug.LogError("BattleScene is destroy");
                    yield break;
                }

                if (breakCurrentSkill)
                {
                    breakCurrentSkill = false;
                    yield break;
                }

                if (currentSkillData == null)
                {
                    Debug.LogError("State_SkillAttackMob: currentSkillData 已經被清除");
                    isSkillAttackMob = false;
                    ClearSkillAnimEvent();
                    yield break;
                }

                if (receivedAnimAtkEvent.Remove(BattleAnimEvent.SkillMultiple))
                {
                    CalculateMultipleSkillDamage(currentComboSkillFactor, forceSkillCri);
                    EventManager.instance.SendEvent(EventManager.EventID.BattleMobHit);
                }

                maxWaitTime -= Time.deltaTime;
                if (maxWaitTime <= 0)
                {
                    Debug.LogError("State_SkillAttackMob: maxWaitTime, skillBtnIndex=" + skillBtnIndex);
                    break;
                }

                yield return Timing.WaitForOneFrame;
            }
        }

        // If a chain skill took over, this coroutine exits here and leaves the skill flags and
        // currentSkillData to the chain.
        if (breakCurrentSkill)
        {
            Debug.LogError("技能連鎖: 中斷目前技能");
            breakCurrentSkill = false;
            yield break;
        }

        // Clearing currentSkillData makes any hit timers still pending skip their damage.
        currentSkillData = null;

        EventManager.instance.SendEvent(EventManager.EventID.BattleSkillEnd);
        EventManager.instance.SendEvent(EventManager.EventID.BattleMobBlockCheckDie, false);
        
        //這樣有可能輸贏判定
        if (currentBattleMobData.currentHp <= 0)
        {
            currentTapCombo = 1;
            if (!isShowMobDie)
            {
                isShowMobDie = true;
                Timing.RunCoroutine(MECExtensionMethods.CancelWith(State_ShowMobDie((BattleMobDieType)skillBtnIndex), gameObject));
            }
            else
            {
                Debug.LogError("State_SkillAttackMob: 怪物已死亡不需等待SkillEnd");
            }
            isSkillAttackMob = false;
        }
        else
        {
            //這樣會有一個小小延遲(skillId:0閃光連斬)
            Debug.LogError("State_SkillAttackMob: currentBattleMobData.currentHp=" + currentBattleMobData.currentHp);
            // The hand-queued SkillEnd is consumed here, so this usually returns at once.
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(WaitAnimEvent(BattleAnimEvent.SkillEnd)));
            isSkillAttackMob = false;
        }
    }

    void ClearSkillAnimEvent()
    {
        // Removes every queued skill event of these three kinds, keeping partner and mob events.
        receivedAnimAtkEvent.RemoveAll((x) =>
        {
            return x == BattleAnimEvent.SkillMultiple ||
                   x == BattleAnimEvent.SkillCheckMobDie ||
                   x == BattleAnimEvent.SkillEnd;
        });
    }

    IEnumerator<float> State_SkillAttackMobChain(int skillBtnIndex)
    {
        // Started while another skill is running, with breakCurrentSkill already set so the first
        // skill stops at its next check.
        Debug.LogError("State_SkillAttackMobChain: skillBtnIndex=" + skillBtnIndex);
        ClearSkillAnimEvent();
        EventManager.instance.SendEvent(EventManager.EventID.MenuUiUpdateSkillCooldown, skillBtnIndex);

        currentSkillData = skillTable.GetSkillData(currentPlayerCharacterData.CurrentSkillRuneList[skillBtnIndex]);
        currentSkillData.RevertSkillData();
        
        // Chain 0 forces every hit critical; chain 1 only plays the faster animation.
        if (skillBtnIndex == 0)
        {
            Debug.LogWarning("閃光連斬發動期間可以連鎖發動幻影突擊，連鎖後幻影突擊必定爆擊");
            EventManager.instance.SendEvent(EventManager.EventID.BattleSkillStart, skillBtnIndex);
            forceSkillCri = true;  //狂刀暴擊
            characterControllerBase.PlaySkill_01_Chain();
        }
        else if (skillBtnIndex == 1)
        {
            Debug.LogWarning("幻影突擊發動期間可以連鎖發動閃光連斬，連鎖後閃光連斬技能動作加速");
            EventManager.instance.SendEvent(EventManager.EventID.BattleSkillStart, skillBtnIndex);
            characterControllerBase.PlaySkill_02_Chain();
        }
        else
        {
            Debug.LogError("State_SkillAttackMobChain沒有這個技能: skillBtnIndex=" + skillBtnIndex);
            breakCurrentSkill = false;
            isSkillAttackMob = false;
            currentSkillData = null;
            yield break;
        }
        // The chain costs TP like a normal skill.
        CalculateTp();  //扣除法力

        if (skillBtnIndex == 0)
        {
            // Chain 0: seven hits at factor 0.142 (about 0.994 in total), the first after 0.2 s
            // and then every 0.066 s, each awaited.
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(WaitAnimDelayHit(0.2f, 0.142f)));
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(WaitAnimDelayHit(0.066f, 0.142f)));
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(WaitAnimDelayHit(0.066f, 0.142f)));
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(WaitAnimDelayHit(0.066f, 0.142f)));
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(WaitAnimDelayHit(0.066f, 0.142f)));
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(WaitAnimDelayHit(0.066f, 0.142f)));
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(WaitAnimDelayHit(0.066f, 0.142f)));
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(WaitAnimDelayEvent(0.066f, BattleAnimEvent.SkillCheckMobDie)));
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(WaitAnimDelayEvent(0.4f, BattleAnimEvent.SkillEnd)));
            ClearSkillAnimEvent();

            //fake: 使如跳躍攻擊連等動畫完畢
            receivedAnimAtkEvent.Add(BattleAnimEvent.SkillEnd);
        }
        else
        {
            float maxWaitTime = 15;
            // Chain 1 uses animation events: each SkillMultiple deals a hit at
            // currentComboSkillFactor until SkillCheckMobDie is queued (checked, not removed),
            // with a 15 s cap.
            while (receivedAnimAtkEvent.Contains(BattleAnimEvent.SkillMultiple) || !receivedAnimAtkEvent.Contains(BattleAnimEvent.SkillCheckMobDie))
            {
                if (currentSkillData == null)
                {
                    Debug.LogError("State_SkillAttackMobChain: currentSkillData 已經被清除");
                    breakCurrentSkill = false;
                    isSkillAttackMob = false;
                    ClearSkillAnimEvent();
                    yield break;
                }

                if (receivedAnimAtkEvent.Remove(BattleAnimEvent.SkillMultiple))
                {
                    CalculateMultipleSkillDamage(currentComboSkillFactor, forceSkillCri);
                    EventManager.instance.SendEvent(EventManager.EventID.BattleMobHit);
                }

                maxWaitTime -= Time.deltaTime;
                if (maxWaitTime <= 0)
                {
                    Debug.LogError("State_SkillAttackMobChain: maxWaitTime");
                    break;
                }

                yield return Timing.WaitForOneFrame;
            }
        }

        // The forced critical ends with the chain.
        forceSkillCri = false;
        currentSkillData = null;

        EventManager.instance.SendEvent(EventManager.EventID.BattleSkillEnd);
        EventManager.instance.SendEvent(EventManager.EventID.BattleMobBlockCheckDie, false);

        if (currentBattleMobData.currentHp <= 0)
        {
            currentTapCombo = 1;
            if (!isShowMobDie)
            {
                isShowMobDie = true;
                Timing.RunCoroutine(MECExtensionMethods.CancelWith(State_ShowMobDie((BattleMobDieType)skillBtnIndex), gameObject));
            }
            else
            {
                Debug.LogError("State_SkillAttackMobChain: 怪物已死亡不需等待SkillEnd");
            }
            isSkillAttackMob = false;
        }
        else
        {
            Debug.LogError("State_SkillAttackMobChain: currentBattleMobData.currentHp=" + currentBattleMobData.currentHp);
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(WaitAnimEvent(BattleAnimEvent.SkillEnd)));
            isSkillAttackMob = false;
        }
    }

    IEnumerator<float> WaitAnimDelayHit(float waitTime, float comboSkillFactor)
    {
        // One frame's time is subtracted before the loop, then one per frame. At 60 fps a 0.45 s
        // wait ends after about 27 frames.
        waitTime -= Time.deltaTime;
        while (waitTime > 0)
        {
            // A chain takeover drops this hit silently.
            if (breakCurrentSkill)
            {
                yield break;
            }

            yield return Timing.WaitForOneFrame;
            waitTime -= Time.deltaTime;
        }

        // If the skill has already ended, the skill flags are reset instead of applying damage.
        if (currentSkillData == null)
        {
            Debug.LogError("WaitAnimDelayHit: currentSkillData 已經被清除");
            breakCurrentSkill = false;
            isSkillAttackMob = false;
            ClearSkillAnimEvent();
        }
        else
        {
            CalculateMultipleSkillDamage(comboSkillFactor, forceSkillCri);
            EventManager.instance.SendEvent(EventManager.EventID.BattleMobHit);
        }
    }

    IEnumerator<float> WaitAnimDelayEvent(float waitTime, BattleAnimEvent animEvent)
    {
        // Same countdown as WaitAnimDelayHit, but ends by sending animEvent, which OnCharAnimEvent
        // puts in the queue.
        waitTime -= Time.deltaTime;
        while (waitTime > 0)
        {
            if (breakCurrentSkill)
            {
                yield break;
            }

            yield return Timing.WaitForOneFrame;
            waitTime -= Time.deltaTime;
        }

        if (currentSkillData == null)
        {
            Debug.LogError("WaitAnimDelayEvent: currentSkillData 已經被清除");
            breakCurrentSkill = false;
            isSkillAttackMob = false;
            ClearSkillAnimEvent();
        }
        else
        {
            EventManager.instance.SendEvent(EventManager.EventID.BattleCharAnimEvent, animEvent);
        }
    }

    /// <summary>
    /// tap攻擊怪物
    /// </summary>
    IEnumerator<float> State_TapAttackMob()
    {
        // Combo order: 1 goes to 2 or 3; 2 goes to (2 or 3) % 3 + 1, which is 3 or 1; 3 goes to 1
        // or 2. The same animation never plays twice in a row.
        characterControllerBase.PlayIdle();
        switch (currentTapCombo)
        {
            case 1:
                characterControllerBase.PlayTapAtk_1();
                currentTapCombo = UnityEngine.Random.Range(2, 4);
                break;
            case 2:
                characterControllerBase.PlayTapAtk_2();
                currentTapCombo = (UnityEngine.Random.Range(2, 4) % 3) + 1;
                break;
            case 3:
                characterControllerBase.PlayTapAtk_3();
                currentTapCombo = UnityEngine.Random.Range(1, 3);
                break;
            default:
                Debug.LogError("error currentTapCombo=" + currentTapCombo);
                break;
        }

        // Damage and TP are applied as the swing starts; during a death sequence the swing only
        // animates.
        int atkDamage = 0;
        if (!isShowMobDie)
        {
            atkDamage = CalculateAtkDamage();
            if (atkDamage > 0)
            {
                EventManager.instance.SendEvent(EventManager.EventID.BattleMobHit);
            }
            UpdateCharacterTpUI();
        }
        // After the attack time, a roll in [0, 1] at or below the weapon's double attack buff
        // repeats the same damage; a buff of 0.2 repeats about one tap in five.
        yield return Timing.WaitForSeconds(ZalvanoDefineScriptableObject.instance.battleCharacterAtkTime);
        if (atkDamage > 0 && !isShowMobDie)
        {
            bool isDoubleAtk = UnityEngine.Random.Range(0f, 1f) > characterControllerBase.battleWeaponElementDoubleAtkBuff ? false : true;
            if (isDoubleAtk)
            {
                currentBattleMobData.CalculateDamage(atkDamage);
                ShowBattleDamageEffect(atkDamage);
                UpdateMobHpBar();
            }
        }

        // The tap's own kill check; it resets the combo and starts the Normal death.
        if (currentBattleMobData != null)
        {
            if (currentBattleMobData.currentHp <= 0)
            {
                currentTapCombo = 1;
                if (!isShowMobDie)
                {
                    isShowMobDie = true;
                    Timing.RunCoroutine(MECExtensionMethods.CancelWith(State_ShowMobDie(), gameObject));
                }
            }
        }

        // Cleared last, after the kill check, so skill presses waiting on it start after it.
        isTapAttackMob = false;
    }

    IEnumerator<float> State_SkillEffectAttackMob(SkillData skillData)
    {
        // After 1.2 s, damage is computed once from the current mob and reused for every tick.
        // Ticks run every 0.125 s for 15 s, 120 in total.
        yield return Timing.WaitForSeconds(1.2f);
        float skillEffectTime = 15;
        int skillEffectDamage = BattleFormula.CalculateSkillDamage(characterControllerBase, skillData, currentBattleMobData);
        float atkSpeed = 0.125f;
        characterControllerBase.EnableSwordLight2(true);

        while (skillEffectTime > 0)
        {
            skillEffectTime -= atkSpeed;
            // A tick hits only while attacks are open and a live mob exists; during death or
            // entrance it passes without damage, and it goes on against the next mob.
            if (canAttackMob && currentBattleMobData != null && currentBattleMobData.currentHp > 0)
            {
                int atkDamage = currentBattleMobData.CalculateDamage(skillEffectDamage);
                ShowBattleDamageEffect(atkDamage);
                if (atkDamage > 0)
                {
                    EventManager.instance.SendEvent(EventManager.EventID.BattleMobHit);
                }
                UpdateMobHpBar();

                if (currentBattleMobData.currentHp <= 0)
                {
                    if (!isShowMobDie)
                    {
                        isShowMobDie = true;
                        Timing.RunCoroutine(MECExtensionMethods.CancelWith(State_ShowMobDie(BattleMobDieType.SkillEffect), gameObject));
                    }
                    else
                    {
                        Debug.LogError("State_SkillEffectAttackMob  State_ShowMobDie: BattleMobDieType=Normal 2");
                    }
                }
            }

            yield return Timing.WaitForSeconds(atkSpeed);
        }
        characterControllerBase.EnableSwordLight2(false);
    }

    /// <summary>
    /// 夥伴攻擊怪物 + 夥伴被動技能
    /// </summary>
    IEnumerator<float> State_PartnerBuffAttackMob()
    {
        // Runs for the whole battle. With no partner it idles one frame at a time.
        while (true)
        {
            //currentPartnerData.atkpen 是夥伴的攻擊間隔
            //subAtkPen 是技能減少的攻擊間隔
            //最後計算結果為夥伴的攻擊間隔時間
            if (currentPartnerData == null)
            {
                yield return Timing.WaitForOneFrame;
            }
            else
            {
                // Interval is the partner's attack interval minus the rune's reduction, e.g. 3 − 1
                // gives 2 s.
                yield return Timing.WaitForSeconds(currentPartnerData.atkpen - subAtkPen);
                // The attack happens only if a live mob and partner exist, the player lives, no
                // entrance, pause or other partner attack is active; otherwise the interval is
                // skipped.
                if (currentPartnerData != null && currentBattleMobData != null && currentBattleMobData.currentHp > 0 &&
                    currentPartnerAnimController != null && !isShowNextPhaseMob && characterControllerBase.battleHP > 0 && !isPause && !isPartnerAttackMob)
                {
                    yield return Timing.WaitUntilDone(Timing.RunCoroutine(MECExtensionMethods.CancelWith(State_PartnerAttackMob(), gameObject)));
                }
            }
        }
    }

    /// <summary>
    /// 點擊夥伴技能按鈕: 夥伴攻擊一次, 結束後按鈕開始冷卻
    /// </summary>
    void OnBattleClickPartner(params object[] args)
    {
        // Partner button works only with a live mob and player, a loaded partner and no skill or
        // partner attack running.
        if (currentBattleMobData != null && currentBattleMobData.currentHp > 0 && characterControllerBase.battleHP > 0 &&
            currentPartnerAnimController != null && !isSkillAttackMob && !isPartnerAttackMob)
        {
            Timing.RunCoroutine(MECExtensionMethods.CancelWith(State_PartnerAttackMob(true), gameObject));
        }
    }

    /// <summary>
    /// 夥伴攻擊一次 (夥伴循環攻擊, 或 isPartnerSkill: 夥伴技能按鈕)
    /// </summary>
    IEnumerator<float> State_PartnerAttackMob(bool isPartnerSkill = false)
    {
        // Flag is set first so the partner loop and click handler cannot start another attack.
        isPartnerAttackMob = true;
        if (isPartnerSkill)
        {
            EventManager.instance.SendEvent(EventManager.EventID.BattlePartnerAttackStart);
        }

        // Stale partner events are removed so the new attack only reacts to its own events.
        receivedAnimAtkEvent.RemoveAll((BattleAnimEvent partnerEvent) =>
        {
            return partnerEvent == BattleAnimEvent.PartnerAtkMultiple || partnerEvent == BattleAnimEvent.PartnerAtkEnd;
        });

        // Keeps the partner that started the attack, so the loop can tell if it was replaced.
        PartnerAnimController partner = currentPartnerAnimController;
        partner.Attack();
        while (true)
        {
            // Each PartnerAtkMultiple event deals one hit at the current factor, but only while
            // the mob is alive.
            if (receivedAnimAtkEvent.Remove(BattleAnimEvent.PartnerAtkMultiple))
            {
                //因攻速改
                if (currentBattleMobData != null && currentBattleMobData.currentHp > 0 && CalculatePartnerAtkDamage(currentPartnerComboSkillFactor) > 0)
                {
                    EventManager.instance.SendEvent(EventManager.EventID.BattleMobHit);
                }
            }

            // Also stops if a mob death or the next mob starts, or the partner is replaced, so the
            // loop cannot wait on an attack that will never end.
            if (receivedAnimAtkEvent.Remove(BattleAnimEvent.PartnerAtkEnd) || isShowMobDie || isShowNextPhaseMob || currentPartnerAnimController != partner)
            {
                break;
            }
            yield return Timing.WaitForOneFrame;
        }

        // Factor reset so the next attack starts from 1.
        currentPartnerComboSkillFactor = 1;

        // A kill by the partner starts the PartnerKill death unless a death or skill is already
        // running, in which case it only logs.
        if (currentBattleMobData != null && currentBattleMobData.currentHp <= 0)
        {
            if (isShowMobDie || isSkillAttackMob)
            {
                Debug.LogError("State_PartnerAttackMob  isShowMobDie=" + isShowMobDie + "  isSkillAttackMob=" + isSkillAttackMob);
            }
            else
            {
                isShowMobDie = true;
                Timing.RunCoroutine(MECExtensionMethods.CancelWith(State_ShowMobDie(BattleMobDieType.PartnerKill), gameObject));
            }
        }

        isPartnerAttackMob = false;
        if (isPartnerSkill)
        {
            EventManager.instance.SendEvent(EventManager.EventID.BattlePartnerAttackEnd);
        }
    }

    // 小精靈功擊怪物
    void OnBattleFairyAttack(params object[] args)
    {
        if (currentBattleMobData == null)
        {
            Debug.LogError("OnBattleFairyAttack null");
            return;
        }
        // args[0] is the damage factor and args[1] whether the hit also drops fairy SP.
        float factor = (float)args[0];
        bool drop = (bool)args[1];

        int atkDamage = CalculateFairyAtkDamage(factor);
        if (atkDamage > 0)
        {
            EventManager.instance.SendEvent(EventManager.EventID.BattleMobHit);
        }

        if (drop)
        {
            DropOutSp(true);
        }

        // Cleared here, when the fairy hit arrives; OnClickFairy set it.
        isFairyAttackMob = false;
        if (currentBattleMobData.currentHp <= 0)
        {
            if (!isShowMobDie)
            {
                isShowMobDie = true;
                Timing.RunCoroutine(MECExtensionMethods.CancelWith(State_ShowMobDie(BattleMobDieType.FairyKill), this.gameObject));
            }
            else
            {
                Debug.LogError("State_PartnerBuffAttackMob  OnBattleFairyAttack: BattleMobDieType=" + BattleMobDieType.Normal);
            }
        }
    }

    int CalculateFairyAtkDamage(float factor = 1f)
    {
        // A dead player's fairy deals nothing. Otherwise battleAtk × factor goes through the fairy
        // formula, then the mob's own damage step.
        if (characterControllerBase.battleHP <= 0)
        {
            return 0;
        }

        int resultAtkDamage = BattleFormula.CalculateFairyAtkDamage(characterControllerBase.battleAtk * factor);
        resultAtkDamage = currentBattleMobData.CalculateDamage(resultAtkDamage);
        ShowBattleDamageEffect(resultAtkDamage, true);
        UpdateMobHpBar();
        return resultAtkDamage;
    }

    //因攻速改
    int CalculatePartnerAtkDamage(float factor = 1f)
    {
        // Partner damage uses the total partner attack and the partner and mob elements, times the
        // factor, truncated to int; a dead player returns 0.
        if (characterControllerBase.battleHP > 0)
        {
            float resultAtkDamage = BattleFormula.CalculatePartnerDamage(currentParnerTotalAtk, currentPartnerData.element, currentBattleMobData.element) * factor;

            int resultDamage = currentBattleMobData.CalculateDamage((int)resultAtkDamage);
            ShowBattleDamageEffect(resultDamage, false, true);
            UpdateMobHpBar();
            return resultDamage;
        }
        return 0;
    }

    int CalculateAtkDamage()
    {
        // A critical gives battleCriTp, shakes the camera, may send the cooldown reduction and
        // plays the sound; a normal hit gives battleAtkTp.
        bool isCri = IsCri();
        int resultAtkDamage = BattleFormula.CalculateAtkDamage(characterControllerBase, currentBattleMobData, isCri);
        if (isCri)
        {
            characterControllerBase.battleTP += ZalvanoDefineScriptableObject.instance.battleCriTp;
            EventManager.instance.SendEvent(EventManager.EventID.BattleShakeCameraEvent, ShakeCameraParam.Low);
            if (criSubCooldownTime > 0)
            {
                EventManager.instance.SendEvent(EventManager.EventID.MenuUiCriSubCooldownTime, criSubCooldownTime);
            }
            SoundManager.instance.PlaySound(SOUNDFX_SWORD_CRI);
        }
        else
        {
            characterControllerBase.battleTP += ZalvanoDefineScriptableObject.instance.battleAtkTp;
        }

        int damage = currentBattleMobData.CalculateDamage(resultAtkDamage);
        ShowBattleDamageEffect(damage, isCri);
        UpdateMobHpBar();

        return damage;
    }

    bool CanUseSkill(int skillIndex)
    {
        // An empty slot (rune id 0) cannot be used; otherwise TP must cover the cost, e.g. TP 30
        // with cost 30 passes.
        int runeId = currentPlayerCharacterData.CurrentSkillRuneList[skillIndex];
        if (runeId == 0)
        {
            return false;
        }

        SkillData skillData = skillTable.GetSkillData(runeId);
        if (characterControllerBase.battleTP - skillData.cost >= 0)
        {
            return true;
        }
        return false;
    }

    void CalculateMultipleSkillDamage(float factor, bool forceCri = false)
    {
        // Critical is forced or rolled. A critical with the cri_add_tp rune adds the rune value to
        // TP.
        bool isCri = false;
        if (forceCri)
        {
            isCri = true;
        }
        else
        {
            isCri = IsCri();
        }

        int resultAtkDamage = BattleFormula.CalculateSkillDamage(characterControllerBase, currentSkillData, currentBattleMobData, isCri);
        if (isCri)
        {
            EventManager.instance.SendEvent(EventManager.EventID.BattleShakeCameraEvent, ShakeCameraParam.Medium);
            SoundManager.instance.PlaySound(SOUNDFX_SWORD_CRI);

            if(currentSkillData.rune_effect_type == RuneEffectType.cri_add_tp)
            {
                characterControllerBase.battleTP += (int)currentSkillData.rune_value;
                UpdateCharacterTpUI();
            }
        }

        // Factor is applied after the formula and truncated: 1000 × 0.037 gives 37.
        resultAtkDamage = (int)(resultAtkDamage * factor);
        int damage = currentBattleMobData.CalculateDamage(resultAtkDamage);
        ShowBattleDamageEffect(damage, isCri);
        UpdateMobHpBar();
    }

    void CalculateSkillDamage()
    {
        bool isCri = IsCri();
        int resultAtkDamage = BattleFormula.CalculateSkillDamage(characterControllerBase, currentSkillData, currentBattleMobData, isCri);
        if (isCri)
        {
            EventManager.instance.SendEvent(EventManager.EventID.BattleShakeCameraEvent, ShakeCameraParam.Medium);
        }

        int damage = currentBattleMobData.CalculateDamage(resultAtkDamage);
        ShowBattleDamageEffect(damage, isCri);
        UpdateMobHpBar();
    }

    void ShowBattleDamageEffect(int damage, bool isCri = false, bool isPartner = false)
    {
        // Each hit takes one damage number and one element effect from the pool; partner hits use
        // the partner's element, others the player's.
        GameObjectPoolData poolData = GameObjectPoolManager.instance.EnableGameObject(KEY_BATLE_DAMAGE_TEXT, battleDamageEffect);
        BattleDamageEffect effect = poolData.go.GetComponent<BattleDamageEffect>();
        GameObjectPoolData poolElementData = GameObjectPoolManager.instance.EnableGameObject(KEY_BATLE_ELEMENT_INHABIT_EFFECT, battleElementInhabitEffect);
        BattleElementInhabitEffect effectElementInhibit = poolElementData.go.GetComponent<BattleElementInhabitEffect>();

        if (isPartner)
        {
            effect.Setup(poolData, damage, isCri, currentPartnerData.element);
            effectElementInhibit.Setup(poolElementData, currentPartnerData.element, currentBattleMobData.element);
        }
        else
        {
            effect.Setup(poolData, damage, isCri, characterControllerBase.element);
            effectElementInhibit.Setup(poolElementData, characterControllerBase.element, currentBattleMobData.element);
        }

    }

    void UpdateCharacterTpUI()
    {
        EventManager.instance.SendEvent(EventManager.EventID.MenuUiUpdateTp, characterControllerBase.battleTP);
    }

    void CalculateTp()
    {
        // No lower bound here; callers check CanUseSkill first.
        characterControllerBase.battleTP -= currentSkillData.cost;
        UpdateCharacterTpUI();
    }

    void UpdateCharacterExpUI()
    {
    }

    void UpdateCharacterHpBar(bool forceDisable = false)
    {
        EventManager.instance.SendEvent(EventManager.EventID.UpdateHpSlider, characterControllerBase.battleHP, characterControllerBase.battleHPMax);
    }

    void UpdateMobHpBar(bool enableUI = true)
    {
        // Showing the bar sends the mob data along; hiding sends only the flag.
        if (enableUI)
        {
            EventManager.instance.SendEvent(EventManager.EventID.UpdateMobHpSlider, enableUI, currentBattleMobData);
        }
        else
        {
            EventManager.instance.SendEvent(EventManager.EventID.UpdateMobHpSlider, enableUI);
        }
    }

    void GetQuestCompleteList()
    {
        // Realms start at wave 0. A pending boss jump starts full at the wave total; otherwise 0.
        if (ZalvanoPlayerData.instance.SelectRealmIdx != -1 || ZalvanoPlayerData.instance.SelectGodRealmIdx != -1)
        {
            areaDicTable[currentAreaID].currentWaveCount = 0;
        }
        else if (ZalvanoPlayerData.instance.CanJumpToBossArea)
        {
            areaDicTable[currentAreaID].currentWaveCount = areaDicTable[currentAreaID].wave;
        }
        else
        {
            areaDicTable[currentAreaID].currentWaveCount = 0;
        }
    }

    float GetQuestCompleteProgress()
    {
        // Fraction of waves done, e.g. 3 of 5 gives 0.6. The int is cast to float first, so a wave
        // total of 0 gives NaN or infinity instead of an exception.
        AreaData areaData = areaDicTable[currentAreaID];
        return (float)areaData.currentWaveCount / areaData.wave;
    }

    /// <summary>
    /// 每殺一隻怪就會遞增計數器, 當判斷有殺到此Area的所有隻怪就會跳到下一個區域
    /// </summary>
    bool UpdateQuestCompleteState()
    {
        Debug.Log("UpdateQuestState: currentAreaID=" + currentAreaID);
        AreaData areaData = areaDicTable[currentAreaID];

        // Counts the kill first, then checks; with 5 waves the fifth kill returns true.
        areaData.currentWaveCount++;
        if (areaData.currentWaveCount >= areaData.wave)
        {
            return true;
        }
        return false;
    }

    void UpdateCharacterData()
    {
        Debug.Log("UpdateCharacterData");
        skillTable.UpdateSkillUnlock();
    }

    bool IsThreeCombo()
    {
        return false;
    }

    bool IsCri()
    {
        // Random.Range(0, 100) gives 0 to 99, so battleCri is a percent: 25 gives 25 of 100
        // values; 100 or more always crits; 0 never.
        return characterControllerBase.battleCri > UnityEngine.Random.Range(0, 100);
    }

    int GetAreaPosIndex(int areaID)
    {
        // 1-based place of the area in its map: first area 30 and area 32 give 3.
        int firstAreaGroupID = areaTable.GetFirstAreaGroupAreaID(areaDicTable[areaID].mapid);
        return (areaID - firstAreaGroupID + 1);
    }

    /// <summary>
    /// 開始技能計算
    /// </summary>
    /// <param name="skillBtnIndex">技能按鈕編號</param>
    void OnBattleSkillStart(int skillBtnIndex)
    {
        // Gates run in order: locked or paused, tap in progress, chain checks, skill in progress,
        // TP and slot check.
        if (!canAttackMob || isPause)
        {
            return;
        }

        if (isTapAttackMob)
        {
            //wait when tap attack
            return;
        }

        // Chains are checked before the skill-in-progress gate so they can start during a skill:
        // button 1 during skill 0 when enableSkill01ChainSkill02 is set, button 0 during skill 1
        // when enableSkill02ChainSkill01 is set.
        if (enableSkill01ChainSkill02 && skillBtnIndex == 1 && currentSkillData != null && currentSkillData.skillid == 0 && CanUseSkill(skillBtnIndex))
        {
            isSkillAttackMob = true;
            breakCurrentSkill = true;
            Timing.RunCoroutine(State_SkillAttackMobChain(skillBtnIndex));
            return;
        }
        else if(enableSkill02ChainSkill01 && skillBtnIndex == 0 && currentSkillData != null && currentSkillData.skillid == 1 && CanUseSkill(skillBtnIndex))
        {
            isSkillAttackMob = true;
            breakCurrentSkill = true;
            Timing.RunCoroutine(State_SkillAttackMobChain(skillBtnIndex));
            return;
        }

        // Other buttons wait while a skill runs; the fairy button (2) may run alongside and never
        // sets isSkillAttackMob.
        if (isSkillAttackMob && skillBtnIndex != 2)
        {
            //wait when skill attack unless fairyskill
            return;
        }

        if (!CanUseSkill(skillBtnIndex))
        {
            return;
        }

        if (skillBtnIndex != 2)
        {
            isSkillAttackMob = true;
        }

        Timing.RunCoroutine(State_SkillAttackMob(skillBtnIndex));
    }

    void OnClickEventTouch(params object[] args)
    {
        // Lets State_ShowDialog move past the touch prompt.
        isShowEventTouch = false;
    }

    void OnShowQuestClearComplete(params object[] args)
    {
        // Lets the quest clear waits continue.
        isShowingQuestClear = false;
    }

    /// <summary>
    /// 點擊tap攻擊
    /// </summary>
    public void OnClickTapAttack()
    {
        // Auto attack starts before the gate checks, so it runs even when this tap itself is
        // refused.
        if (enableMoonMoon || tutorialMoonMoon)
        {
            if (!coroutineAutoAttackMob.IsValid)
            {
                coroutineAutoAttackMob = Timing.RunCoroutine(StartAutoAttackMob());
            }
        }
        // Taps are ignored while attacks are locked, a death plays, the game is paused, or a tap
        // or skill is in progress.
        if (!canAttackMob || isShowMobDie || isPause)
        {
            return;
        }

        if (isTapAttackMob || isSkillAttackMob)
        {
            return;
        }

        EventManager.instance.SendEvent(EventManager.EventID.BattleTapAttack);
        isTapAttackMob = true;
        Timing.RunCoroutine(State_TapAttackMob());
    }

    /// <summary>
    /// tup技能提早解除
    /// </summary>
    public void OnReleaseTapAttack()
    {
        // Replacing the handle makes IsValid false, so the next tap can start auto attack again.
        if (coroutineAutoAttackMob.IsValid)
        {
            Timing.KillCoroutines(coroutineAutoAttackMob);
            coroutineAutoAttackMob = new CoroutineHandle();
        }
    }

    IEnumerator<float> StartAutoAttackMob()
    {
        // Calls OnClickTapAttack every frame; its gates decide when a real tap happens.
        while (true)
        {
            yield return Timing.WaitForOneFrame;
            OnClickTapAttack();
        }
    }

    void OnApplicationQuit()
    {
        // Player data is saved when the application quits.
        ZalvanoPlayerData.SaveToPlayerPrefs(false);
    }

    void OnApplicationPause(bool pauseStatus)
    {
        // Pausing stores the offline reward start time; resuming computes the reward and shows its
        // button if there is one.
        if (pauseStatus)
        {
            ZalvanoPlayerData.instance.SetLastOfflineRewardTime(currentParnerTotalAtk);
        }
        else
        {
            if (ZalvanoPlayerData.instance.CalculateOfflineReward(currentParnerTotalAtk))
            {
                EventManager.instance.SendEvent(EventManager.EventID.MenuUiEnableOfflineRewardBtn);
            }
        }

        //when home button to app switcher ,it can check whether offline reward is legal
        if (pauseStatus) { ZalvanoPlayerData.SaveToPlayerPrefs(false); }  
    }

    public void OnClickFairy()
    {
        // The fairy attacks only when attacks are open and nothing else is attacking.
        if (!canAttackMob || isPause)
        {
            return;
        }

        if (isFairyAttackMob)
        {
            return;
        }

        if (isTapAttackMob || isSkillAttackMob)
        {
            return;
        }

        isFairyAttackMob = fairyAnimController.Attack();
    }

    void OnBattleFairyRecoverHp(params object[] args)
    {
        // Heal is max HP times the slot 2 skill's power, truncated: 1000 × 0.2 heals 200. A dead
        // player is not healed.
        if (characterControllerBase.battleHP > 0)
        {
            SkillData skillData = skillTable.GetSkillData(currentPlayerCharacterData.CurrentSkillRuneList[2]);
            int recoverHp = (int)(characterControllerBase.battleHPMax * skillData.power);
            characterControllerBase.RevertHP(recoverHp);
        }
        else
        {
            Debug.LogError("OnBattleFairyRecoverHp: character is dead");
        }
    }

    void OnBattleRetireBoss(params object[] args)
    {
        // God realm retire goes home and restores the saved area.
        if (ZalvanoPlayerData.instance.SelectGodRealmIdx != -1)
        {
            Debug.LogError("in god realm: SelectGodRealmIdx" + ZalvanoPlayerData.instance.SelectGodRealmIdx);
            ZalvanoPlayerData.instance.CurrentAreaID = ZalvanoPlayerData.instance.LastAreaID;
            ZalvanoPlayerData.instance.SelectGodRealmIdx = -1;
            ChangeToHomeTopScene();
        }
        else if (ZalvanoPlayerData.instance.SelectRealmIdx != -1)
        {
            Debug.LogError("in realm: SelectRealmIdx=" + ZalvanoPlayerData.instance.SelectRealmIdx);
            //不會自動進下個區域，也沒有放棄區域
            UpdateMobHpBar(false);
            DestroyCurrentBattleMob();
            ZalvanoPlayerData.instance.CurrentAreaID = ZalvanoPlayerData.instance.LastAreaID;
            ZalvanoPlayerData.instance.SelectRealmIdx = -1;
            realmFinder.isChallenge = false;
            Setup(ZalvanoPlayerData.instance.CurrentAreaID);
        }
        else if (areaDicTable[currentAreaID].category == AreaCategory.boss_towertop)
        {
            Debug.LogError("boss_towertop: currentAreaID=" + currentAreaID);
            ZalvanoPlayerData.instance.CanJumpToBossArea = true;
            ZalvanoPlayerData.instance.CurrentAreaID = currentAreaID - 1;
            ZalvanoPlayerData.instance.LastAreaID = ZalvanoPlayerData.instance.CurrentAreaID;
            UpdateMobHpBar(false);
            DestroyCurrentBattleMob();
            Setup(ZalvanoPlayerData.instance.CurrentAreaID);
        }
        else
        {
            // Regular boss retire: already with a jump pending, nothing happens; otherwise step
            // back one area with a jump granted.
            if (ZalvanoPlayerData.instance.CanJumpToBossArea)
            {
                Debug.LogError("CanJumpToBossArea == true");
                return;
            }

            ZalvanoPlayerData.instance.CurrentAreaID = currentAreaID - 1;
            ZalvanoPlayerData.instance.CanJumpToBossArea = true;
            EventManager.instance.SendEvent(EventManager.EventID.MenuUiEnableRetireBossBtn, false);
            EventManager.instance.SendEvent(EventManager.EventID.OnEnableRealmBtn, true);
            EventManager.instance.SendEvent(EventManager.EventID.BattleCharacterDie);
            EventManager.instance.SendEvent(EventManager.EventID.CloseBossSkillEffectUI);
            Timing.RunCoroutine(State_GotoPrevAreaPos());
        }
    }

    void OnBattleContinueBoss(params object[] args)
    {
        EventManager.instance.SendEvent(EventManager.EventID.PlayParticle, "CFXM3_ResurrectionLight_Circle");
        // Continue refills HP to max and reopens attacks.
        characterControllerBase.battleHP = characterControllerBase.battleHPMax;
        UpdateCharacterHpBar(false);
        canAttackMob = true;
        EventManager.instance.SendEvent(EventManager.EventID.BattleCharacterContinue);
    }

    void OnClickMenuUiRetireBoss(params object[] args)
    {
        // Ignored during a skill. Otherwise the boss jump is granted and the player steps back one
        // area: tower-top restarts through Setup, others scroll back.
        if (isSkillAttackMob)
        {
            return;
        }

        EventManager.instance.SendEvent(EventManager.EventID.MenuUiEnableRetireBossBtn, false);
        EventManager.instance.SendEvent(EventManager.EventID.OnEnableRealmBtn, true);
        EventManager.instance.SendEvent(EventManager.EventID.BattleCharacterDie);
        EventManager.instance.SendEvent(EventManager.EventID.CloseBossSkillEffectUI);

        ZalvanoPlayerData.instance.CurrentAreaID = currentAreaID - 1;
        ZalvanoPlayerData.instance.CanJumpToBossArea = true;
        if (areaDicTable[currentAreaID].category == AreaCategory.boss_towertop)
        {
            ZalvanoPlayerData.instance.LastAreaID = ZalvanoPlayerData.instance.CurrentAreaID;
            UpdateMobHpBar(false);
            DestroyCurrentBattleMob();
            Setup(ZalvanoPlayerData.instance.CurrentAreaID);
        }
        else
        {
            Timing.RunCoroutine(State_GotoPrevAreaPos());
        }
    }

    void OnBattleFadeInOutEffect(params object[] args)
    {
        // Ignored while the fade image is already shown; it shows for 5.2 s.
        if (!imageFadeinout.gameObject.activeSelf)
        {
            Timing.RunCoroutine(MECExtensionMethods.CancelWith(StartImageFadeInOutEffect(), gameObject));
        }
    }

    void OnBattleMobFlee(params object[] args)
    {
        // Flee uses the same single-start guard as a kill; State_ShowMobDie skips rewards for it.
        if (!isShowMobDie)
        {
            isShowMobDie = true;
            Timing.RunCoroutine(MECExtensionMethods.CancelWith(State_ShowMobDie(BattleMobDieType.Flee), gameObject));
        }
        else
        {
            Debug.LogError("OnBattleMobFlee: BattleMobDieType=" + BattleMobDieType.Flee);
        }
    }
    void OnUpdatePartnerTotalAtk(params object[] args)
    {
        // Sums all owned partners, not just the current one: rank attack × atkmod, e.g. 100 × 1.2
        // + 50 × 1.0 gives 170.
        currentParnerTotalAtk = 0;
        float totalAtk = 0;
        for (int i = 0; i < ZalvanoPlayerData.instance.ListPartnerData.Count; i++)
        {
            ZalvanoPartnerData data = ZalvanoPlayerData.instance.ListPartnerData[i];
            PartnerData partnerData = partnerTable[data.id];
            totalAtk += partnerRankupTable.GetPartnerAtk(data.rank, partnerData.star) * partnerData.atkmod;
        }
        currentParnerTotalAtk = (int)totalAtk;
    }

    void OnUpdateSkillRune(params object[] args)
    {
        // Sets rune flags by skill slot; a null or non-SkillData argument is ignored.
        SkillData skillData = args[0] as SkillData;
        if (skillData == null)
        {
            return;
        }

        switch (skillData.skillid)
        {
            case 0:
                if (skillData.rune_effect_type == RuneEffectType.skill02_chain_skill01)
                {
                    Debug.LogWarning("閃光連斬發動期間可以連鎖發動幻影突擊，連鎖後幻影突擊必定爆擊");
                    enableSkill02ChainSkill01 = true;
                }
                else
                {
                    enableSkill02ChainSkill01 = false;
                }
                break;
            case 1:
                if (skillData.rune_effect_type == RuneEffectType.skill01_chain_skill02)
                {
                    Debug.LogWarning("幻影突擊發動期間可以連鎖發動閃光連斬，連鎖後閃光連斬技能動作加速");
                    enableSkill01ChainSkill02 = true;
                }
                else
                {
                    enableSkill01ChainSkill02 = false;
                }
                break;
            case 2:
                break;
            case 3:
                // Slot 3 passives: max_mp raises max TP by 10 and restarts regen; any other rune
                // restores default max TP and stops regen. Atk interval and crit cooldown values
                // are reset when their runes are absent.
                if (skillData.rune_effect_type == RuneEffectType.max_mp)
                {
                    Debug.LogWarning("被動：魔力上限提高 10 點，每秒恢復 5 點魔力。");
                    characterControllerBase.MaxTp = CharacterControllerBase.DEFAULT_MAX_TP + 10;
                    Timing.KillCoroutines(coroutineStartRevertMp);
                    coroutineStartRevertMp = Timing.RunCoroutine(StartRevertMp((int)skillData.rune_value));
                }
                else
                {
                    characterControllerBase.MaxTp = CharacterControllerBase.DEFAULT_MAX_TP;
                    Timing.KillCoroutines(coroutineStartRevertMp);
                }
                EventManager.instance.SendEvent(EventManager.EventID.UpdateMaxTp, characterControllerBase.MaxTp);
                if (skillData.rune_effect_type == RuneEffectType.sub_atkpen)
                {
                    Debug.LogWarning("被動：使夥伴的攻擊速度加快 1 秒。");
                    subAtkPen = skillData.rune_value;
                }
                else
                {
                    subAtkPen = 0;
                }

                if (skillData.rune_effect_type == RuneEffectType.cri_sub_cooldown_time)
                {
                    Debug.LogWarningFormat("被動：普攻爆擊可以使幻影突擊、閃光連斬的冷卻時間降低{0}秒", skillData.rune_value);
                    criSubCooldownTime = skillData.rune_value;
                }
                else
                {
                    criSubCooldownTime = 0;
                }

                break;
        }
    }

    IEnumerator<float> StartRevertMp(int revertMp)
    {
        // Accumulates frame time and adds revertMp each full second; the counter resets to 0, so
        // any leftover time past one second is dropped.
        float sec = 0;
        while (true)
        {
            sec += Time.deltaTime;
            if (sec >= 1)
            {
                sec = 0;
                characterControllerBase.battleTP += revertMp;
                UpdateCharacterTpUI();
            }
            yield return Timing.WaitForOneFrame;
        }
    }

    void OnSettingsEnableMoonMoon(params object[] args)
    {
        // With two arguments, args[1] marks a tutorial change and args[0] sets the trial flag.
        // Otherwise a single true, or a saved setting of 1 (the default), takes enableMoonMoon
        // from player data; anything else turns it off.
        bool isTutorial = false;
        if(args.Length>1)
            isTutorial = (bool)args[1];

        if (isTutorial)
        {
            tutorialMoonMoon = (bool)args[0];
        }
        else
        {
            bool resetOption = false;
            if (args.Length == 1 && (bool)args[0])
            {
                resetOption = true;
            }
            else if (PlayerPrefs.GetInt("zalvano_settings_moonmoon", 1) == 1)
            {
                resetOption = true;
            }

            if (resetOption)
            {
                enableMoonMoon = ZalvanoPlayerData.instance.MoonMoon;
            }
            else
            {
                enableMoonMoon = false;
            }
        }
        
    }

    IEnumerator<float> StartImageFadeInOutEffect()
    {
        // Shows the fade image for 5.2 s, then hides it.
        imageFadeinout.gameObject.SetActive(true);
        yield return Timing.WaitForSeconds(5.2f);
        imageFadeinout.gameObject.SetActive(false);
    }

    void OnSetCurrentPartner(params object[] args)
    {
        // The partner loop is stopped while the partner changes; it restarts in the load callback,
        // or in the next Setup if no partner loads.
        if (coroutineStatePartnerAttackMob.IsValid)
        {
            Timing.KillCoroutines(coroutineStatePartnerAttackMob);
            coroutineStatePartnerAttackMob = new CoroutineHandle();
        }

        //destroy current
        if (currentPartnerAnimController != null)
        {
            currentPartnerAnimController.Moveout();
            currentPartnerAnimController = null;
        }

        // Partner id 0 clears the partner; otherwise the owned partner's record gets its rank and
        // its model loads at the start position.
        if (ZalvanoPlayerData.instance.CurrentPartnerID == 0)
        {
            currentPartnerData = null;
        }
        else//setup partner
        {
            ZalvanoPartnerData data = ZalvanoPlayerData.instance.ListPartnerData.Find((x) =>
            {
                return x.id == ZalvanoPlayerData.instance.CurrentPartnerID;
            });

            if (data != null)
            {
                int partnerId = data.id;
                currentPartnerData = partnerTable[partnerId];
                currentPartnerData.battleRank = data.rank;

                ResourceManager.instance.LoadGameObject<PartnerAnimController>("BattlePartner/" + currentPartnerData.model, (partnerAnimController) =>
                {
                    partnerOffset.localPosition = partnerOffsetStartPos;
                    currentPartnerAnimController = partnerAnimController;
                    currentPartnerAnimController.transform.SetParent(partnerOffset, false);
                    if (!coroutineStatePartnerAttackMob.IsValid)
                    {
                        coroutineStatePartnerAttackMob = Timing.RunCoroutine(State_PartnerBuffAttackMob());
                    }
                });
            }
        }
    }

    void OnStartCountdownAdsChest(params object[] args)
    {
        // Ignored if a countdown is already running.
        if (!coroutineStartCountdownAdsChest.IsValid)
        {
            coroutineStartCountdownAdsChest = Timing.RunCoroutine(StartCountdownAdsChest());
        }
    }

    IEnumerator<float> StartCountdownAdsChest()
    {
        // A saved remainder is used once and deleted; otherwise the wait is random within
        // AdsRewardTime.
        if (PlayerPrefs.HasKey(ZALVANO_ADS_WAITTIME))
        {
            currentAdsWaitTime = PlayerPrefs.GetFloat(ZALVANO_ADS_WAITTIME);
            PlayerPrefs.DeleteKey(ZALVANO_ADS_WAITTIME);
            PlayerPrefs.Save();
        }
        else
        {
            Vector2 waitTimeEdge = ZalvanoDefineScriptableObject.instance.AdsRewardTime;
            currentAdsWaitTime = UnityEngine.Random.Range(waitTimeEdge.x, waitTimeEdge.y);
        }
        Debug.Log("StartCountdownAdsChest: currentAdsWaitTime=" + currentAdsWaitTime);
        // Counts down in whole seconds.
        while (currentAdsWaitTime > 0)
        {
            yield return Timing.WaitForSeconds(1f);
            currentAdsWaitTime -= 1;
        }

        // At level 10 or more the chest is armed and the handle reset; below that a new countdown
        // starts, and it draws a fresh random time because the saved key was deleted.
        if (ZalvanoPlayerData.instance.GetCurrentCharacterData().Level >= 10)
        {
            dropAdsChest = true;
            coroutineStartCountdownAdsChest = new CoroutineHandle();
        }
        else
        {
            coroutineStartCountdownAdsChest = Timing.RunCoroutine(StartCountdownAdsChest());
        }
    }

    void ChangeToHomeTopScene()
    {
        // Closes submenus before the scene change starts.
        EventManager.instance.SendEvent(EventManager.EventID.MenuUiCloseAllSub);
        Timing.RunCoroutine(StartChangeScene("HomeTop"));
    }

    IEnumerator<float> StartChangeScene(string sceneName)
    {
        // Opens the loading UI, destroys pooled objects, waits 0.2 s, then changes scene.
        yield return Timing.WaitUntilDone(Timing.RunCoroutine(SceneManager.instance.StartOpenLoadingUI(false)));

        GameObjectPoolManager.instance.DestroyCachedGameObject();

        yield return Timing.WaitForSeconds(0.2f);
        SceneManager.instance.ChangeScene(sceneName);
    }

    /// <summary>
    /// 背景與角色的提前選項
    /// </summary>
    void UpdateHometopSetting(int clearedAreaID, bool isEd = false)
    {
        // A new highest clear, or the ending, records the area and writes its background and
        // character choices. Tower-top and realm change clears outside the ending do not record.
        // When the record is not beaten, a record held by one of those two categories is replaced
        // by this area.
        if (ZalvanoPlayerData.instance.ClearAreaMaxId < clearedAreaID || isEd)
        {
            if (!isEd)
            {
                if (areaDicTable.ContainsKey(clearedAreaID))
                {
                    if (areaDicTable[clearedAreaID].category == AreaCategory.boss_towertop
                        || areaDicTable[clearedAreaID].category == AreaCategory.realm_changearea)
                    {
                        //王城清除不提前更新
                        return;
                    }
                }

            }
            ZalvanoPlayerData.instance.ClearAreaMaxId = clearedAreaID;
            var idsetDatas = indexSetTable.GetAutoSwitchDataList(clearedAreaID);
            for (int i = 0; i < idsetDatas.Count; i++)
            {
                if (idsetDatas[i].type == IndexSetTable.IndexSetType.background)
                {
                    PlayerPrefs.SetInt(PLAYER_PREFS_BG_ID, idsetDatas[i].id);
                }
                else
                {
                    PlayerPrefs.SetInt(PLAYER_PREFS_CHARA_ID, idsetDatas[i].id);
                }
            }
        }
        else
        {
            if (areaDicTable.ContainsKey(ZalvanoPlayerData.instance.ClearAreaMaxId))
            {
                if (areaDicTable[ZalvanoPlayerData.instance.ClearAreaMaxId].category == AreaCategory.boss_towertop
                    || areaDicTable[ZalvanoPlayerData.instance.ClearAreaMaxId].category == AreaCategory.realm_changearea)
                {
                    ZalvanoPlayerData.instance.ClearAreaMaxId = clearedAreaID;
                }
            }
            else if (areaDicTable.ContainsKey(clearedAreaID))
            {
                if (areaDicTable[clearedAreaID].category == AreaCategory.boss_towertop
                    || areaDicTable[clearedAreaID].category == AreaCategory.realm_changearea)
                {
                    //王城清除不提前更新
                    return;
                }
                ZalvanoPlayerData.instance.ClearAreaMaxId = clearedAreaID;
            }
        }


    }

    void OnStartCheckTutorialEvent(params object[] args)
    {
        // Only the ATTACK tutorial state is handled; args[1] then opens or locks attacks.
        TutorialManager.TUTORIAL_STATE state = (TutorialManager.TUTORIAL_STATE)args[0];

        switch (state)
        {
            case TutorialManager.TUTORIAL_STATE.ATTACK:
                canAttackMob = (bool)args[1];
                break;
        }
    }
}
