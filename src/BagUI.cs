/*
 * Shows the bag screen as a grid of BagUIItem cells with three tabs: items, weapons and weapon
 * dismantling. Any tab switch, sort change or bag space purchase destroys the current cells and
 * starts a Timing coroutine that rebuilds them a few per frame. The canvas stays non-interactive
 * until the rebuild finishes. The weapon tabs list owned weapons that the current character does
 * not have set, sorted by the saved sort type, then pad the grid with empty cells up to
 * bagSpaceMAX. The chosen sort and weapon info type are kept in PlayerPrefs. The UpdateBag and
 * AddSpace events are registered in Start and removed in OnDestroy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using MovementEffects;

/// <summary>
/// BagUI
/// </summary>
public class BagUI : ZalvanoUIBase
{
    /// <summary>
    /// Localization keys. UI_BAG_SPACE is used as a format string with the weapon count and bag
    /// space as its two arguments. The ADD keys are fetched with a second argument of true.
    /// </summary>
    private const string L10N_UI_BAG_SPACE = "UI_BAG_SPACE";
    private const string L10N_UI_BAG_SPACE_ITEM = "UI_BAG_SPACE_ITEM";
    private const string L10N_UI_BAG_SPACE_ADD_MAX = "UI_BAG_SPACE_ADD_MAX";
    private const string L10N_UI_BAG_SPACE_ADD_MSG3 = "UI_BAG_SPACE_ADD_MSG3";
    private const string L10N_UI_BAG_SPACE_ADD_MSG2 = "UI_BAG_SPACE_ADD_MSG2";

    /// <summary>
    /// PlayerPrefs keys that hold the enum values as ints; Start reads them back and casts them.
    /// </summary>
    private const string KEY_BAG_UI_SORT_TYPE = "zalvano_bag_ui_sort_type";
    private const string KEY_BAG_UI_WEAPON_INFO_TYPE = "zalvano_bag_ui_weapon_info_type";

    /// <summary>
    /// OnClickUpdateWeaponInfoBtn cycles LV, ATK, RANK and back to LV. The member name from
    /// ToString is shown as the label, so renaming a member changes the visible text.
    /// </summary>
    public enum WeaponInfoType
    {
        LV = 0,
        ATK,
        RANK,
    }

    private enum BagMode
    {
        item = 0,
        weapon,
        dismantling,
    }

    /// <summary>
    /// The order matters in two places. Even values sort descending and odd (LOW) values get the
    /// same ordering reversed in StartSortingData. The index must also match the row order that
    /// InitSortingName builds for the dropdown.
    /// </summary>
    private enum SortingType
    {
        LV_HIGH = 0,
        LV_LOW,
        ATK_HIGH,
        ATK_LOW,
        EVO_HIGH,
        EVO_LOW,
        RARE_HIGH,
        RARE_LOW,
    }

    private WeaponInfoType weaponInfoType;
    private SortingType sortingType;
    private BagMode bagMode;

    public Button buttonWeapon;
    public Button buttonItem;
    public Button buttonDestroy;

    public Sprite spriteTag_01;
    public Sprite spriteTag_02;


    /// <summary>
    /// Overwritten on each rebuild: bagSpaceMAX for weapons, the item table size for items. The
    /// grid is padded with empty cells up to this count.
    /// </summary>
    public int maxBagUIItemSlot;


    // bagUIItem 顯示的內容
    public Transform content;

    // Prefab
    public BagUIItem bagUIItem;

    // 用來管理 item 
    public GridLayoutGroup gridLayoutGroup;

    public Text textWeaponInfo;

    /// <summary>
    /// Colours for the weapon space counter: full when the count reaches the bag space, warning
    /// from about 90% of it.
    /// </summary>
    private Color fontColor_bag_full = new Color(1.0f, 0.36078431372549019607843137254902f, 0.47843137254901960784313725490196f);
    private Color fontColor_bag_warning = new Color(1.0f, 0.6745098039215686274509803921569f, 0.38431372549019607843137254901961f);

    public Dropdown dropdown;
    private List<string> ListSortingName = new List<string>();
    /// <summary>
    /// Every cell now under content, padding cells included. Each rebuild destroys and clears them
    /// before creating new ones.
    /// </summary>
    public List<BagUIItem> listBagUIItem = new List<BagUIItem>();
    public Text textSpaceItem;
    public Text textSpaceWepon;

    public GameObject topBarItem;
    public GameObject topBarWeapon;

    /// <summary>
    /// Weapon entries for the weapon tabs; StartSortingData replaces this list with a sorted copy.
    /// </summary>
    private List<BagEquipData> listBagEquipData = new List<BagEquipData>();

    #region ============ LOADING ============
    /// <summary>
    /// Handles of the running rebuilds. One is killed before another starts, so two coroutines
    /// never add cells to content at once. COUNT_FOR_YIELD sets how many cells are made between
    /// frame waits.
    /// </summary>
    CoroutineHandle coroutineStartSetupWeaponItem;
    CoroutineHandle coroutineStartSetupItemItem;
    int COUNT_FOR_YIELD = 5;
    #endregion

    /// <summary>
    /// The screen opens on the item tab. The dropdown is filled after that build starts and is set
    /// without raising its change event.
    /// </summary>
    void Start()
    {
        EventManager.instance.RegisterEvent(EventManager.EventID.UpdateBag, OnUpdateBag);
        EventManager.instance.RegisterEvent(EventManager.EventID.AddSpace, OnAddSpace);

        bagMode = BagMode.item;
        // LV_HIGH and LV are the defaults when nothing has been saved yet.
        sortingType = (SortingType)PlayerPrefs.GetInt(KEY_BAG_UI_SORT_TYPE, (int)SortingType.LV_HIGH);
        weaponInfoType = (WeaponInfoType)PlayerPrefs.GetInt(KEY_BAG_UI_WEAPON_INFO_TYPE, (int)WeaponInfoType.LV);
        textWeaponInfo.text = weaponInfoType.ToString();

        SetupItemLayout();
        InitSortingName();
    }

    /// <summary>
    /// Any unfinished rebuild is stopped here so it does not keep instantiating cells after the
    /// panel is gone. base.OnDestroy sets the flag that LoadGameObject checks.
    /// </summary>
    protected override void OnDestroy()
    {
        #region ============ LOADING ============
        // 將沒跑完的loading kill掉
        if (coroutineStartSetupWeaponItem.IsValid)
        {
            Timing.KillCoroutines(coroutineStartSetupWeaponItem);
        }
        if (coroutineStartSetupItemItem.IsValid)
        {
            Timing.KillCoroutines(coroutineStartSetupItemItem);
        }
        #endregion

        EventManager.instance.UnRegisterEvent(EventManager.EventID.UpdateBag, OnUpdateBag);
        EventManager.instance.UnRegisterEvent(EventManager.EventID.AddSpace, OnAddSpace);

        base.OnDestroy();
    }


    /// <summary>
    /// 設定武器item layout
    /// </summary>
    private void SetupWeaponLayout()
    {
        #region ============ LOADING ============
        // 將沒跑完的loading kill掉
        if (coroutineStartSetupWeaponItem.IsValid)
        {
            Timing.KillCoroutines(coroutineStartSetupWeaponItem);
        }
        if (coroutineStartSetupItemItem.IsValid)
        {
            Timing.KillCoroutines(coroutineStartSetupItemItem);
        }
        // Replaced with a default handle so it no longer refers to the killed item build.
        coroutineStartSetupItemItem = new CoroutineHandle();
        #endregion

        // 移除bagUIItem
        for(int i=0; i < listBagUIItem.Count; i++) { 
            Destroy(listBagUIItem [i].gameObject);
        }
        listBagUIItem.Clear();
        listBagEquipData.Clear();

        // Weapon cells are taller (110x150) than item cells (110x110), so the grid size is reset
        // each time the tab changes.
        gridLayoutGroup.cellSize = new Vector2(110, 150);

        coroutineStartSetupWeaponItem = Timing.RunCoroutine(StartSetupWeaponItem());
    }
    private IEnumerator<float> StartSetupWeaponItem()
    {
        // The canvas is blocked while the build runs and re-enabled only at its end; a killed
        // build leaves it blocked until the next build completes.
        SetInteractable(false);

        maxBagUIItemSlot = ZalvanoDefineScriptableObject.instance.bagSpaceMAX;
        int nowBagSpace = ZalvanoPlayerData.instance.bagSpace;

        Dictionary<int, WeaponData> weaponTable = TableManager.instance.GetLoadedTable<WeaponTable>("weapon").dicTableData;
        Dictionary<int, WeaponStatData> weaponStatTable = TableManager.instance.GetLoadedTable<WeaponStatTable>("weapon_stat").dicTableData;

        // 將角色身上設定的武器排除
        List<ZalvanoEquipData> listEquipData = new List<ZalvanoEquipData>(ZalvanoPlayerData.instance.ListEquipData);
        // The player's list was copied above, so removing set weapons only affects what this
        // screen shows. Each set uid removes at most one match.
        List<ZalvanoEquipData> allSetEquip = ZalvanoPlayerData.instance.GetCurrentCharacterData().GetAllSetEquipDataList();
        for(int i=0; i <allSetEquip.Count; i++) { 
            long uid = allSetEquip [i].uid;
            ZalvanoEquipData data = listEquipData.Find(x => x.uid == uid);
            if (data != null)
            {
                listEquipData.Remove(data);
            }
        }
        for(int i=0; i<listEquipData.Count; i++)
        {
            // Attack is (stat atk at the equip's level + the weapon's bonusAtk) * atkMod, cut to
            // an int. For example (100 + 20) * 1.5 = 180. Each level must be a key in weapon_stat
            // and each id a key in weapon.
            int weaponAtk = (int)((weaponStatTable[listEquipData[i].level].atk + weaponTable[listEquipData[i].id].bonusAtk) * weaponTable[listEquipData[i].id].atkMod);
            BagEquipData bagEquipData = new BagEquipData(listEquipData[i], weaponTable[listEquipData[i].id], weaponAtk);

            listBagEquipData.Add(bagEquipData);
        }

        // 顯示背包總數 (目前擁有/最大值)
        if (listBagEquipData.Count >= nowBagSpace) {
            textSpaceWepon.color = fontColor_bag_full;
        } else if (listBagEquipData.Count >= (int)(nowBagSpace * 0.9f)) {
            textSpaceWepon.color = fontColor_bag_warning;
        } else {
            textSpaceWepon.color = Color.white;
        }
        textSpaceWepon.text = string.Format(LocalizationManager.instance.GetString(L10N_UI_BAG_SPACE), listBagEquipData.Count, nowBagSpace);
        
        // 顯示武器
        yield return Timing.WaitUntilDone(Timing.RunCoroutine(StartSortingData()));

        int maxEquipCount = listBagEquipData.Count;
        // Every weapon cell gets this flag, so weapons and dismantling share one build and differ
        // only here.
        bool isDismantling = bagMode == BagMode.dismantling ? true : false;

        int cellIndex = 0;
        for (cellIndex=0; cellIndex < listBagEquipData.Count; cellIndex++) {
            BagUIItem _bagUIItem = Instantiate(bagUIItem);
            _bagUIItem.transform.SetParent(content, false);
            _bagUIItem.name = "item_" + cellIndex;
            _bagUIItem.gameObject.SetActive(true);

            listBagUIItem.Add(_bagUIItem);
            _bagUIItem.Setup(listBagEquipData [cellIndex], isDismantling, weaponInfoType);

            // The check runs before cellIndex advances, so it yields after cells 0, 5, 10 and so
            // on. With 12 weapons it yields three times.
            if (cellIndex % COUNT_FOR_YIELD == 0) yield return Timing.WaitForOneFrame;
        }
        // Padding is built in one frame. Cells with an index at or past the current bag space get
        // true. Example: 30 weapons, space 40, max 100 gives false for 30–39 and true for 40–99.
        // No padding is made when the weapons already fill max.
        for (int i=cellIndex; i < maxBagUIItemSlot; i++) {
            BagUIItem _bagUIItem = Instantiate(bagUIItem);
            _bagUIItem.transform.SetParent(content, false);
            _bagUIItem.name = "item_" + i;
            _bagUIItem.gameObject.SetActive(true);

            listBagUIItem.Add(_bagUIItem);
            _bagUIItem.DisableWeaponInfo(i >= nowBagSpace ? true : false);
        }

        SetInteractable(true);
    }


    /// <summary>
    /// 設定道具item layout
    /// </summary>
    private void SetupItemLayout()
    {
        #region ============ LOADING ============
        // 將沒跑完的loading kill掉
        if (coroutineStartSetupWeaponItem.IsValid)
        {
            Timing.KillCoroutines(coroutineStartSetupWeaponItem);
        }
        if (coroutineStartSetupItemItem.IsValid)
        {
            Timing.KillCoroutines(coroutineStartSetupItemItem);
        }
        coroutineStartSetupWeaponItem = new CoroutineHandle();
        #endregion

        // 移除bagUIItem
        for(int i=0; i < listBagUIItem.Count; i++) { 
            Destroy(listBagUIItem [i].gameObject);
        }
        listBagUIItem.Clear();

        gridLayoutGroup.cellSize = new Vector2(110, 110);

        coroutineStartSetupItemItem = Timing.RunCoroutine(StartSetupItemItem());
    }
    /// <summary>
    /// Builds one cell per entry of the player's item dictionary (key and count) and pads up to the
    /// item table size. The count text is the localized prefix plus the entry count, joined by
    /// concatenation.
    /// </summary>
    private IEnumerator<float> StartSetupItemItem()
    {
        SetInteractable(false);

        Dictionary<int, ItemData> itemTable = TableManager.instance.GetLoadedTable<ItemTable>("item").dicTableData;
        Dictionary<int, int> dicItemData = ZalvanoPlayerData.instance.DicItemData;

        // 顯示背包數量
        textSpaceItem.text = LocalizationManager.instance.GetString(L10N_UI_BAG_SPACE_ITEM) + dicItemData.Count;
        maxBagUIItemSlot = itemTable.Count;

        int cellIndex = 0;
        foreach (KeyValuePair<int, int> kvp in dicItemData)
        {
            BagUIItem _bagUIItem = Instantiate(bagUIItem);
            _bagUIItem.transform.SetParent(content, false);
            _bagUIItem.name = "item_" + cellIndex;
            _bagUIItem.gameObject.SetActive(true);

            listBagUIItem.Add(_bagUIItem);
            _bagUIItem.Setup(kvp.Key, kvp.Value);

            cellIndex++;
            // Here cellIndex advances before the check, so it yields after the 5th, 10th and later
            // cells, not after the first as in the weapon build.
            if (cellIndex % COUNT_FOR_YIELD == 0) yield return Timing.WaitForOneFrame;
        }

        for (int i=cellIndex; i < maxBagUIItemSlot; i++) {
            BagUIItem _bagUIItem = Instantiate(bagUIItem);
            _bagUIItem.transform.SetParent(content, false);
            _bagUIItem.name = "item_" + i;
            _bagUIItem.gameObject.SetActive(true);

            listBagUIItem.Add(_bagUIItem);
            _bagUIItem.DisableWeaponInfo();
        }

        SetInteractable(true);
    }

    // 武器
    public void OnClickWeaponBtn()
    {
        // Tapping the tab that is already open plays no sound and does not rebuild.
        if (bagMode == BagMode.weapon)
        {
            return;
        }

        SoundManager.instance.PlaySound(SOUNDFX_BTN_SOUND_CLICK);        

        bagMode = BagMode.weapon;

        buttonWeapon.image.sprite = spriteTag_01;
        buttonItem.image.sprite = spriteTag_02;
        buttonDestroy.image.sprite = spriteTag_02;

        // Sorting only applies to weapons, so the dropdown can be used on the weapon and
        // dismantling tabs only.
        dropdown.interactable = true;
        topBarItem.SetActive(false);
        topBarWeapon.SetActive(true);

        SetupWeaponLayout();
    }

    // 道具
    public void OnClickItemBtn()
    {
        if (bagMode == BagMode.item)
        {
            return;
        }

        SoundManager.instance.PlaySound(SOUNDFX_BTN_SOUND_CLICK);

        bagMode = BagMode.item;

        buttonWeapon.image.sprite = spriteTag_02;
        buttonItem.image.sprite = spriteTag_01;
        buttonDestroy.image.sprite = spriteTag_02;

        dropdown.interactable = false;
        topBarItem.SetActive(true);
        topBarWeapon.SetActive(false);

        SetupItemLayout();
    }

    // 分解武器
    public void OnClickWeaponDestroyBtn()
    {
        if (bagMode == BagMode.dismantling)
        {
            return;
        }

        SoundManager.instance.PlaySound(SOUNDFX_BTN_SOUND_CLICK);

        bagMode = BagMode.dismantling;

        buttonWeapon.image.sprite = spriteTag_02;
        buttonItem.image.sprite = spriteTag_02;
        buttonDestroy.image.sprite = spriteTag_01;

        // Dismantling uses the weapon layout. The changed bagMode makes every cell get
        // isDismantling = true.
        dropdown.interactable = true;
        topBarItem.SetActive(false);
        topBarWeapon.SetActive(true);
        
        SetupWeaponLayout();
    }

    // 改變武器介紹資訊
    public void OnClickUpdateWeaponInfoBtn()
    {
        // The info type only affects weapon cells, so it is ignored on the item tab.
        if (bagMode == BagMode.item) return;

        // LV and ATK step to the next member; RANK, or any value outside the enum, wraps to LV.
        // Example: ATK (1) becomes RANK (2).
        switch (weaponInfoType)
        {
            case WeaponInfoType.LV:
            case WeaponInfoType.ATK: weaponInfoType++; break;
            case WeaponInfoType.RANK:
            default: weaponInfoType = WeaponInfoType.LV; break;
        }
        textWeaponInfo.text = weaponInfoType.ToString();

        PlayerPrefs.SetInt(KEY_BAG_UI_WEAPON_INFO_TYPE, (int)weaponInfoType);

        // Existing cells, padding included, are updated in place without a rebuild.
        for(int i = 0; i < listBagUIItem.Count; i++)
        {
            listBagUIItem [i].UpdateWeaponInfo(weaponInfoType);
        }
    }

    /// <summary>
    /// 擴充背包按鈕
    /// </summary>
    public void OnClickAddSpaceBtn()
    {
        // The button and the AddSpace event take the same path, including its item-tab check.
        OnAddSpace();
    }

    /// <summary>
    /// 更新背包
    /// </summary>
    private void OnUpdateBag(params object[] args)
    {
        TipManager.instance.CheckWeaponTipState();

        // The open tab is rebuilt, so the item tab keeps showing items.
        if (bagMode == BagMode.item)
            SetupItemLayout();
        else
            SetupWeaponLayout();
    }

    /// <summary>
    /// 開啟 擴充背包提示
    /// </summary>
    private void OnAddSpace(params object[] args)
    {
        // Bag space only limits weapons, so the prompt is not opened from the item tab.
        if (bagMode == BagMode.item)
        {
            return;
        }

        SoundManager.instance.PlaySound(SOUNDFX_BTN_SOUND_CLICK);

        // Usage here treats bagSpaceCost.x as the slots added and bagSpaceCost.y as the Violet
        // price. At or past bagSpaceMAX only a message is shown. Otherwise the Violet window is
        // shown, OK runs AddSpaceBtnOkCb, and cancel hides the window again.
        UIManager.instance.OpenUI<CommonCostInfoUI>("UI/ui_commonCostInfo", (ui) =>
        {
            if (ZalvanoPlayerData.instance.bagSpace >= ZalvanoDefineScriptableObject.instance.bagSpaceMAX)
            {
                ui.Setup(LocalizationManager.instance.GetString(L10N_UI_BAG_SPACE_ADD_MAX, true));
            }
            else
            {
                EventManager.instance.SendEvent(EventManager.EventID.UpdateVioletAmountWindow, new object[]{ true });

                ui.Setup(string.Format(LocalizationManager.instance.GetString(L10N_UI_BAG_SPACE_ADD_MSG3, true), ZalvanoDefineScriptableObject.instance.bagSpaceCost.y), null, this.AddSpaceBtnOkCb,
                    () => { Debug.Log("OnClickBtnCancel: cancel"); EventManager.instance.SendEvent(EventManager.EventID.UpdateVioletAmountWindow, new object[]{ false }); } );

                // 限制紫晶不夠時，按鈕不能按.
                if ((long)ZalvanoPlayerData.instance.Violet < (int)ZalvanoDefineScriptableObject.instance.bagSpaceCost.y)
                {
                    ui.YesBtn.interactable = false;
                }
            }
        }, 
        UIManager.TransferEffect.FADE);
    }

    /// <summary>
    /// spaceOld is captured before the increase so the message can show both values. For example,
    /// space 50 with x = 5 shows 50 and 55. The weapon layout is rebuilt so padding cells are
    /// flagged against the new space.
    /// </summary>
    private void AddSpaceBtnOkCb()
    {
        int spaceOld = ZalvanoPlayerData.instance.bagSpace;
        ZalvanoPlayerData.instance.bagSpace += (int)ZalvanoDefineScriptableObject.instance.bagSpaceCost.x;
        ZalvanoPlayerData.instance.Violet = ZalvanoPlayerData.instance.Violet - (int)ZalvanoDefineScriptableObject.instance.bagSpaceCost.y;

        UIManager.instance.OpenUI<CommonInfoUI>("UI/ui_commonInfo", (ui) => {
            ui.Setup(string.Format(LocalizationManager.instance.GetString(L10N_UI_BAG_SPACE_ADD_MSG2, true), spaceOld, ZalvanoPlayerData.instance.bagSpace));
        }, 
        UIManager.TransferEffect.FADE);

        EventManager.instance.SendEvent(EventManager.EventID.UpdateVioletAmountWindow, new object[]{ false });

        SetupWeaponLayout();
    }

    #region ============ LOADING ============
    /// <summary>
    /// Unfinished builds are stopped before the base closes the panel through UIManager.
    /// </summary>
    public override void OnClickCloseBtn()
    {
        // 將沒跑完的loading kill掉
        if (coroutineStartSetupWeaponItem.IsValid)
        {
            Timing.KillCoroutines(coroutineStartSetupWeaponItem);
        }
        if (coroutineStartSetupItemItem.IsValid)
        {
            Timing.KillCoroutines(coroutineStartSetupItemItem);
        }

        SoundManager.instance.PlaySound(SOUNDFX_BTN_SOUND_CLICK);
        base.OnClickCloseBtn();
    }
    #endregion



    private void InitSortingName()
    {
        // The labels are localized once, when Start runs, in SortingType order.
        string[] names = {   "UI_BAG_SORT_LV_HIGH"
            , "UI_BAG_SORT_LV_LOW"
            , "UI_BAG_SORT_ATK_HIGH"
            , "UI_BAG_SORT_ATK_LOW"
            , "UI_BAG_SORT_EVO_HIGH"
            , "UI_BAG_SORT_EVO_LOW"
            , "UI_BAG_SORT_RARE_HIGH"
            , "UI_BAG_SORT_RARE_LOW" };

        for(int i=0; i < names.Length; i++) { 
            ListSortingName.Add(LocalizationManager.instance.GetString(names [i]));
        }

        dropdown.AddOptions(ListSortingName);
        // Relies on the names list being in the same order as SortingType, so the saved index
        // picks the right row and caption. Set without notify: the change handler would rebuild
        // the weapon layout on the item tab.
        dropdown.SetValueWithoutNotify((int)sortingType);
    }

    /// <summary>
    /// Only plays the click sound; the Dropdown component opens its own list.
    /// </summary>
    public void OnClickDropDownBtn()
    {
        SoundManager.instance.PlaySound(SOUNDFX_BTN_SOUND_CLICK);
    }

    /// <summary>
    /// idx is the dropdown row, cast straight to SortingType. The dropdown can only be used on the
    /// weapon tabs, so rebuilding the weapon layout here matches the open tab.
    /// </summary>
    public void DropDownIndexChange(int idx)
    {
        SoundManager.instance.PlaySound(SOUNDFX_BTN_SOUND_CLICK);

        PlayerPrefs.SetInt(KEY_BAG_UI_SORT_TYPE, idx);
        sortingType = (SortingType)idx;

        SetupWeaponLayout();
    }

    #region ============ LOADING ============
    /// <summary>
    /// Each HIGH/LOW pair shares one descending ordering: the chosen key first, then the other
    /// three keys as tie-breakers. The LOW variant is that result reversed.
    /// </summary>
    private IEnumerator<float> StartSortingData() 
    {
        switch (sortingType)
        {
            case SortingType.LV_HIGH:
            case SortingType.LV_LOW:
                {
                    List<BagEquipData> result = listBagEquipData.OrderByDescending(x => x.zalvanoEquipData.level)
                                                                .ThenByDescending(x => x.weaponAtk)
                                                                .ThenByDescending(x => x.weaponData.limitLv)
                                                                .ThenByDescending(x => x.weaponData.star).ToList();
                    listBagEquipData = result.ToList();
                }
                break;

            case SortingType.ATK_HIGH:
            case SortingType.ATK_LOW:
                {
                    List<BagEquipData> result = listBagEquipData.OrderByDescending(x => x.weaponAtk)
                                                                .ThenByDescending(x => x.zalvanoEquipData.level)
                                                                .ThenByDescending(x => x.weaponData.limitLv)
                                                                .ThenByDescending(x => x.weaponData.star).ToList();
                    listBagEquipData = result.ToList();
                }
                break;

            case SortingType.EVO_HIGH:
            case SortingType.EVO_LOW:
                {
                    List<BagEquipData> result = listBagEquipData.OrderByDescending(x => x.weaponData.limitLv)
                                                                .ThenByDescending(x => x.zalvanoEquipData.level)
                                                                .ThenByDescending(x => x.weaponAtk)
                                                                .ThenByDescending(x => x.weaponData.star).ToList();
                    listBagEquipData = result.ToList();
                }
                break;

            case SortingType.RARE_HIGH:
            case SortingType.RARE_LOW:
                {
                    List<BagEquipData> result = listBagEquipData.OrderByDescending(x => x.weaponData.star)
                                                                .ThenByDescending(x => x.zalvanoEquipData.level)
                                                                .ThenByDescending(x => x.weaponAtk)
                                                                .ThenByDescending(x => x.weaponData.limitLv).ToList();
                    listBagEquipData = result.ToList();
                }
                break;
        }

        // Odd values are the LOW types. Reversing also reverses the tie-breaks. For LV_LOW, levels
        // run low to high, and equal levels run from lowest attack up.
        if (((int)sortingType % 2) != 0)
        {
            listBagEquipData.Reverse();
        }

        // 給他一個frame去執行上面的動作.... 調整Dropdown Caption
        yield return Timing.WaitForOneFrame;
    }
    #endregion
}
