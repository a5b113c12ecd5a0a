/*
 * Shows one weapon's detail screen and lets the player level it up with SP, evolve it with
 * materials, or dismantle it. Setup picks the weapon either by equip slot or by uid and then runs
 * the StartSetup coroutine. That coroutine loads the weapon, weapon_stat and item tables, fills
 * currentEquipData, and builds the info view; every later handler reads that shared state, so it
 * must finish first. Holding the enhance button starts a MEC coroutine that moves SP into exp
 * every 0.1 s and calls WeaponLevelUP; releasing the button settles any pending level. Level-ups
 * and evolves set needUpdateBag, so closing asks for a bag refresh.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using MovementEffects;

/// <summary>
/// Two layouts live on one object: goBgLayout_2 is the info view and goBgLayout_0 is the evolve
/// view. Setup, the evolve handler, the back button and the go-to-evolve button each turn one on
/// and the other off.
/// </summary>
public class WeaponUI : ZalvanoUIBase
{
    /// <summary>
    /// Resource paths handed to LoadGameObject. WEAPONSKILLICON is a folder prefix that is joined
    /// with the table's skill icon name.
    /// </summary>
    private const string UI_ITEMICON      = "ItemIcon/ui_itemicon";
    private const string UI_WEAPONICON    = "WeaponIcon/ui_weaponicon";
    private const string WEAPONSKILLICON  = "WeaponSkillIcon/";

    /// <summary>
    /// Particle names sent through the PlayParticle, StopParticle and InstantiateParticle events.
    /// The upgrade effect runs while the enhance button is held.
    /// </summary>
    private const string WEAPON_UPGRADE_EFFECT = "weapon_upgrade";
    private const string WEAPON_LEVEL_UP_EFFECT = "weapon_lvup";
    private const string WEAPON_EVO_EFFECT = "weapon_evolve";

    /// <summary>
    /// The charge loop starts on press and is stopped on release, on reaching max level, when SP
    /// runs out, and in OnDisable, so it cannot keep playing.
    /// </summary>
    private const string SOUNDFX_WEAPON_LEVEL_UP   = "lvup_general";
    private const string SOUNDFX_WEAPON_CHARGE_LOOP  = "Lvup_charge2";
    private const string SOUNDFX_WEAPON_EVO = "lvup_general2";
    private const string SOUNDFX_WEAPON_DISMANTLING = "skill_chain";

    private const string L10N_UI_WEAPON_DESTROY_MSG = "UI_WEAPON_DESTROY_MSG";

    public GameObject goBgLayout_0                = null;  // evo BG
    public GameObject goBgLayout_2                = null;  // info BG
    /// <summary>
    /// Records whether the evolve view already matches the current weapon, so UpdateWeaponEvoLayout
    /// can skip a rebuild.
    /// </summary>
    private bool isLayoutSetup_0                  = false;

    public Text textLvMaxCurrent = null;
    public Text textLvMaxNext = null;
    public Text textLvMaxAtk = null;
    public Text textEvoAtk = null;

    public GameObject groupItem_0 = null;
    public GameObject groupItem_1 = null;
    public GameObject groupItem_2 = null;

    public Transform weaponSlot_0 = null;
    public Transform weaponSlot_1 = null;
    public Transform imageItemIcon_0 = null;
    public Transform imageItemIcon_1 = null;
    public Transform imageItemIcon_2 = null;
    public Text textItemNeed_0 = null;
    public Text textItemNeed_1 = null;
    public Text textItemNeed_2 = null;
    public Text textItemCurrent_0 = null;
    public Text textItemCurrent_1 = null;
    public Text textItemCurrent_2 = null;
    public Button btnEvo = null;

    /// <summary>
    /// Spawned material icons are kept so the next evolve-view build can destroy them before
    /// loading new ones into the same slots.
    /// </summary>
    private GameObject tmpItemIcon_0              = null; // 전직 icon
    private GameObject tmpItemIcon_1              = null; // 전직 icon
    private GameObject tmpItemIcon_2              = null; // 전직 icon
    private GameObject currentWeaponIcon_0        = null; // Current icon
    private GameObject currentWeaponIcon_1        = null; // Evo icon

    public Text textWeaponName = null;
    public Transform imageSlot_2                  = null;
    public Text textLvCurrentMax = null;
    public Text textLvCurrent = null;
    public Text textAtkCurrent_2 = null;
    public Text textAtkNext_2 = null;
    public Transform imageSkillIcon_0 = null;
    public Transform imageSkillIcon_1 = null;
    public GameObject btnEnhance = null;
    public Text textEnhanceSp = null;
    public GameObject btnGotoEvo = null;
    /// <summary>
    /// marbles holds the two sprites, index 0 unlit and index 1 lit. marbles_0 is the info view
    /// row, and marbles_1 and marbles_2 are the evolve view rows for the current and next weapon.
    /// With limitLv 3, the first three images of a row get marbles[1].
    /// </summary>
    public Sprite[] marbles = null;
    public Image[] marbles_0 = null;
    public Image[] marbles_1 = null;
    public Image[] marbles_2 = null;

    public GameObject fullInfoWindow       = null;
    public RectTransform fullInfoBg        = null;
    public Text fullInfoName               = null;
    public Text fullInfoDesc               = null;
    public Image[] currentWeapobStars;

    public GameObject btnDismantling = null;

    /// <summary>
    /// A value of -1 means the weapon was chosen by uid through Setup(long), not by the current
    /// character's equip slot.
    /// </summary>
    private int currentSlotIndex          = 0;
    private long currentWeaponUID         = 0L;
    /// <summary>
    /// The player-data object itself, taken from the player's list or the character's equip data.
    /// Changes to its level, exp and id here alter the player's weapon directly.
    /// </summary>
    private ZalvanoEquipData currentEquipData = null;
    /// <summary>
    /// The weapon_stat row for the current level. Its sp is both the exp needed for the next level
    /// and the cost shown on the enhance button, and it is reloaded on every info refresh.
    /// </summary>
    private WeaponStatData currentStatData  = null;

    /// <summary>
    /// Filled by StartSetup once the tables load; they stay null until then.
    /// </summary>
    private Dictionary<int, WeaponData> weaponTable         = null;
    private Dictionary<int, WeaponStatData> weaponStatTable = null;

    private GameObject currentWeaponSkill_0       = null;
    private GameObject currentWeaponSkill_1       = null;
    private GameObject currentImageSlot           = null;

    /// <summary>
    /// Animator state hashes: the atk-current state plays on level-up, and the empty state resets
    /// both texts when the weapon changes.
    /// </summary>
    private readonly int HASH_TEXT_ATK_CURRENT    = Animator.StringToHash("anim_ui_weapon_text_atk_current");
    private readonly int HASH_TEXT_EMPTY          = Animator.StringToHash("empty");

    /// <summary>
    /// Handle of the hold-to-enhance coroutine. After killing it the code assigns a fresh default
    /// handle, so later IsValid checks read false.
    /// </summary>
    public CoroutineHandle WeaponUpgrade;
    public Image expSlider;                       // 슬라이더 이미지
    public Image expPressImg;                     // 버튼 이미지
    public Text textExpNextValue;                 // 다음 레벨까지 남은 경험치

    public float Up_OrginalTime = 3f;             // 사운드 재생과 함께 3초에 걸쳐 경험치 양 증가

    public float Up_PressStartCutTime = 3;        // 꾹 누르는 시간에 따라 속도가 변하는 기준중의 하나 
    public float Up_PressSpdCut = 0.5f;           // 속도가 변하는 비율을 결정하는 값 
    public float Up_TimeLimit = 1f;               // 시간 제한 한계값 
    private bool isDismantlingMode = false;

    /// <summary>
    /// Set by level-up and evolve; OnClickCloseBtn then sends UpdateBag.
    /// </summary>
    private bool needUpdateBag = false;

    /// <summary>
    /// Popups opened from here, kept so OnCloseUI can close them together with this screen.
    /// </summary>
    private CommonInfoUI commonInfoUI = null;
    private DismantlingUI dismantlingUI = null;

    // Use this for initialization
    private void Start()
    {
        // These three handlers are paired with the UnRegisterEvent calls in OnDisable.
        EventManager.instance.RegisterEvent(EventManager.EventID.ChangeWeapon,              OnEventChangeWeapon);
        EventManager.instance.RegisterEvent(EventManager.EventID.ActiveWeaponUIInfoWindow,  OnActiveSkillInfoWindow);
        EventManager.instance.RegisterEvent(EventManager.EventID.MenuUiCloseAllSub,         OnCloseUI);

        // Shows the crystal UI group while this screen is open; OnDisable and OnCloseUI send false
        // again.
        EventManager.instance.SendEvent(EventManager.EventID.MenuUiSetGroupCrystalUIManager, true);
    }

    private void OnDisable()
    {
        // Stops any SP drain still running when the screen is hidden, then stops its sound,
        // particle and SP display updates.
        Timing.KillCoroutines(WeaponUpgrade);

        EventManager.instance.SendEvent(EventManager.EventID.MenuUiStopUpdateSp);
        EventManager.instance.SendEvent(EventManager.EventID.StopParticle, WEAPON_UPGRADE_EFFECT);
        SoundManager.instance.StopSoundLoop(SOUNDFX_WEAPON_CHARGE_LOOP);

        EventManager.instance.UnRegisterEvent(EventManager.EventID.ChangeWeapon,            OnEventChangeWeapon);
        EventManager.instance.UnRegisterEvent(EventManager.EventID.ActiveWeaponUIInfoWindow,OnActiveSkillInfoWindow);
        EventManager.instance.UnRegisterEvent(EventManager.EventID.MenuUiCloseAllSub,       OnCloseUI);

        // On the HomeTop scene the home-top canvas layout is restored instead of hiding the
        // crystal group.
        if (SceneManager.instance.CurrentSceneName == "HomeTop")
        {
            EventManager.instance.SendEvent(EventManager.EventID.CanvasMenuHomeTopVer);
        }
        else
        {
            EventManager.instance.SendEvent(EventManager.EventID.MenuUiSetGroupCrystalUIManager, false);
        }
    }

    private void OnEventChangeWeapon(params object[] args)
    {
        // Resets both animated texts to the empty state so a level-up animation does not carry
        // over to the new weapon.
        textLvCurrent.GetComponent<Animator>().Play(HASH_TEXT_EMPTY, 0, 0);
        textAtkCurrent_2.GetComponent<Animator>().Play(HASH_TEXT_EMPTY, 0, 0);

        // In uid mode the index is -1, so this rebuild looks the weapon up again by the stored
        // uid.
        Setup(currentSlotIndex);
    }

    private void OnActiveSkillInfoWindow(params object[] args)
    {
        // The y value 80 is the base lower offset of the description background before it grows
        // for more lines.
        Vector2 offsetPos = new Vector2(-290f, 80f);
    
        // args holds a bool for show or hide, then the name string and the description string.
        if((bool)args[0]) // active
        {
            fullInfoDesc.supportRichText = true;
            fullInfoName.text = (string)args[1];

            // Turns literal backslash-n pairs in the table text into real line breaks before
            // measuring the length.
            fullInfoDesc.text = ((string)args[2]).Replace(@"\n", "\n");

            // desc의 길이에 따라 컨텐츠 창의 크기 변경
            int lineNum = fullInfoDesc.text.Length / 18;
            // The length is counted at 18 characters per line by integer division, and each line
            // lowers the offset by 22. A 40-character text gives 2 lines and 80 - 44 = 36; under
            // 18 characters gives 0 lines and stays at 80.
            float bgHeight = offsetPos.y - 22 * lineNum;

            fullInfoBg.offsetMin = new Vector2(fullInfoBg.offsetMin.x, bgHeight);
            fullInfoWindow.SetActive(true);
        }
        else // deactive
        {
            fullInfoWindow.SetActive(false);
        }
    }

    /// <summary>
    /// Selects a weapon by the current character's equip slot.
    /// </summary>
    public void Setup(int index)
    {
        currentSlotIndex = index;

        StartCoroutine(StartSetup());
    }

    /// <summary>
    /// Selects a weapon by uid; dismantling mode replaces the enhance and evolve buttons with the
    /// dismantle button.
    /// </summary>
    public void Setup(long uid, bool isDismantlingMode = false)
    {
        currentSlotIndex = -1;
        currentWeaponUID = uid;
        this.isDismantlingMode = isDismantlingMode;

        StartCoroutine(StartSetup());
    }

    private IEnumerator StartSetup()
    {
        // Each load is awaited in turn, so GetLoadedTable below always finds the tables ready. The
        // item table is read only later by the evolve view.
        yield return StartCoroutine(TableManager.instance.StartLoadTable<WeaponTable>("weapon"));
        yield return StartCoroutine(TableManager.instance.StartLoadTable<WeaponStatTable>("weapon_stat"));
        yield return StartCoroutine(TableManager.instance.StartLoadTable<ItemTable>("item"));

        weaponTable     = TableManager.instance.GetLoadedTable<WeaponTable>("weapon").dicTableData;
        weaponStatTable = TableManager.instance.GetLoadedTable<WeaponStatTable>("weapon_stat").dicTableData;

        if(currentSlotIndex == -1)
        {
            // Linear search of the player's weapons; the first entry with the uid wins, and no
            // match gives null.
            currentEquipData = ZalvanoPlayerData.instance.ListEquipData.Find((ZalvanoEquipData equipData) =>{
                return equipData.uid == currentWeaponUID;
            });
        }
        else
        {
            currentEquipData = ZalvanoPlayerData.instance.GetCurrentCharacterData().GetEquipData(currentSlotIndex);
        }
        
        // A uid of 0 means the slot is empty, so the slot is cleared and the screen closes. A uid
        // no longer in the player's list (Find gives null) closes the screen too.
        if(currentEquipData == null || currentEquipData.uid == 0)
        {
            Debug.LogWarning("No ZalvanoEquipData, currentSlotIndex=" + currentSlotIndex);
            // Only slot mode has an equip slot to clear; uid mode just closes.
            if(currentSlotIndex != -1)
                ZalvanoPlayerData.instance.GetCurrentCharacterData().CurrentEquipList[currentSlotIndex] = 0;
            UIManager.instance.CloseUI(gameObject, null, UIManager.TransferEffect.FADE);
            yield break;
        }
        // The weapon may have changed, so the evolve layout is built again on its next visit.
        isLayoutSetup_0 = false;
        // The screen always opens on the info view.
        goBgLayout_0.SetActive(false);
        goBgLayout_2.SetActive(true);
        UpdateWeaponInfoLayout();

        EventManager.instance.SendEvent(EventManager.EventID.UpdateCharacterData);
    }

    /// <summary>
    /// Compares the current weapon with its evolution target and lists up to three required
    /// materials. btnEvo is enabled only when every listed material is held in enough quantity.
    /// </summary>
    private void UpdateWeaponEvoLayout()
    {
        // The evolve layout is built once per weapon. Evolving or a new Setup clears isLayoutSetup_0
        // so the next visit rebuilds it for the new id.
        if(isLayoutSetup_0)
        {
            return;
        }

        // The dictionary indexer throws if the id is missing from the weapon table.
        WeaponData weaponData = weaponTable[currentEquipData.id];
        // A limitWeaponId of -1 means no evolution. The flag stays false here, so every visit logs
        // again.
        if(weaponData.limitWeaponId == -1)
        {
            Debug.LogError("No limitWeaponId, currentEquipData.id=" + currentEquipData.id);
            return;
        }

        WeaponData nextWeaponData = weaponTable[weaponData.limitWeaponId];

        // 무기 아이콘
        Destroy(currentWeaponIcon_0);
        LoadGameObject<WeaponIconUI>(UI_WEAPONICON, (WeaponIconUI weaponIcon) =>{
            currentWeaponIcon_0 = weaponIcon.gameObject;
            weaponIcon.transform.SetParent(weaponSlot_0, false);
            weaponIcon.Setup(weaponData, 0, false, true, true, true);
        });

        Destroy(currentWeaponIcon_1);
        LoadGameObject<WeaponIconUI>(UI_WEAPONICON, (WeaponIconUI weaponIcon) =>{
            currentWeaponIcon_1 = weaponIcon.gameObject;
            weaponIcon.transform.SetParent(weaponSlot_1, false);
            weaponIcon.Setup(nextWeaponData, 0, false, true, true, true);
        });


        // 레벨제한/최대 공격력
        textLvMaxCurrent.text       = string.Format("{0}/{1}",currentEquipData.level, weaponData.maxlevel);
        textLvMaxNext.text          = string.Format("{0}/{1}",currentEquipData.level, nextWeaponData.maxlevel);
        // Attack at the current max level is (stat atk + bonusAtk) * atkMod, truncated: atk 100,
        // bonus 20 and mod 1.5 give 180. The next-weapon line reuses the same stat row with the
        // next weapon's bonus and modifier.
        textLvMaxAtk.text           = ((int)((weaponStatTable[weaponData.maxlevel].atk + weaponData.bonusAtk) * weaponData.atkMod)).ToString();
        textEvoAtk.text             = ((int)((weaponStatTable[weaponData.maxlevel].atk + nextWeaponData.bonusAtk) * nextWeaponData.atkMod)).ToString();


        // The loop length comes from marbles_1, and marbles_2 is indexed the same way, so it must
        // be at least as long.
        for(int i = 0; i < marbles_1.Length; i++)
        {
            marbles_1[i].sprite = marbles[weaponData.limitLv > i ? 1 : 0];
            marbles_2[i].sprite = marbles[nextWeaponData.limitLv > i ? 1 : 0];
        }

        // 전직 조건에 따른 재료들
        Destroy(tmpItemIcon_0);
        Destroy(tmpItemIcon_1);
        Destroy(tmpItemIcon_2);
        Dictionary<int, ItemData> itemTable = TableManager.instance.GetLoadedTable<ItemTable>("item").dicTableData;
        {
            bool canEvo = true;
            ItemData itemData1 = null;
            // An item id missing from the table hides that material group, and that slot does not
            // block evolving.
            if(itemTable.TryGetValue(weaponData.limitItemId1, out itemData1))
            {
                groupItem_0.SetActive(true);
                LoadGameObject<ItemIconUI>(UI_ITEMICON, (ItemIconUI icon) =>{
                    tmpItemIcon_0 = icon.gameObject;
                    icon.transform.SetParent(imageItemIcon_0,false);
                    icon.Setup(itemData1, -1, false, true);

                    imageItemIcon_0.GetComponent<WeaponEvoItemDesc>().Setup(true, itemData1.name, itemData1.des);
                });
                
                // Counts are read at once, while the icon and its description fill in later
                // through the load callback.
                int count = ZalvanoPlayerData.instance.GetItemCount(itemData1.id);
                textItemCurrent_0.text      = count.ToString();
                textItemNeed_0.text         = "/" + weaponData.count1;
                // A sufficient count turns the number gold; a short count leaves the colour
                // untouched and clears canEvo.
                if(count >= weaponData.count1)
                {
                    textItemCurrent_0.color = new Color(0.996f, 0.854f, 0.474f);
                }
                else
                {
                    canEvo = false;
                }
            }
            else
            {
                groupItem_0.SetActive(false);
            }
                
            ItemData itemData2 = null;
            if(itemTable.TryGetValue(weaponData.limitItemId2, out itemData2))
            {
                groupItem_1.SetActive(true);
                LoadGameObject<ItemIconUI>(UI_ITEMICON, (ItemIconUI icon) =>{
                    tmpItemIcon_1 = icon.gameObject;
                    icon.transform.SetParent(imageItemIcon_1,false);
                    icon.Setup(itemData2, -1, false, true);

                    imageItemIcon_1.GetComponent<WeaponEvoItemDesc>().Setup(true, itemData2.name, itemData2.des);
                });
                
                int count = ZalvanoPlayerData.instance.GetItemCount(itemData2.id);
                textItemCurrent_1.text      = count.ToString();
                textItemNeed_1.text         = "/" + weaponData.count2;
                if(count >= weaponData.count2)
                {
                    textItemCurrent_1.color = new Color(0.996f, 0.854f, 0.474f);
                }
                else
                {
                    canEvo = false;
                }
            }
            else
            {
                groupItem_1.SetActive(false);
            }

            ItemData itemData3 = null;
            if(itemTable.TryGetValue(weaponData.limitItemId3, out itemData3))
            {
                groupItem_2.SetActive(true);
                LoadGameObject<ItemIconUI>(UI_ITEMICON, (ItemIconUI icon) =>{
                    tmpItemIcon_2 = icon.gameObject;
                    icon.transform.SetParent(imageItemIcon_2,false);
                    icon.Setup(itemData3, -1, false, true);

                    imageItemIcon_2.GetComponent<WeaponEvoItemDesc>().Setup(true, itemData3.name, itemData3.des);
                });
                
                int count = ZalvanoPlayerData.instance.GetItemCount(itemData3.id);
                textItemCurrent_2.text      = count.ToString();
                textItemNeed_2.text         = "/" + weaponData.count3;
                if(count >= weaponData.count3)
                {
                    textItemCurrent_2.color = new Color(0.996f, 0.854f, 0.474f);
                }
                else
                {
                    canEvo = false;
                }
            }
            else
            {
                groupItem_2.SetActive(false);
            }

            btnEvo.interactable = canEvo;
        }
        // Set only after a full build, so the early return for a missing target leaves it false.
        isLayoutSetup_0         = true;
     
        TutorialManager.instance.TargetUIloadingComplete = true;
    }

    /// <summary>
    /// With onlyUpdateValue true, only the numbers, marbles and buttons refresh; the name, stars,
    /// icon and skills stay. WeaponLevelUP uses this because the weapon id does not change.
    /// </summary>
    private void UpdateWeaponInfoLayout(bool onlyUpdateValue = false)
    {
        WeaponData weaponData = weaponTable[currentEquipData.id];
        // Stat rows are keyed by level and shared by all weapons; per-weapon differences come from
        // bonusAtk and atkMod.
        currentStatData = weaponStatTable[currentEquipData.level];

        textLvCurrent.text              = currentEquipData.level.ToString();

        // A three-digit max level moves the current-level text further left to make room.
        if (weaponData.maxlevel > 99)
			textLvCurrent.rectTransform.localPosition = new Vector3(-26, textLvCurrent.rectTransform.localPosition.y, textLvCurrent.rectTransform.localPosition.z);  
        else
			textLvCurrent.rectTransform.localPosition = new Vector3(-6, textLvCurrent.rectTransform.localPosition.y, textLvCurrent.rectTransform.localPosition.z);

        textLvCurrentMax.text           = "/" + (weaponData.maxlevel).ToString();
        textAtkCurrent_2.text           = ((int)((currentStatData.atk + weaponData.bonusAtk) * weaponData.atkMod)).ToString();   
        textEnhanceSp.text              = currentStatData.sp.ToString();                                                     
        
        for(int i = 0; i < marbles_0.Length; i++)
        {
            marbles_0[i].sprite = marbles[weaponData.limitLv > i ? 1 : 0];
        }
        
        UpdateExpSlider();

        // At max level, a running hold is stopped with its particle, sound and slider, so SP stops
        // draining.
        if (currentEquipData.level >= weaponData.maxlevel)
        {
            if(WeaponUpgrade.IsValid)
            {
                EventManager.instance.SendEvent(EventManager.EventID.StopParticle, WEAPON_UPGRADE_EFFECT);
                SoundManager.instance.StopSoundLoop(SOUNDFX_WEAPON_CHARGE_LOOP);

                Timing.KillCoroutines(WeaponUpgrade);
                WeaponUpgrade = new CoroutineHandle();

                LeanTween.cancel(expSlider.gameObject);
                expSlider.fillAmount = 0;

                EventManager.instance.SendEvent(EventManager.EventID.MenuUiStopUpdateSp);
            }

            // At max with no evolution target, enhancing and evolving are both hidden and the gain
            // shows 0.
            if(weaponData.limitWeaponId == -1)
            {
                Debug.LogError("No limitWeaponId, currentEquipData.id=" + currentEquipData.id);
                textAtkNext_2.text  = "0";
                btnEnhance.SetActive(false);
                btnGotoEvo.SetActive(false);
            }
            else
            {
                // Still reads the level + 1 row, so weapon_stat needs a row one past every
                // evolvable max level, or the indexer throws.
                WeaponStatData nextStatData = weaponStatTable[currentEquipData.level + 1];

                int beforeAtk   = (int)((currentStatData.atk + weaponData.bonusAtk) * weaponData.atkMod);
                int nextAtk     = (int)((nextStatData.atk + weaponData.bonusAtk) * weaponData.atkMod);

                textAtkNext_2.text  = (nextAtk - beforeAtk).ToString();

                btnEnhance.SetActive(false);
                btnGotoEvo.SetActive(true);
                btnDismantling.SetActive(false);
            }
        }
        else
        {
            // Shows the attack gain of the next level. Rows 100 and 110 with bonus 20 and mod 1.5
            // give 180 and 195, so the text shows 15.
            WeaponStatData nextStatData = weaponStatTable[currentEquipData.level + 1];

            int beforeAtk   = (int)((currentStatData.atk + weaponData.bonusAtk) * weaponData.atkMod);
            int nextAtk     = (int)((nextStatData.atk + weaponData.bonusAtk) * weaponData.atkMod);

            textAtkNext_2.text  = (nextAtk - beforeAtk).ToString();

            btnEnhance.SetActive(true);
            btnGotoEvo.SetActive(false);
            btnDismantling.SetActive(false);
        }

        // Dismantling mode overrides the button choice made above, whatever the level.
        if(isDismantlingMode)
        {
            btnEnhance.SetActive(false);
            btnGotoEvo.SetActive(false);
            btnDismantling.SetActive(true);
        }

        if(onlyUpdateValue)
        {
            return;
        }

        // 무기 정보
        textWeaponName.text         = weaponData.name;

        for(int i = 0; i < currentWeapobStars.Length; i++)
        {
            currentWeapobStars[i].gameObject.SetActive(false);
        }
        // star is used as a 1-based index, so it must lie between 1 and the number of star images.
        currentWeapobStars[weaponData.star - 1].gameObject.SetActive(true);

        // 현재 무기 아이콘
        Destroy(currentImageSlot);
        LoadGameObject<WeaponIconUI>(UI_WEAPONICON, (WeaponIconUI weaponIcon) =>{
            currentImageSlot = weaponIcon.gameObject;
            weaponIcon.transform.SetParent(imageSlot_2, false);
            weaponIcon.Setup(weaponData, 0, false, true, true, true);
            weaponIcon.gameObject.transform.localScale = new Vector3(1.17f, 1.17f, 1);

        });

        // 무기 스킬
        Destroy(currentWeaponSkill_0);
        // Skill 1 shows only when its type is set.
        if(weaponData.skill1type != WeaponSkillType.none)
        {
            LoadGameObject<Transform>(WEAPONSKILLICON + weaponData.skill1icon, (Transform icon) =>{
                currentWeaponSkill_0 = icon.gameObject;
                icon.SetParent(imageSkillIcon_0.gameObject.transform, false);
            });

            imageSkillIcon_0.GetComponentInParent<WeaponSkillDesc>().Setup(true, weaponData.skill1name, weaponData.skill1des);
        }
        else
        {
            imageSkillIcon_0.GetComponentInParent<WeaponSkillDesc>().Setup(false, string.Empty, string.Empty);
        }

        Destroy(currentWeaponSkill_1);
        // Skill 2 shows when either its type is set or its icon name is not "-1".
        if(weaponData.skill2type != WeaponSkillType.none || weaponData.skill2icon != "-1")
        {
            LoadGameObject<Transform>(WEAPONSKILLICON + weaponData.skill2icon, (Transform icon) =>{
                currentWeaponSkill_1 = icon.gameObject;
                icon.SetParent(imageSkillIcon_1.gameObject.transform, false);
            });

            imageSkillIcon_1.GetComponentInParent<WeaponSkillDesc>().Setup(true, weaponData.skill2name, weaponData.skill2des);
        }
        else
        {
            imageSkillIcon_1.GetComponentInParent<WeaponSkillDesc>().Setup(false, string.Empty, string.Empty);
        }
    }

    /// <summary>
    /// Checks the materials again against current counts, whatever state the button is in. A
    /// material id of -1 is skipped in the check.
    /// </summary>
    public void OnClickEvoBtn()
    {
        WeaponData weaponData = weaponTable[currentEquipData.id];
        if(weaponData.limitWeaponId == -1)
        {
            return;
        }

        // 1. check own items
        bool canEvo = true;
        if(weaponData.limitItemId1 != -1 && weaponData.count1 > ZalvanoPlayerData.instance.GetItemCount(weaponData.limitItemId1))
        {
            canEvo = false;
        }
        if(weaponData.limitItemId2 != -1 && weaponData.count2 > ZalvanoPlayerData.instance.GetItemCount(weaponData.limitItemId2))
        {
            canEvo = false;
        }
        if(weaponData.limitItemId3 != -1 && weaponData.count3 > ZalvanoPlayerData.instance.GetItemCount(weaponData.limitItemId3))
        {
            canEvo = false;
        }

        // 2. perform evo process
        if(canEvo)
        {
            // 2.1 decrease items
            ZalvanoPlayerData.instance.AddItemCount(weaponData.limitItemId1, -weaponData.count1);
            ZalvanoPlayerData.instance.AddItemCount(weaponData.limitItemId2, -weaponData.count2);
            ZalvanoPlayerData.instance.AddItemCount(weaponData.limitItemId3, -weaponData.count3);

            // 2.2 change weapon id
            currentEquipData.id = weaponData.limitWeaponId;
            
            // 2.3 reload weapon
            goBgLayout_0.SetActive(false);
            goBgLayout_2.SetActive(true);
            // Clears the flag so the evolve view is rebuilt for the new id on its next visit.
            isLayoutSetup_0 = false;
            UpdateWeaponInfoLayout(false);

            needUpdateBag = true;

            // 2.4 for weapon particle effect
            EventManager.instance.SendEvent(EventManager.EventID.PlayParticle, WEAPON_EVO_EFFECT);
            EventManager.instance.SendEvent(EventManager.EventID.EvoWeapon);
            SoundManager.instance.PlaySound(SOUNDFX_WEAPON_EVO);
        }
    }

    public void OnPressDownEnhanceBtn()
    {
        // Kills any earlier hold so only one drain coroutine runs at a time.
        Timing.KillCoroutines(WeaponUpgrade);

        // With no SP, only the SP display is refreshed and nothing starts.
        if ((long)ZalvanoPlayerData.instance.SP == 0)
        {
            EventManager.instance.SendEvent(EventManager.EventID.MenuUiUpdateSp);
            return;
        }

        // Cancels the fade from the last release and restores the press image before pulsing it
        // once.
        LeanTween.cancel(expPressImg.gameObject);
        expPressImg.color = Color.white;
        expPressImg.transform.localScale = Vector3.one;

        EventManager.instance.SendEvent(EventManager.EventID.PlayParticle, WEAPON_UPGRADE_EFFECT);
        SoundManager.instance.PlaySoundLoop(SOUNDFX_WEAPON_CHARGE_LOOP);
        LeanTween.scale(expPressImg.gameObject, new Vector2(1.05f, 1.05f), 0.2f).setEase(LeanTweenType.pingPong).setLoopPingPong(1);

        WeaponUpgrade = Timing.RunCoroutine(CoroutineStartUpgradeWepaon());
    }

    public void OnPressUpEnhanceBtn()
    {
        EventManager.instance.SendEvent(EventManager.EventID.MenuUiStopUpdateSp);
        EventManager.instance.SendEvent(EventManager.EventID.StopParticle, WEAPON_UPGRADE_EFFECT);
        SoundManager.instance.StopSoundLoop(SOUNDFX_WEAPON_CHARGE_LOOP);

        // Settles only when a hold is still tracked; the kill stops further SP transfer before the
        // check.
        if(WeaponUpgrade.IsValid)
        {
            Timing.KillCoroutines(WeaponUpgrade);
            WeaponUpgrade = new CoroutineHandle();

            // Exp that has reached the level's need levels the weapon up and sends the surplus
            // back to SP. With sp 100 and exp 130, the level rises and SP gains 30.
            if (currentEquipData.exp >= currentStatData.sp)
            {
                WeaponLevelUP(currentEquipData.exp - currentStatData.sp);
                UpdateExpSlider();
            }
        }

        LeanTween.alpha(expPressImg.GetComponent<RectTransform>(), 0f, 0.2f);

        TipManager.instance.CheckCharacterLvTip();
    }

    /// <summary>
    /// 버튼을 계속 누르고 있을 시 경험치 증가
    /// </summary>
    private IEnumerator<float> CoroutineStartUpgradeWepaon()
    {
        // pressTime starts at one tick, 0.1 s, and grows by 0.1 after each wait, which speeds the
        // transfer as the hold goes on.
        float pressTime = 0.1f;
        int addExp = GetUpgradSpRule(pressTime); 

		while((long)ZalvanoPlayerData.instance.SP > 0)
		{
			// Each tick moves the smaller of the tick amount and the remaining SP, so SP never
			// drops below 0.
			int sp = ((long)ZalvanoPlayerData.instance.SP > addExp)
				? addExp
				: (int)(long)ZalvanoPlayerData.instance.SP;
			currentEquipData.exp += sp;
			ZalvanoPlayerData.instance.SP -= sp;
			UpdateExpSlider();

			// Levels up mid-hold only once exp passes the level's need plus this tick's amount. A
			// smaller overshoot waits for release or for SP to run out.
			if (currentEquipData.exp > currentStatData.sp + sp)
			{
				WeaponLevelUP(currentEquipData.exp - currentStatData.sp);
                // WeaponLevelUP reloaded currentStatData for the new level, so the tick amount is
                // worked out again from the new sp.
                addExp = GetUpgradSpRule(pressTime); 
			}
			EventManager.instance.SendEvent(EventManager.EventID.MenuUiUpdateSp);

            yield return Timing.WaitForSeconds(0.1f);

            // 꾹 누르고 있는 시간 측정
            pressTime = pressTime + 0.1f;
            addExp = GetUpgradSpRule(pressTime); 
		}

		// SP ran out, so any exp already at the need is settled here.
		if (currentEquipData.exp >= currentStatData.sp)
			WeaponLevelUP(currentEquipData.exp - currentStatData.sp);

        EventManager.instance.SendEvent(EventManager.EventID.StopParticle, WEAPON_UPGRADE_EFFECT);
        SoundManager.instance.StopSoundLoop(SOUNDFX_WEAPON_CHARGE_LOOP);

		yield return Timing.WaitForOneFrame;
    }

    /// <summary>
    /// Raises the level by one, returns overExp to SP rather than keeping it as exp, and resets exp
    /// to 0. If the new level is the weapon's max, the value refresh also stops the hold and its
    /// effects.
    /// </summary>
    public void WeaponLevelUP(int overExp)
    {
        currentEquipData.level++; 
        ZalvanoPlayerData.instance.SP = ZalvanoPlayerData.instance.SP + overExp;
        currentEquipData.exp = 0;

        UpdateWeaponInfoLayout(true);

        // 레벨업 이펙트
        EventManager.instance.SendEvent(EventManager.EventID.InstantiateParticle, WEAPON_LEVEL_UP_EFFECT);

        // 사운드
        SoundManager.instance.PlaySound(SOUNDFX_WEAPON_LEVEL_UP);

        // ui anim
        textLvCurrent.GetComponent<Animator>().Play(HASH_TEXT_ATK_CURRENT, 0, 0);
        textAtkCurrent_2.GetComponent<Animator>().Play(HASH_TEXT_ATK_CURRENT, 0, 0);

        needUpdateBag = true;

        // Sends the weapon's uid with the enhance event.
        EventManager.instance.SendEvent(EventManager.EventID.EnhanceWeapon, currentEquipData.uid);
        EventManager.instance.SendEvent(EventManager.EventID.MenuUiUpdateSp);
    }

    /// <summary>
    /// 1. n(=0.1)초간 눌러졌을 때 최초 얻는 포인트 (sp 소지량이 적어도 1포인트는 증감)
    /// n(=0.1)초 마다 정해진 양의 포인트 증감
	///    ex) PressTime: 0.1에 sp/n*0.1
    /// 2. UP_OrginalTime초 꾹누르지않았을 시 해당 무기 레벨업을 위한 sp 만큼 소비
    /// 3. 꾹을 오래 누르고 있을 수록 틱당 증가하는 경험치/sp 비율 팩터 감소
    /// </summary>
    private int GetUpgradSpRule(float p_pressTime)
    {  
        // Worked with the defaults 3, 3, 0.5 and 1 for the tunable fields. At a pressTime of 6.1,
        // over is 2 and endTime is 3 - 1 = 2. At 12 s or more it reaches the floor of 1, where one
        // level's sp is spent in about 10 ticks.
        float endTime   =   Up_OrginalTime;

        // 꾹을 오래 누르고 있을 수록 틱당 증가하는 경험치/sp 비율 팩터 감소
        if (p_pressTime > Up_PressStartCutTime)
        {
            int over = (int)(p_pressTime/Up_PressStartCutTime);
            endTime = endTime - (over * Up_PressSpdCut);
            if( endTime < Up_TimeLimit)  // 최소 Time 제한
                endTime = Up_TimeLimit;
        }

        // tick 값 계산
        int spValue = (int)(currentStatData.sp/endTime * 0.1f + 0.5f); // 4941/3 초라 치면-> 1647이 나옴, 내림이라서 1밖에 안나와서 0.5f 더해줌 그리고 0.1f하는 이유는 1 tick울 0.1f로 나눌 것이니까.
        // The tick never falls below 1, so small sp needs still move forward.
        if(spValue <= 1)
            spValue = 1;

        return spValue;
    }

    private void UpdateExpSlider()
    {
        // Remaining exp is clamped at 0 because exp can pass the need before a level-up settles
        // it.
        int nextExp = currentStatData.sp - currentEquipData.exp;
        if(nextExp < 0)
        {
            nextExp = 0;
        }
        textExpNextValue.text = nextExp.ToString();

        float newValue = (float)currentEquipData.exp / currentStatData.sp;

        // 최초값이 현재 fillAmount보다 작은 경우에 value가 보이지 않는 문제 해결
        if(expSlider.fillAmount > newValue)
        {
            expSlider.fillAmount = newValue;
        }

        // The fill tweens over 0.1 s, the same as one hold tick, from the current fill to exp
        // divided by sp.
        LeanTween.value(expSlider.gameObject, OnTweenSlider, expSlider.fillAmount, newValue, 0.1f);
    }

    private void OnTweenSlider(float value)
    {
        expSlider.fillAmount = value;
    }

    public void OnClickGotoEvoBtn()
    {
        // SOUNDFX_BTN_SOUND_CLICK is not declared in this class.
        SoundManager.instance.PlaySound(SOUNDFX_BTN_SOUND_CLICK);

        goBgLayout_0.SetActive(true);
        goBgLayout_2.SetActive(false);

        // Built only when isLayoutSetup_0 is false; otherwise the earlier build is shown again.
        UpdateWeaponEvoLayout();
    }

    public void OnClickBackBtn()
    {
        SoundManager.instance.PlaySound(SOUNDFX_BTN_SOUND_CLICK);

        // Returns to the info view without rebuilding it.
        goBgLayout_0.SetActive(false);
        goBgLayout_2.SetActive(true);
    }

    public void OnClickDismantlingBtn()
    {
        SoundManager.instance.PlaySound(SOUNDFX_BTN_SOUND_CLICK);
        UIManager.instance.OpenUI<CommonInfoUI>("UI/ui_commonInfo", (CommonInfoUI ui) => {
            commonInfoUI = ui;
            // playSound is set to false, and the cancel callback plays the click itself.
            ui.playSound = false;
            ui.Setup(LocalizationManager.instance.GetString(L10N_UI_WEAPON_DESTROY_MSG,true), null, DismantlingBtnOkCb, () => {
                    Debug.Log("OnClickBtnCancel: cancel");
                    SoundManager.instance.PlaySound(SOUNDFX_BTN_SOUND_CLICK);
            } );
        }, UIManager.TransferEffect.FADE, false);
    }

    private void DismantlingBtnOkCb()
    {
        SoundManager.instance.PlaySound(SOUNDFX_WEAPON_DISMANTLING);

        // Weapon data is read before the removal so DismantlingUI still gets it.
        WeaponData weaponData = weaponTable[currentEquipData.id];

        // Goes on only while the weapon is still in the player's list, so a second OK cannot
        // remove it twice.
        if(!ZalvanoPlayerData.instance.ListEquipData.Contains(currentEquipData))
        {
            return;
        }
        ZalvanoPlayerData.instance.ListEquipData.Remove(currentEquipData);    

        UIManager.instance.OpenUI<DismantlingUI>("UI/ui_dismantling", (DismantlingUI ui) => {
            dismantlingUI = ui;
            ui.Setup(weaponData, currentEquipData);
            // Calls the base close directly, so the tip check, the bag event and the click sound
            // in this class's override do not run.
            base.OnClickCloseBtn();
        }, UIManager.TransferEffect.FADE, false);
    }

    public void OnClickChangeBtn()
    {
        // A weapon chosen by uid has no slot to swap, so the screen closes and the equip screen
        // opens instead.
        if(currentSlotIndex == -1)
        {
            OnClickCloseBtn();
            EventManager.instance.SendEvent(EventManager.EventID.MenuUiOpenEquipUI);
        }
        else
        {
            UIManager.instance.OpenUI<WeaponChangeUI>("UI/ui_weaponchange", (WeaponChangeUI ui) => {
                SoundManager.instance.PlaySound(SOUNDFX_BTN_SOUND_CLICK);
                ui.Setup(currentSlotIndex);
            }, UIManager.TransferEffect.FADE, false);
        }
    }

    public override void OnClickCloseBtn()
    {
        TipManager.instance.CheckWeaponTipState();

        // Bag refresh is asked for only when a level-up or evolve happened while open.
        if(needUpdateBag)
        {
            EventManager.instance.SendEvent(EventManager.EventID.UpdateBag);
        }

        SoundManager.instance.PlaySound(SOUNDFX_BTN_SOUND_CLICK);
        base.OnClickCloseBtn();
    }

    /// <summary>
    /// Handler for MenuUiCloseAllSub: it settles a hold as if the button were released, closes
    /// child popups, and closes without a transition.
    /// </summary>
    public void OnCloseUI(params object[] args)
    {
        EventManager.instance.SendEvent(EventManager.EventID.MenuUiSetGroupCrystalUIManager, false);
        // Stops SP transfer and effects and settles any pending level-up before the screen goes
        // away.
        OnPressUpEnhanceBtn();

        if(commonInfoUI != null)
        {
            commonInfoUI.OnClickCloseBtn();
        }

        if(dismantlingUI != null)
        {
            dismantlingUI.OnClickCloseBtn();
        }

        UIManager.instance.CloseUI(gameObject, null, UIManager.TransferEffect.NONE);
    }
}
