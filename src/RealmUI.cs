/*
 * Shows one realm's boss, stars, SP and rewards, lets the player cycle through the realm list with
 * the arrows, and counts down the realm's remaining time. Setup resets state and restarts the
 * StartSetUIInfo coroutine. That coroutine fills the text, loads the boss asynchronously, builds
 * the reward icons and then ticks the countdown each second. In FIND state the boss and rewards
 * stay hidden until OnBossImgActive and OnRewardActiveFade run. Closing goes through RealmUIClose
 * events that carry a fight flag and the realm index.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using MovementEffects;

public class RealmUI : ZalvanoUIBase
{
    // L10N
    private const string    L10N_UI_BAG_SPACE_ADD_MSG1 = "UI_BAG_SPACE_ADD_MSG1";
    private const string    L10N_UI_BAG_SPACE_ADD_MSG2 = "UI_BAG_SPACE_ADD_MSG2";

    private const string    UI_WEAPONICON_S = "WeaponIcon_S/ui_weaponicon_S2";
    private const string    UI_ITEMICON = "ItemIcon/ui_itemicon";
    private const string    UI_BATTLE = "Battle/";

    /// <summary>
    /// Reward slots per realm; each realm's types and ids need at least this many entries.
    /// </summary>
    private const int REWARD_MAX = 3;
    
    public Text             realmName;
    public Text             bossName;
    public Text             spAmount;
    public Text             textDisappear;
    public SpriteRenderer   bossCopyBg;
    public SpriteRenderer   aura;
    public Transform        bossPos;

    private List<RealmData> m_realmDataList;
    private int             m_nowIdx = 0;
    private GameObject      bossPrefab;
    public Animator         animator;

    public RealmItemIcon[]  realmItemIcons  = new RealmItemIcon[REWARD_MAX];
    public RealmRandomDot[] dots            = new RealmRandomDot[10];
    public GameObject[]     stars           = new GameObject[5];
    public GameObject[]     arrows          = new GameObject[2];

    /// <summary>
    /// Counts reward icons built by the current coroutine; the arrows do nothing until it reaches
    /// REWARD_MAX.
    /// </summary>
    private int             LoadAmount;

    public GameObject       fullInfoWindow;
    public RectTransform    fullInfoBg;
    public Text             fullInfoName;
    public Text             fullInfoDesc;

    private CoroutineHandle coroutineStartSetUIInfo;
    private AnimatorState   m_state = AnimatorState.DEFAULT;
    /// <summary>
    /// Expiry time of the shown realm in Unix seconds, compared against GetUnixTimeNow.
    /// </summary>
    private long            currentUnixTime;
    private static readonly int HASH_FIND       = Animator.StringToHash("anim_ui_realm_find");
    private static readonly int HASH_ARROW      = Animator.StringToHash("anim_ui_realm_arrow");
    protected static readonly int HASH_IDLE     = Animator.StringToHash("idle");

    private const float radius = 250f;
    private const float angle = 36f;

    /// <summary>
    /// Indexed by star - 1, so star must be 1 to 5.
    /// </summary>
    public Sprite[]   auras = new Sprite[5];
    public enum AnimatorState
    {
        FIND = 0,
        DEFAULT = 1,
    }

    /// <summary>
    /// Formats the time left until expiry; e.g. 3725 seconds gives hour 1, min 62 - 60 = 2 and sec
    /// 5, so 01:02:05 followed by the suffix. Zero or negative yields the empty string, which
    /// StartSetUIInfo treats as expired.
    /// </summary>
    private string GetLeaveTime(long currentUnixTime)
    {
        long allSeconds = currentUnixTime - ZalvanoPlayerData.GetUnixTimeNow;
        if (allSeconds > 0)
        {
            int hour = (int)(allSeconds / 3600);
            int min = (int)(allSeconds / 60) - (hour * 60);
            int sec = (int)(allSeconds % 60);

            return string.Format("{0:00}:{1:00}:{2:00}後消失", hour, min, sec);
        }

        return string.Empty;
    }

    /// <summary>
    /// p_nowIdx must be valid for both the realm list and ListRealmRemainTime; the arrows are
    /// hidden when there is at most one realm.
    /// </summary>
    public void Setup(List<RealmData> p_realmDataList, int p_nowIdx, AnimatorState p_state = AnimatorState.FIND)
    {
        m_realmDataList = p_realmDataList;
        m_nowIdx        = p_nowIdx;
        m_state         = p_state;
        // Locks the arrows until the new realm's rewards are built.
        LoadAmount      = 0;

        currentUnixTime = ZalvanoPlayerData.instance.ListRealmRemainTime[p_nowIdx];

        // Stops the previous realm's coroutine so only one countdown updates the text and can send
        // the close events.
        Timing.KillCoroutines(coroutineStartSetUIInfo);

        if (p_realmDataList.Count <= 1)
        {
            for (int i = 0; i < arrows.Length; i++)
                arrows[i].SetActive(false);
        }

        coroutineStartSetUIInfo = Timing.RunCoroutine(StartSetUIInfo(m_realmDataList[m_nowIdx]));
    }

    IEnumerator<float> StartSetUIInfo(RealmData currentRealmData)
    {
        realmName.text  = currentRealmData.realmName;
        bossName.text   = currentRealmData.bossName;
        spAmount.text   = currentRealmData.sp.ToString();
        // Stars light up by index: star 3 shows stars 0, 1 and 2.
        aura.sprite     = auras[currentRealmData.star - 1];

        for(int i = 0; i < stars.Length; i++)
            stars[i].SetActive(currentRealmData.star - 1 >= i ? true:false);

        // Drops the previous realm's boss so that switching realms keeps one instance under
        // bossPos.
        if (null != bossPrefab)
            Destroy(bossPrefab);

        for (int i = 0; i < realmItemIcons.Length; i++)
            realmItemIcons[i].ClearImageObj();

        // The callback instantiates the boss under bossPos on its layer and reads realmUiOffset
        // before destroying the BattleBossBase component on this copy.
        ResourceManager.instance.Load(UI_BATTLE + currentRealmData.bossPrefab, (Object prefab) =>
        {
            Vector3 uiOffset = new Vector3(0, 0, 0);

            GameObject boss = Instantiate(prefab) as GameObject;
            boss.transform.SetParent(bossPos, false);
            boss.SetAllGameObjectLayer(bossPos.gameObject.layer);
            BattleBossBase bossBase = boss.GetComponent<BattleBossBase>();
            if(null != bossBase)
            {
                uiOffset = bossBase.realmUiOffset;
                Destroy(bossBase);
            }

            // The boss root needs a SpriteRenderer. bossPos moves opposite to the sprite's local
            // offset plus uiOffset, e.g. a sprite at (1, 2) puts bossPos at (-1, -2) + uiOffset,
            // while bossCopyBg copies the sprite's offset, image, flip and scale.
            SpriteRenderer sprtRndr = boss.GetComponent<SpriteRenderer>();
            sprtRndr.sortingOrder = 2;
            bossPos.transform.localPosition = new Vector3(-sprtRndr.transform.localPosition.x, -sprtRndr.transform.localPosition.y, 0) + uiOffset;
            bossCopyBg.transform.localPosition = new Vector3(sprtRndr.transform.localPosition.x, sprtRndr.transform.localPosition.y, 0);
            bossCopyBg.sprite = sprtRndr.sprite;
            bossCopyBg.flipX = sprtRndr.flipX;
            bossCopyBg.transform.localScale = sprtRndr.transform.localScale;

            bossPrefab = boss;

            // FIND hides the boss and plays the discovery animation; otherwise OnBossImgActive
            // shows the boss and OnAnimationEnd starts the arrow animation at once.
            if (m_state == AnimatorState.FIND)
            {
                boss.SetActive(false);
                animator.Play(HASH_FIND);
            }
            else
            {
                OnBossImgActive();
                OnAnimationEnd();
            }
        });

        // Each reward id must be present in its table for the lookups below.
        var weaponTable = TableManager.instance.GetLoadedTable<WeaponTable>("weapon").dicTableData;
        yield return Timing.WaitForSeconds(0.1f);

        var itemTable = TableManager.instance.GetLoadedTable<ItemTable>("item").dicTableData;
        yield return Timing.WaitForSeconds(0.1f);

        for (int i = 0; i < REWARD_MAX; i++)
        {
            // Any type other than weapon is looked up in the item table.
            if (currentRealmData.types[i] == DropgroupType.weapon)
            {
                WeaponData weaponData = weaponTable[currentRealmData.ids[i]];
                realmItemIcons[i].Setup(weaponData, OnActiveSkillInfoWindow);
                // In FIND the icons stay hidden until OnRewardActiveFade shows them.
                if (m_state == AnimatorState.FIND)
                    realmItemIcons[i].gameObject.SetActive(false);

                LoadAmount++;
            }
            else
            {
                ItemData itemData = itemTable[currentRealmData.ids[i]];
                realmItemIcons[i].Setup(itemData, OnActiveSkillInfoWindow);
                if (m_state == AnimatorState.FIND)
                    realmItemIcons[i].gameObject.SetActive(false);

                LoadAmount++;
            }
        }

        // Refreshes the countdown once a second; on expiry it sends RealmClearTimeOver, then
        // RealmUIClose with false and the index, hides the boss and closes.
        while(true)
        {
            textDisappear.text = GetLeaveTime(currentUnixTime);
            if(textDisappear.text == string.Empty)
            {
                EventManager.instance.SendEvent(EventManager.EventID.RealmClearTimeOver);

                EventManager.instance.SendEvent(EventManager.EventID.RealmUIClose, false, m_nowIdx);
                bossPos.gameObject.SetActive(false);

                OnClickCloseBtn();
                yield break;
            }

            yield return Timing.WaitForSeconds(1);
        }
    }

    /// <summary>
    /// Both arrows are ignored until all rewards are built and wrap around, e.g. with 4 realms left
    /// goes from 0 to 3 and right from 3 to 0; they reload in DEFAULT, so no find animation plays.
    /// </summary>
    public void OnClickLeftArrow()
    {
        if (LoadAmount != REWARD_MAX) return;

        if (m_nowIdx < 1)
        {
            m_nowIdx = m_realmDataList.Count - 1;
        }
        else
        {
            m_nowIdx--;
        }

        Setup(m_realmDataList, m_nowIdx, AnimatorState.DEFAULT);
    }

    public void OnClickRightArrow()
    {
        if (LoadAmount != REWARD_MAX) return;

        if (m_nowIdx + 1 >= m_realmDataList.Count)
        {
            m_nowIdx = 0;
        }
        else
        {
            m_nowIdx++;
        }

        Setup(m_realmDataList, m_nowIdx, AnimatorState.DEFAULT);
    }

    /// <summary>
    /// With a full bag this opens the space purchase dialog and keeps the realm UI open; otherwise
    /// it stops the countdown and sends RealmUIClose with true and the index.
    /// </summary>
    public void OnClickChallengeNow()
    {
        SoundManager.instance.PlaySound(SOUNDFX_BTN_SOUND_CLICK);

        if (ZalvanoPlayerData.instance.IsNeedAddBagSpace())
        {
            OnAddSpace();
            return;
        }

        Timing.KillCoroutines(coroutineStartSetUIInfo);
        EventManager.instance.SendEvent(EventManager.EventID.RealmUIClose, true, m_nowIdx);
        OnClickCloseBtn();
    }

    /// <summary>
    /// Declining sends RealmUIClose with false and the index, hides the boss and starts the realm
    /// tutorial before closing.
    /// </summary>
    public void OnClickChallageLater()
    {
        SoundManager.instance.PlaySound(SOUNDFX_BTN_SOUND_CLICK);

        Timing.KillCoroutines(coroutineStartSetUIInfo);
        EventManager.instance.SendEvent(EventManager.EventID.RealmUIClose, false, m_nowIdx);        
        bossPos.gameObject.SetActive(false);
        
        Timing.RunCoroutine(TutorialManager.instance.StartTutorial(TutorialManager.TUTORIAL_STATE.REALM));

        OnClickCloseBtn();
    }

    /// <summary>
    /// Places the dots on a circle of radius 250, with dot i at i × 36 degrees; e.g. dot 1 goes to
    /// about (202, 147).
    /// </summary>
    public void OnDotAnimationStart()
    {
        for (int i = 0; i < dots.Length; i++)
        {
            // angle is in degrees (ten dots 36 degrees apart); Mathf.Cos and Mathf.Sin take radians.
            dots[i].OnMove(radius * Mathf.Cos(i * angle * Mathf.Deg2Rad), radius * Mathf.Sin(i * angle * Mathf.Deg2Rad));
        }       
    }

    /// <summary>
    /// Requires the boss to be loaded; shows it and starts its own idle animation.
    /// </summary>
    public void OnBossImgActive()
    {
        bossPrefab.SetActive(true);

        Animator animator = bossPrefab.GetComponent<Animator>();
        animator.Play(HASH_IDLE);
        bossPrefab.SetActive(true);
    }

    public void OnAnimationEnd()
    {
        animator.Play(HASH_ARROW);
    }

    /// <summary>
    /// Shows every reward icon, including those hidden in FIND state.
    /// </summary>
    public void OnRewardActiveFade()
    {
        for (int i = 0; i < realmItemIcons.Length; i++)
        {
            RealmItemIcon item = realmItemIcons[i];
            item.gameObject.SetActive(true);
        }
    }

    public void OnActiveSkillInfoWindow(bool active, string name, string desc, int idx)
    {
        if (active)
        {
            fullInfoName.text = name;
            fullInfoDesc.text = desc;

            fullInfoWindow.SetActive(true);
        }
        else
        {
            fullInfoWindow.SetActive(false);
        }
    }

    /// <summary>
    /// 空間已經不足 : 要再付費購買空間
    /// </summary>
    private void OnAddSpace()
    {
        // Opens the cost dialog priced at bagSpaceCost.y, with the Yes button disabled when Violet
        // is below that price; cancel hides the violet amount window.
        UIManager.instance.OpenUI<CommonCostInfoUI>("UI/ui_commonCostInfo", (ui) =>
        {
            EventManager.instance.SendEvent(EventManager.EventID.UpdateVioletAmountWindow, true);
            ui.Setup(string.Format(LocalizationManager.instance.GetString(L10N_UI_BAG_SPACE_ADD_MSG1, true),
                     ZalvanoDefineScriptableObject.instance.bagSpaceCost.y),
                     null,
                     AddSpaceBtnOkCb,
                     () =>
                     {
                         Debug.Log("OnClickBtnCancel: cancel");
                         EventManager.instance.SendEvent(EventManager.EventID.UpdateVioletAmountWindow, false);
                     });

            if(ZalvanoPlayerData.instance.Violet < (int)ZalvanoDefineScriptableObject.instance.bagSpaceCost.y)
                ui.YesBtn.interactable = false;

        }, UIManager.TransferEffect.FADE, false);
    }

    /// <summary>
    /// Buys bagSpaceCost.x slots for bagSpaceCost.y Violet, e.g. 50 slots with x 10, y 100 and 300
    /// Violet give 60 slots and 200 Violet; spaceOld is read first, so the info shows 50 and 60.
    /// </summary>
    private void AddSpaceBtnOkCb()
    {
        int spaceOld = ZalvanoPlayerData.instance.bagSpace;
        ZalvanoPlayerData.instance.bagSpace += (int)ZalvanoDefineScriptableObject.instance.bagSpaceCost.x;
        ZalvanoPlayerData.instance.Violet -= (int)ZalvanoDefineScriptableObject.instance.bagSpaceCost.y;

        UIManager.instance.OpenUI<CommonInfoUI>("UI/ui_commonInfo", (ui) =>
        {
            ui.Setup(string.Format(LocalizationManager.instance.GetString(L10N_UI_BAG_SPACE_ADD_MSG2), spaceOld, ZalvanoPlayerData.instance.bagSpace));
        }, UIManager.TransferEffect.FADE, false);
        EventManager.instance.SendEvent(EventManager.EventID.UpdateVioletAmountWindow, false);
    }
}
