/*
 * Shows the detail window for one god realm and starts entry into it. Setup stores the realm data
 * and the entry callback, then starts StartSetUIInfo. StartSetUIInfo fills in the name, SP, BP
 * cost, star rating and aura, spawns the boss prefab as an idle preview, and sets up the three
 * reward icons. The challenge button passes the realm's BP cost to the callback, or, when BP is
 * short, opens a purchase prompt that spends Violet. Both close paths hide the preview and kill
 * the setup coroutine before the base close runs.
 */
using MovementEffects;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GodRealmUI : ZalvanoUIBase
{
    const string L10N_UI_FIELD_OF_GOD_BP_NOT_ENOUGH = "UI_FIELD_OF_GOD_BP_NOT_ENOUGH";

    static readonly int HASH_IDLE = Animator.StringToHash("idle");
    const string UI_WEAPONICON_S = "WeaponIcon_S/ui_weaponicon_S2";
    const string UI_ITEMICON = "ItemIcon/ui_itemicon";
    const string UI_BATTLE = "Battle/";

    public Text bossName;
    public Text spAmount;
    public Text bpCost;
    public GameObject[] stars = new GameObject[5];
    public GameObject aura;
    public Sprite[] auras = new Sprite[5];
    public Transform bossPos;

    /// <summary>
    /// Kept so that closing the window can stop the setup coroutine partway through.
    /// </summary>
    private MovementEffects.CoroutineHandle coroutineStartSetUIInfo;
    private GodRealmData godRealmData;
    private FieldOfGodUI.OnClickBannerCallback m_cb;
    /// <summary>
    /// Cost label format; for example, a bpCost of 3 shows "- 3".
    /// </summary>
    const string TEXT_COST = "- {0}";
    public RealmItemIcon[] realmItemIcon = new RealmItemIcon[3];
    private const int REWARD_MAX = 3;

    public GameObject fullInfoWindow;
    public RectTransform fullInfoBg;
    public Text fullInfoName;
    public Text fullInfoDesc;

    public void Setup(GodRealmData p_data, FieldOfGodUI.OnClickBannerCallback p_cb)
    {
        godRealmData = p_data;
        m_cb = p_cb;
        coroutineStartSetUIInfo = Timing.RunCoroutine(StartSetUIInfo());
    }

    IEnumerator<float> StartSetUIInfo()
    {
        bossName.text = godRealmData.name;
        spAmount.text = godRealmData.sp.ToString();
        bpCost.text = string.Format(TEXT_COST, godRealmData.bpCost);

        // star must be 1 to 5, because it indexes auras at star - 1 and lights that many star
        // objects.
        aura.GetComponent<SpriteRenderer>().sprite = auras[godRealmData.star - 1];
        int i = 0;
        for (i = 0; i < godRealmData.star; ++i)
        {
            stars[i].SetActive(true);
        }

        ResourceManager.instance.Load(UI_BATTLE + godRealmData.bossPrefab, delegate (Object prefab)
        {
            Vector3 uiOffset = new Vector3(0,0,0);
            GameObject boss = Instantiate(prefab) as GameObject;
            boss.transform.SetParent(bossPos, false);
            ZalvanoUtility.SetAllGameObjectLayer(boss, bossPos.gameObject.layer);
            // Reads realmUiOffset from the preview copy's BattleBossBase, then destroys that
            // component.
            var bossBase = boss.GetComponent<BattleBossBase>();
            if (null != bossBase)
            {
                uiOffset = bossBase.realmUiOffset;
                Destroy(bossBase);
            }
            var sRenderer = boss.GetComponent<SpriteRenderer>();
            sRenderer.sortingOrder = 2;
            // Moving bossPos by the negated sprite position cancels the prefab's own offset; a
            // sprite at (1, -2) with a zero offset puts bossPos at (-1, 2).
            bossPos.transform.localPosition = new Vector3(-sRenderer.transform.localPosition.x, -sRenderer.transform.localPosition.y, 0) + uiOffset;
            boss.SetActive(true);

            Animator anim = boss.GetComponent<Animator>();
            anim.Play(HASH_IDLE);
        });

        Dictionary<int, WeaponData> weaponTable = TableManager.instance.GetLoadedTable<WeaponTable>("weapon").dicTableData;
        // Each table fetch is followed by a 0.1 s wait; if the coroutine is killed during a wait,
        // the rewards stay unset and the tutorial flag is not raised.
        yield return Timing.WaitForSeconds(0.1f);
        Dictionary<int, ItemData> itemTable = TableManager.instance.GetLoadedTable<ItemTable>("item").dicTableData;
        yield return Timing.WaitForSeconds(0.1f);

        for (i = 0; i < REWARD_MAX; ++i)
        {
            // Any type other than weapon is looked up in the item table, and an id absent from the
            // chosen table throws.
            if (godRealmData.types[i] == DropgroupType.weapon)
            {
                WeaponData weaponData = weaponTable[godRealmData.ids[i]];
                realmItemIcon[i].Setup(weaponData, new RealmItemIcon.OnClickCallback(OnActiveSkillInfoWindow));
            }
            else
            {
                ItemData itemData = itemTable[godRealmData.ids[i]];
                realmItemIcon[i].Setup(itemData, new RealmItemIcon.OnClickCallback(OnActiveSkillInfoWindow));
            }
        }
        yield return Timing.WaitForOneFrame;
        TutorialManager.instance.TargetUIloadingComplete = true;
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

    public void OnClickChallageBtn()
    {
        // needBp is the shortfall: bpCost 5 with BP 2 gives 3, while zero or less means the realm
        // is entered directly.
        int needBp = godRealmData.bpCost - ZalvanoPlayerData.instance.BP;
        if (needBp > 0)
        {
            EventManager.instance.SendEvent(EventManager.EventID.UpdateVioletAmountWindow, true);
            UIManager.instance.OpenUI<CommonCostInfoUI>("UI/ui_commonCostInfo", delegate (CommonCostInfoUI ui)
            {
                Vector2 changeBP = ZalvanoDefineScriptableObject.instance.bpRecovberCost;
                bool canBuy = false;
                // The price is needBp times the y component of bpRecovberCost, truncated to int;
                // the prompt text shows needBp times x and needBp times y.
                if(ZalvanoPlayerData.instance.Violet >= (int)(needBp * ZalvanoDefineScriptableObject.instance.bpRecovberCost.y))
                {
                    canBuy = true;
                }
                string desc = string.Format(LocalizationManager.instance.GetString(L10N_UI_FIELD_OF_GOD_BP_NOT_ENOUGH, true),
                        (needBp * changeBP.x).ToString(),
                        (needBp * changeBP.y).ToString());

                ui.YesBtn.interactable = canBuy;

                ui.Setup(string.Empty, desc,
                    new CommonInfoUI.CommonUICallback(() =>
                    {
                        if (canBuy)
                        {
                            ZalvanoPlayerData.instance.Violet -= (int)(needBp * changeBP.y);
                            // After buying, the player's whole current BP is passed as the cost,
                            // so entering leaves BP at 0 (BP 2 becomes 0) and Violet pays for the
                            // rest.
                            m_cb.Invoke(godRealmData.id, godRealmData.areaId, ZalvanoPlayerData.instance.BP);
                            CloseUI();
                            EventManager.instance.SendEvent(EventManager.EventID.UpdateVioletAmountWindow, false);
                        }
                        else
                        {
                            // When Violet is short, the Yes button was already made
                            // non-interactable, and this keeps it that way.
                            ui.YesBtn.interactable = false;
                        }
                    }),
                    new CommonInfoUI.CommonUICallback(() =>
                    {
                        EventManager.instance.SendEvent(EventManager.EventID.UpdateVioletAmountWindow, false);
                    }));
            }, UIManager.TransferEffect.FADE);
        }
        else
        {
            SoundManager.instance.PlaySound(SOUNDFX_BTN_SOUND_CLICK);
            m_cb.Invoke(godRealmData.id, godRealmData.areaId, godRealmData.bpCost);
            CloseUI();
        }
    }

    /// <summary>
    /// Same teardown as OnClickCloseBtn but without the click sound; it runs right after the
    /// callback has started the scene change.
    /// </summary>
    private void CloseUI()
    {
        bossPos.gameObject.SetActive(false);
        aura.SetActive(false);
        Timing.KillCoroutines(coroutineStartSetUIInfo);
        base.OnClickCloseBtn();
    }

    public override void OnClickCloseBtn()
    {
        SoundManager.instance.PlaySound(SOUNDFX_BTN_SOUND_CLICK);
        bossPos.gameObject.SetActive(false);
        aura.SetActive(false);
        Timing.KillCoroutines(coroutineStartSetUIInfo);
        base.OnClickCloseBtn();
    }
}
