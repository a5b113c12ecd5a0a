/*
 * Shows the current character's name, level, HP, ATK and exp bar, and lets the player hold a
 * button to pour SP into that character's exp. Enabling the panel loads the tables and player
 * data, fills the texts and works out whether a next level exists. A press starts a coroutine that
 * moves a chunk of SP into Exp every 0.1 s, with the chunk growing the longer the hold lasts, and
 * levels the character up once Exp passes the level's threshold. A release, Close or a
 * skill-unlock event kills that coroutine and settles any level-up still pending. A level-up
 * refunds surplus exp as SP, reloads stats and fires the level-up events, effects and tutorials,
 * while a Spine completion handler chains the character's animations back to idle.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using MovementEffects;

public class CharacterUI : MonoBehaviour
{
	/// <summary>
	/// Spine animation names; OnSpineComplete matches the finished track's name against these to
	/// pick the next animation.
	/// </summary>
	private const string ANIM_SPINE_ZALVANO_IDLE = "Idle";
	private const string ANIM_SPINE_ZALVANO_DOYA = "Doya";
	private const string ANIM_SPINE_ZALVANO_DOYAIDLE = "DoyaIdle";
	private const string ANIM_SPINE_ZALVANO_RETURNIDLE = "ReturnIdle";
	private const string ANIM_SPINE_ZALVANO_NOSPDOYA = "NoSpDoya";
	private const string ANIM_SPINE_ZALVANO_NOSPIDLE = "NoSpIdle";
	/// <summary>
	/// Particle names passed through EventManager to start and stop the exp and level-up effects.
	/// </summary>
	private const string CHARACTER_EXP_UP_EFFECT = "charaExpUp";
	private const string CHARACTER_LEVEL_UP_EFFECT = "charaLvUp";
	private const string SOUNDFX_CHARACTER_LEVEL_UP = "lvup_general";
	private const string SOUNDFX_CHARACTER_CHARGE_LOOP = "Lvup_charge";

	/// <summary>
	/// Localization keys whose text is placed before the HP and ATK gains shown after a level-up.
	/// </summary>
	private const string MENUUI_LVUP_HP = "MENUUI_LVUP_HP";
	private const string MENUUI_LVUP_ATK = "MENUUI_LVUP_ATK";
	private static readonly int HASH_CLOSE = Animator.StringToHash("close");
	private static readonly int HASH_TRIGGER_IMAGE_LVUP = Animator.StringToHash ("triggerImageLvup");

    public Animator animator;

    [Header("升級裝飾")]
    public Animator animatorImageLvup;

    public Text textLvupHp;
    public Text textLvupAtk;
    [Header("技能按鈕")]
    public Button btnSkill;
    [Header("增加經驗按鈕")]
    public RectTransform btnAddExpPress;
    [Header("角色經驗條")]
    public Slider sliderExp;
    [Header("角色經驗條文字")]
    public Text textNextExp;
    [Header("角色名稱")]
    public Text textName;
    [Header("角色等級")]
    public Text textLevel;
    [Header("角色HP")]
    public Text textHp;
    [Header("角色ATK")]
    public Text textAtk;

    public Spine.Unity.SkeletonGraphic skeletonGraphic;

    private CharacterTable characterTable;
    private SkillTable skillTable;

    private ZalvanoCharacterData zalvanoCharacterData;
    private CharacterData currentChracterData;

    private CoroutineHandle coroutineStartAddExp;

    private Dictionary<int, WeaponData> weaponTable = null;
    private Dictionary<int, WeaponStatData> weaponStatTable = null;
    private Dictionary<int, PartnerData> partnerTable = null;

    /// <summary>
    /// Tuning for GetAddExpSpRule. With the defaults (3, 3, 0.5, 1) a level takes about 3 s of
    /// holding at first, and each further 3 s of holding cuts 0.5 s from that, down to a floor of 1
    /// s.
    /// </summary>
    public float Up_OrginalTime = 3f;
    public float Up_PressStartCutTime = 3f;
    public float Up_PressSpdCut = 0.5f;
    public float Up_TimeLimit = 1f;
    

    [Header("Tip Icon")]
    public MenuUITip menuUITip;

    private bool currentTab = true;
    /// <summary>
    /// False when the table has no row for Level + 1; the press handlers then return at once, so
    /// nothing is spent at max level, except that a release still ends a hold that reached it.
    /// </summary>
    private bool hasNextLevel = true;

    /// <summary>
    /// Activating the object runs OnEnable, so the panel is filled before the rune tip check.
    /// </summary>
    public void Open()
    {
        gameObject.SetActive(true);

        if (TipManager.instance.CheckAllRuneTip(false))
        {
            menuUITip.OpenTip(TipManager.TipType.red);
        }
    }

    /// <summary>
    /// Subscribed once here rather than in OnEnable, so reopening the panel doesn't add the handler
    /// again.
    /// </summary>
    private void Start() 
    {
        skeletonGraphic.AnimationState.Complete += OnSpineComplete;

    }

    private void OnEnable()
    {
        StartInit();
    }

    /// <summary>
    /// The tables and character data must be loaded before SetupCharacterTab, which reads both. The
    /// event registration made here is undone in OnDisable, so it is made once per enable.
    /// </summary>
    private void StartInit()
    {
        characterTable = TableManager.instance.GetLoadedTable<CharacterTable>("character");
        skillTable = TableManager.instance.GetLoadedTable<SkillTable>("skill");
        zalvanoCharacterData = ZalvanoPlayerData.instance.GetCurrentCharacterData();

        EventManager.instance.RegisterEvent(EventManager.EventID.UpdateSkillUnlock, OnOpenSkillUnlockUI);

        SetupCharacterTab();

        skeletonGraphic.AnimationState.SetAnimation(0, ANIM_SPINE_ZALVANO_IDLE, true);

        // A missing row for Level + 1 means the character is at the last level in the table.
        CharacterData nextLevelData = characterTable.listTableData.Find(x => x.characterID == ZalvanoPlayerData.instance.CurrentCharacterID && x.level == zalvanoCharacterData.Level + 1);

        hasNextLevel = (nextLevelData == null) ? false : true;
    }

    private void OnDisable()
    {
        EventManager.instance.UnRegisterEvent(EventManager.EventID.UpdateSkillUnlock, OnOpenSkillUnlockUI);
    }

    /// <summary>
    /// A skill unlock is handled like a release of the exp button, which stops the SP feed.
    /// </summary>
    private void OnOpenSkillUnlockUI(params object[] args)
    {
        OnPressUpBtnAddExp(); //停止增加經驗
    }

    /// <summary>
    /// currentChracterData is the table row for the current level; its lvupsp is the exp threshold
    /// used by the slider, the feed coroutine and GetAddExpSpRule.
    /// </summary>
    private void SetupCharacterTab()
    {
        currentChracterData = characterTable.GetCharacterData(ZalvanoPlayerData.instance.CurrentCharacterID, zalvanoCharacterData.Level);
        textName.text = currentChracterData.name + " Lv.";
        textLevel.text = currentChracterData.level.ToString();

        Timing.RunCoroutine(StartSetTextData());

        UpdateExpSlider();
    }

    /// <summary>
    /// Runs over several frames. ATK is the character's base atk plus every equipped weapon's atk,
    /// and HP is the base hp scaled by 1 plus the HP bonuses from weapons' second skill and from
    /// partner skills, rounded half up.
    /// </summary>
    IEnumerator<float> StartSetTextData()
    {
        float currentWeaponSkillHP = 0f;
        float currentPartnerSkillHP = 0f;
        //取得目前武器加成
        if (weaponTable == null)
            weaponTable = TableManager.instance.GetLoadedTable<WeaponTable>("weapon").dicTableData;
        if (weaponStatTable == null)
            weaponStatTable = TableManager.instance.GetLoadedTable<WeaponStatTable>("weapon_stat").dicTableData;
            
        //Atk Stat
        int totalAtk = 0;
        var listEquipData = zalvanoCharacterData.GetEquipDataList();
        for (int i = 0; i < ZalvanoCharacterData.MAX_EQUIP_SOLT; i++)
        {
            // Stops if the panel was hidden while the coroutine waited.
            if (!gameObject.activeSelf)
                yield break;
            
            var equipData = listEquipData[i];
            int weaponID = equipData.id;
            // An id of 0 marks an empty slot.
            if (weaponID == 0)
                continue;

            WeaponData weaponData = weaponTable[weaponID];
            if (weaponData.skill2type == WeaponSkillType.HP)
                currentWeaponSkillHP += weaponData.skill2value; //技能2是HP提升才加上去

            int lv = equipData.level;
            // Truncated per weapon. For example, a stat atk of 50 for the weapon's level, bonusAtk
            // 10 and atkMod 1.5 give (50 + 10) * 1.5 = 90.
            int atk = (int)((weaponStatTable[lv].atk + weaponData.bonusAtk) * weaponData.atkMod);
            totalAtk += atk;
        }
        yield return Timing.WaitForOneFrame;
        textAtk.text = (totalAtk + currentChracterData.atk).ToString();
                
        //取得目前Partner加成
        if (partnerTable == null)
            partnerTable = TableManager.instance.GetLoadedTable<PartnerTable>("partner").dicTableData;

        // A partner skill counts only once the owned partner's rank reaches that skill's unlock
        // rank.
        for (int i = 0; i < ZalvanoPlayerData.instance.ListPartnerData.Count; i++)
        {
            PartnerData partnerData = partnerTable[ZalvanoPlayerData.instance.ListPartnerData[i].id];
            ZalvanoPartnerData zalvanoPartnerData = ZalvanoPlayerData.instance.ListPartnerData[i];
            if (partnerData.skill1type == PartnerSkillType.PartnerHP &&
                zalvanoPartnerData.rank >= partnerData.skill1getrank)
                currentPartnerSkillHP += partnerData.skill1value;
            if (partnerData.skill2type == PartnerSkillType.PartnerHP &&
                zalvanoPartnerData.rank >= partnerData.skill2getrank)
                currentPartnerSkillHP += partnerData.skill2value;
        }
        yield return Timing.WaitForOneFrame;
        // Adding 0.5 before the int cast rounds to nearest. For example, hp 200 with a 0.1 weapon
        // bonus gives about 220.5, which becomes 220.
        int currentHp = (int)(currentChracterData.hp * (1 + currentWeaponSkillHP + currentPartnerSkillHP) + 0.5f);
        textHp.text = currentHp.ToString();
        yield return Timing.WaitForOneFrame;
    }

    private void SetupSkillTab()
    {
    }

    private void SetupTab(bool characterOrSkill)
    {
    }

    /// <summary>
    /// The Setup callback runs on the UI that UIManager opens.
    /// </summary>
    public void OnClickSkillBtn()
    {
        UIManager.instance.OpenUI<SkillInfoUIv2>("UI/ui_skill_info_v2", ui =>
        {
            ui.Setup();
        }, 
        UIManager.TransferEffect.FADE, false);
    }

    /// <summary>
    /// At the last level the press does nothing. With no SP, only the SP display is refreshed and
    /// NoSpIdle plays, which OnSpineComplete then returns to Idle.
    /// </summary>
    public void OnPressDownBtnAddExp()
    {
        if (!hasNextLevel) return;

        if (ZalvanoPlayerData.instance.SP == 0)
        {
            EventManager.instance.SendEvent(EventManager.EventID.MenuUiUpdateSp);
            skeletonGraphic.AnimationState.SetAnimation(0, ANIM_SPINE_ZALVANO_NOSPIDLE, false);
            return;
        }
            

        EventManager.instance.SendEvent(EventManager.EventID.InstantiateParticle, CHARACTER_EXP_UP_EFFECT);

        SoundManager.instance.PlaySoundLoop(SOUNDFX_CHARACTER_CHARGE_LOOP);

        skeletonGraphic.AnimationState.SetAnimation(0, ANIM_SPINE_ZALVANO_DOYA, false);

        // Cancels running tweens and resets colour and scale before the pulse. Color.white also
        // restores the alpha that a release fades to 0.
        LeanTween.cancel(btnAddExpPress.gameObject);
        btnAddExpPress.GetComponent<Image>().color = Color.white;
        btnAddExpPress.localScale = Vector3.one;
        LeanTween.scale(btnAddExpPress.gameObject, new Vector2(1.05f, 1.05f), 0.2f).setEase(LeanTweenType.pingPong).setLoopPingPong(1);
        // Kills any earlier feed so only one coroutine moves SP at a time.
        Timing.KillCoroutines(coroutineStartAddExp);
        coroutineStartAddExp = Timing.RunCoroutine(CoroutineStartAddExp());
    }

    /// <summary>
    /// Doya hands over to the looping DoyaIdle. ReturnIdle, NoSpDoya and NoSpIdle each hand back to
    /// the looping Idle. Idle and DoyaIdle loop, so they need no follow-up.
    /// </summary>
    void OnSpineComplete(Spine.TrackEntry trackEntry)
    {
        switch (trackEntry.Animation.Name)
        {
            case ANIM_SPINE_ZALVANO_IDLE:
                break;

            case ANIM_SPINE_ZALVANO_DOYA:
                skeletonGraphic.AnimationState.SetAnimation(0, ANIM_SPINE_ZALVANO_DOYAIDLE, true);

                break;

            case ANIM_SPINE_ZALVANO_DOYAIDLE:
                break;

            case ANIM_SPINE_ZALVANO_RETURNIDLE:
                skeletonGraphic.AnimationState.SetAnimation(0, ANIM_SPINE_ZALVANO_IDLE, true);
                break;
            case ANIM_SPINE_ZALVANO_NOSPDOYA:
                skeletonGraphic.AnimationState.SetAnimation(0, ANIM_SPINE_ZALVANO_IDLE, true);
                break;
            case ANIM_SPINE_ZALVANO_NOSPIDLE:
                skeletonGraphic.AnimationState.SetAnimation(0, ANIM_SPINE_ZALVANO_IDLE, true);
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Also called from Close and from the skill-unlock event.
    /// </summary>
    public void OnPressUpBtnAddExp()
    {
        if (!hasNextLevel && !coroutineStartAddExp.IsValid) return;

        EventManager.instance.SendEvent(EventManager.EventID.MenuUiStopUpdateSp);
        EventManager.instance.SendEvent(EventManager.EventID.StopParticle, CHARACTER_EXP_UP_EFFECT);

        SoundManager.instance.StopSoundLoop(SOUNDFX_CHARACTER_CHARGE_LOOP);
        //將按鈕淡化
        LeanTween.alpha(btnAddExpPress, 0, 0.2f);
        // The handle is reset to a default value after the kill, so IsValid is false until the
        // next press starts a feed.
        if (coroutineStartAddExp.IsValid)
        {
            Timing.KillCoroutines(coroutineStartAddExp);
            coroutineStartAddExp = new CoroutineHandle();
            // If NoSpDoya is playing, it is left to finish so that OnSpineComplete can return to
            // Idle.
            if(skeletonGraphic.AnimationState.GetCurrent(0).animation.name != ANIM_SPINE_ZALVANO_NOSPDOYA)
                skeletonGraphic.AnimationState.SetAnimation(0, ANIM_SPINE_ZALVANO_RETURNIDLE, false);
            
            //例外處理，因為扣除時已經把下一級的經驗包含，所以這邊是直接看是否有升級
            if (currentChracterData.lvupsp - zalvanoCharacterData.Exp <= 0)
            {
                // A level-up can still be pending here because the feed levels up only once Exp
                // exceeds lvupsp plus the last chunk. For example, with lvupsp 300 and a chunk of
                // 12, Exp 305 stays pending during the hold, and on release it gives
                // UpdateCharacter(5).
                UpdateCharacter(zalvanoCharacterData.Exp - currentChracterData.lvupsp);
                UpdateExpSlider();
            }
        }

        // Tip markers are refreshed after every release, whether or not anything was spent.
        TipManager.instance.CheckCharacterLvTip();
        TipManager.instance.CheckWeaponTipState();
        TipManager.instance.CheckAllRuneTip(true);
        TipManager.instance.CheckAdsRewardTime();
    }

    /// <summary>
    /// Every 0.1 s one chunk of SP moves into Exp, capped at the SP that is left. pressTime starts
    /// at 0.1 and grows by 0.1 each tick, which makes the chunk grow. The loop ends when SP runs
    /// out or UpdateCharacter clears hasNextLevel.
    /// </summary>
    IEnumerator<float> CoroutineStartAddExp()
    {
        float pressTime = 0.1f;
        int addExp = GetAddExpSpRule(pressTime);
        while (hasNextLevel && ZalvanoPlayerData.instance.SP > 0)
        {
            int sp = ZalvanoPlayerData.instance.SP > addExp ? addExp : (int)ZalvanoPlayerData.instance.SP;
            zalvanoCharacterData.Exp += sp;
            ZalvanoPlayerData.instance.SP -= sp;

            // The level-up waits for the tick after the bar is full. For example, with lvupsp 300
            // and a chunk of 10, Exp 310 is not above 310, but 320 is, so UpdateCharacter(20)
            // refunds 20 SP and resets Exp to 0.
            if (zalvanoCharacterData.Exp > currentChracterData.lvupsp + sp)
            {
                UpdateCharacter(zalvanoCharacterData.Exp - currentChracterData.lvupsp);

                addExp = GetAddExpSpRule(pressTime);
            }

            UpdateExpSlider();
            EventManager.instance.SendEvent(EventManager.EventID.MenuUiUpdateSp);

            yield return Timing.WaitForSeconds(0.1f);

            pressTime += 0.1f;
            addExp = GetAddExpSpRule(pressTime);
        }

        // Reached when SP runs out, or the last level is reached, while the button is still held.
        skeletonGraphic.AnimationState.SetAnimation(0, ANIM_SPINE_ZALVANO_NOSPDOYA, false);
        EventManager.instance.SendEvent(EventManager.EventID.StopParticle, CHARACTER_EXP_UP_EFFECT);

        SoundManager.instance.StopSoundLoop(SOUNDFX_CHARACTER_CHARGE_LOOP);

        yield return Timing.WaitForOneFrame;
    }

    /// <summary>
    /// Returns the SP to move per 0.1 s tick, so that a level takes about originalTime seconds. For
    /// example, lvupsp 300 at pressTime 3.1 gives cutCount 1 and originalTime 2.5, so 300 / 2.5 *
    /// 0.1 + 0.5 = 12.5 truncates to 12. The result is at least 1, so a small lvupsp still
    /// advances.
    /// </summary>
    private int GetAddExpSpRule(float p_pressTime)
    {
        float originalTime = Up_OrginalTime;

        if (p_pressTime > Up_PressStartCutTime)
        {
            int cutCount = (int)(p_pressTime / Up_PressStartCutTime);
            originalTime -= cutCount * Up_PressSpdCut;

            if (originalTime < Up_TimeLimit)
                originalTime = Up_TimeLimit;
        }

        int result = (int)((currentChracterData.lvupsp / originalTime) * 0.1f + 0.5f);

        if (result <= 1)
            result = 1;

        return result;
    }

    /// <summary>
    /// The text shows the exp still needed, or "-" once Exp has reached lvupsp.
    /// </summary>
    private void UpdateExpSlider()
    {
        int nextExp = currentChracterData.lvupsp - zalvanoCharacterData.Exp;

        if (nextExp <= 0)
        {
            nextExp = 0;
            textNextExp.text = "-";
            
        }
        else
        {
            textNextExp.text = nextExp.ToString();
        }

        float value = (float)zalvanoCharacterData.Exp / currentChracterData.lvupsp;

        // When the target is lower, as after a level-up resets Exp to 0, the slider jumps down at
        // once instead of tweening backwards. It then tweens up over 0.1 s.
        if (sliderExp.value > value)
        {
            sliderExp.value = value; //怕會出現經驗超出
        }
        LeanTween.value(sliderExp.gameObject, OnTweenSlider, sliderExp.value, value, 0.1f);
    }

    private void OnTweenSlider(float value)
    {
        sliderExp.value = value;
    }

    /// <summary>
    /// After a true result the code reads the rows for Level and Level - 1, so it expects
    /// LevelUpCharacter to have raised Level. Surplus exp goes back to SP, and the new level starts
    /// at 0 Exp.
    /// </summary>
    private void UpdateCharacter(int overExp)
    {
        if (characterTable.LevelUpCharacter(ZalvanoPlayerData.instance.CurrentCharacterID, zalvanoCharacterData.Level))
        {
            ZalvanoPlayerData.instance.SP += overExp;
            zalvanoCharacterData.Exp = 0;

            currentChracterData = characterTable.GetCharacterData(ZalvanoPlayerData.instance.CurrentCharacterID, zalvanoCharacterData.Level);
            // Refreshing this lets the feed loop end at the last level.
            hasNextLevel = characterTable.listTableData.Exists(x => x.characterID == ZalvanoPlayerData.instance.CurrentCharacterID && x.level == zalvanoCharacterData.Level + 1);
            textLevel.text = currentChracterData.level.ToString();

            Timing.RunCoroutine(StartSetTextData());

            LeanTween.scale(textLevel.gameObject, new Vector3(1.35f, 1.35f, 1f), 0.1f).setLoopPingPong(1);

            //角色升級時，檢查解鎖技能
            skillTable.UpdateSkillUnlock();

            //角色升級時，背包 技能石 數量
            for (int i = 0; i < ZalvanoCharacterData.MAX_SKILL_SOLT; i++)
            {
                int skillRuneID = zalvanoCharacterData.CurrentSkillRuneList[i];
                if (skillRuneID == 0)
                    continue;

                SkillData skillData = skillTable.dicTableData[skillRuneID];

                EventManager.instance.SendEvent(EventManager.EventID.UpdateSkillRune, skillData);
            }

            TutorialManager.instance.SaveTutorial(TutorialManager.TUTORIAL_STATE.CHARACTER_LV_UP);
            EventManager.instance.SendEvent(EventManager.EventID.MenuUiEnableGroupSkillButton, true);

            EventManager.instance.SendEvent(EventManager.EventID.MenuUiUpdateSp);
            EventManager.instance.SendEvent(EventManager.EventID.CharacterLevelup);

            // The gains shown are the differences between the new and previous level rows.
            CharacterData prevLevelData = characterTable.GetCharacterData(ZalvanoPlayerData.instance.CurrentCharacterID, zalvanoCharacterData.Level -1);
            textLvupHp.text = LocalizationManager.instance.GetString(MENUUI_LVUP_HP, false) + (currentChracterData.hp - prevLevelData.hp);
            textLvupAtk.text = LocalizationManager.instance.GetString(MENUUI_LVUP_ATK, false) + (currentChracterData.atk - prevLevelData.atk);
            animatorImageLvup.gameObject.SetActive(true);
            animatorImageLvup.SetTrigger(HASH_TRIGGER_IMAGE_LVUP);
            EventManager.instance.SendEvent(EventManager.EventID.PlayParticle, CHARACTER_LEVEL_UP_EFFECT);

            SoundManager.instance.PlaySound(SOUNDFX_CHARACTER_LEVEL_UP);

            // Levels 20 and 40 each start a shop-bundle tutorial.
            if (zalvanoCharacterData.Level == 20)
            {
                Timing.RunCoroutine(TutorialManager.instance.StartTutorial(TutorialManager.TUTORIAL_STATE.LV20_SHOP_BUNDLE));
            }
            else if (zalvanoCharacterData.Level == 40)
            {
                Timing.RunCoroutine(TutorialManager.instance.StartTutorial(TutorialManager.TUTORIAL_STATE.LV40_SHOP_BUNDLE));
            }
        }
    }

    public void OnClickCharacterTabBtn()
    {
        SetupTab(true);
    }
    public void OnClickSkillTabBtn()
    {
        SetupTab(false);
    }

    /// <summary>
    /// Ends any hold first, so the SP feed, loop sound and particle stop before the close animation
    /// plays. The object stays active until OnAnimClose runs.
    /// </summary>
    public void Close()
    {
        if (!gameObject.activeSelf)
            return; //不需要切換

        OnPressUpBtnAddExp();

        animatorImageLvup.gameObject.SetActive (false);
        animator.Play(HASH_CLOSE);
        skeletonGraphic.AnimationState.ClearTracks();

        if (SceneManager.instance.CurrentSceneName == "HomeTop")
        {
            EventManager.instance.SendEvent(EventManager.EventID.CanvasMenuHomeTopVer);
        }
    }

    public void OnAnimClose()
    {
        gameObject.SetActive(false);
    }
}
