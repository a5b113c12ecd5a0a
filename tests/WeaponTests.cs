/*
 * Tests for the equipment, weapon and bag screens, driven through the same calls the menu makes.
 * Each test seeds the current character's equipment and the player's items with the helpers below,
 * builds the screens it needs, opens them and pumps frames with RunUntil or Engine.Run until a
 * visible label changes. Then it checks the character's equip list, the player's SP and items,
 * saved preferences and label text. A screen helper such as WeaponPrefab or DismantlingPrefab has
 * to run before the click that opens that screen. Many waits first set a label to "-" so they end
 * only after the screen has redrawn it.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Jobs 11-13: equipment sets and weapon swap; enhance, evolve, dismantle; the bag.</summary>
public class WeaponTests : GameTest
{
    /// <summary>
    /// These are read again on each use, so they always reach the current player and its current
    /// character.
    /// </summary>
    static ZalvanoPlayerData Player { get { return ZalvanoPlayerData.instance; } }
    static ZalvanoCharacterData Chara { get { return Player.GetCurrentCharacterData(); } }

    /// <summary>
    /// Adds an owned weapon and, when slot is 0 or more, equips it in that slot of the current set.
    /// The default of -1 leaves it unequipped, so it appears in the bag.
    /// </summary>
    static ZalvanoEquipData Weapon(int id, int level, int slot = -1)
    {
        // The uid comes from the list size before the Add, so the first weapon in a test gets 9000
        // and the second gets 9001. Tests that need a uid nobody owns can use one past the last.
        ZalvanoEquipData w = new ZalvanoEquipData(id, level) { uid = 9000 + Player.ListEquipData.Count };
        Player.ListEquipData.Add(w);
        if (slot >= 0)
            Chara.SetEquip(slot, w.uid);
        return w;
    }

    /// <summary>The menu's EquipUI with five slot views, opened and filled.</summary>
    static EquipUI OpenEquip()
    {
        GearKit.Menu();
        RunUntil(() => LocalizationManager.instance.IsInitialized);   // loaded at boot
        GearKit.Dialogs();
        EquipUI equip = EquipPanel();
        // Open is expected to rewrite the total, so waiting for the "-" to go away means the slots
        // have been filled.
        equip.textTotalAtk.text = "-";
        equip.Open();
        RunUntil(() => equip.textTotalAtk.text != "-");
        return equip;
    }

    /// <summary>The menu's EquipUI, closed, with five slot views.</summary>
    internal static EquipUI EquipPanel()
    {
        EquipUI equip = GearKit.Screen<EquipUI>();
        // Five slot views, named listEquipItemUI0 to listEquipItemUI4, match the five entries of
        // CurrentEquipList that the tests compare.
        for (int i = 0; i < 5; i++)
            equip.listEquipItemUI.Add(GearKit.Fill(Child<EquipItemUI>(equip.gameObject, "listEquipItemUI" + i)));
        return equip;
    }

    /// <summary>UI/ui_weaponchange: the list, its row controller, a scroll view and a row prototype.</summary>
    internal static WeaponChangeUIScrollItem WeaponChangePrefab()
    {
        WeaponChangeUI change = GearKit.Screen<WeaponChangeUI>("UI/ui_weaponchange");
        // The row controller, the scroll content and the row prototype are attached by hand. The
        // prototype is assigned with Set by field name rather than through a field.
        change.weaponChangeUIItemController = change.gameObject.AddComponent<WeaponChangeUIItemController>();
        ScrollRect scroll = Child<ScrollRect>(change.gameObject, "scroll");
        scroll.content = Child<RectTransform>(scroll.gameObject, "content");
        WeaponChangeUIScrollItem row = GearKit.Fill(Child<WeaponChangeUIScrollItem>(change.gameObject, "itemPrototype"));
        Set(change, "itemPrototype", row.GetComponent<RectTransform>());
        return row;
    }

    /// <summary>UI/ui_weapon with the parts its code looks up around its fields.</summary>
    static void WeaponPrefab()
    {
        WeaponUI w = GearKit.Screen<WeaponUI>("UI/ui_weapon");
        w.textLvCurrent.gameObject.AddComponent<Animator>();
        w.textAtkCurrent_2.gameObject.AddComponent<Animator>();
        // Each of the three evolution material icons and the two skill icons gets a filled
        // descriptor. The enhance test reads img_bg on the second skill descriptor.
        foreach (Transform t in new[] { w.imageItemIcon_0, w.imageItemIcon_1, w.imageItemIcon_2 })
            GearKit.Fill(t.gameObject.AddComponent<WeaponEvoItemDesc>());
        foreach (Transform t in new[] { w.imageSkillIcon_0, w.imageSkillIcon_1 })
            GearKit.Fill(t.gameObject.AddComponent<WeaponSkillDesc>());
    }

    static void DismantlingPrefab()
    {
        DismantlingUI ui = GearKit.Screen<DismantlingUI>("UI/ui_dismantling");
        // The confirm button starts out off, so a test can take it turning on as the sign that the
        // dismantling screen has finished its setup.
        ui.btnConfirm.interactable = false;
        ui.unit = GearKit.Fill(Child<DismantlingUiUnit>(ui.gameObject, "unit"));
        // The unit is a hidden template, which is why the tests count only active units.
        ui.unit.gameObject.SetActive(false);
    }

    static WeaponUI OpenWeaponFromSlot(EquipUI equip, int slot)
    {
        // The weapon screen has to exist before the click, because a slot with a weapon opens it.
        WeaponPrefab();
        equip.OnClickEquipSlotBtn(slot);
        // A filled level label shows that Setup has run on the screen, not merely that it was
        // opened.
        RunUntil(() => Top<WeaponUI>() != null && !string.IsNullOrEmpty(Top<WeaponUI>().textLvCurrent.text));
        return Top<WeaponUI>();
    }

    static WeaponChangeUIScrollItem Row(string name)
    {
        // First throws if no row shows that name, so a missing row fails the test at this call.
        return Object.FindObjectsOfType<WeaponChangeUIScrollItem>().First(r => r.textName.text == name);
    }

    [Fact]
    public void FreeWeaponEquippedFromSwapListFillsTheSlotAndTotal()
    {
        ZalvanoEquipData bronze = Weapon(1001, 1, 0);
        ZalvanoEquipData flame = Weapon(2001, 1);
        EquipUI equip = OpenEquip();
        Assert.Equal("10", equip.textTotalAtk.text);
        WeaponChangePrefab();

        // Slot 1 is empty, so clicking it opens the swap list.
        equip.OnClickEquipSlotBtn(1);
        RunUntil(() => Top<WeaponChangeUI>() != null && Object.FindObjectsOfType<WeaponChangeUIScrollItem>().Length > 1);
        WeaponChangeUIScrollItem row = Row("Flame Blade");
        // Flame Blade is unequipped while Bronze Sword sits in slot 0, so it is offered with
        // "Equip".
        Assert.Equal("+45", row.textAtkDiff.text);   // (10 + 20) * 1.5 against an empty slot
        Assert.Equal("Equip", row.textBtnEquip.text);
        // The total is reset so the wait below ends only after equipping has redrawn it.
        equip.textTotalAtk.text = "-";
        row.OnClickEquipBtn();
        RunUntil(() => equip.textTotalAtk.text != "-");

        Assert.Equal(new[] { bronze.uid, flame.uid, 0, 0, 0 }, Chara.CurrentEquipList);
        // The slot totals add up: 10 from Bronze Sword plus 45 from Flame Blade gives 55.
        Assert.Equal("55", equip.textTotalAtk.text);
        // Equipping from the list closes the list.
        Assert.Null(Top<WeaponChangeUI>());
    }

    [Fact]
    public void WeaponFromAnotherSlotSwapsPlacesAndCurrentRowIsNotEquippable()
    {
        ZalvanoEquipData bronze = Weapon(1001, 1, 0);
        ZalvanoEquipData frost = Weapon(2002, 1, 1);
        EquipUI equip = OpenEquip();
        WeaponUI weapon = OpenWeaponFromSlot(equip, 0);
        WeaponChangePrefab();

        // Opened from the weapon screen of slot 0, the list marks that weapon as the current one.
        weapon.OnClickChangeBtn();
        RunUntil(() => Object.FindObjectsOfType<WeaponChangeUIScrollItem>().Length > 1);
        Assert.False(Row("Bronze Sword").btnEquip.interactable);
        Assert.Equal("Equipped", Row("Bronze Sword").textBtnEquip.text);
        // Frost Edge sits in slot index 1, and the row shows slot "2", so the label counts from
        // one.
        Assert.Equal("2", Row("Frost Edge").textSlot.text);
        Assert.Equal("Swap", Row("Frost Edge").textBtnEquip.text);
        Row("Frost Edge").OnClickEquipBtn();
        RunUntil(() => weapon.textWeaponName.text == "Frost Edge");

        // Choosing a weapon equipped in another slot trades the two weapons rather than leaving
        // one slot empty.
        Assert.Equal(new[] { frost.uid, bronze.uid, 0, 0, 0 }, Chara.CurrentEquipList);
    }

    [Fact]
    public void SwapListSetUpAgainListsEachWeaponOnce()
    {
        Weapon(1001, 1, 0);
        Weapon(2001, 1);
        Weapon(2002, 1);
        EquipUI equip = OpenEquip();
        WeaponChangePrefab();
        equip.OnClickEquipSlotBtn(1);
        RunUntil(() => Top<WeaponChangeUI>() != null && Object.FindObjectsOfType<WeaponChangeUIScrollItem>().Length > 1);

        // Running Setup a second time on the open list must rebuild its rows, not add to them.
        Top<WeaponChangeUI>().Setup(1);
        Engine.Run(() => false, 3);

        // One active row per owned weapon: three weapons, three rows.
        Assert.Equal(3, Object.FindObjectsOfType<WeaponChangeUIScrollItem>().Count(r => r.gameObject.activeInHierarchy));
    }

    [Fact]
    public void WeaponOpenedByAUidNoLongerOwnedClosesItsScreen()
    {
        ZalvanoEquipData bronze = Weapon(1001, 1, 0);
        GearKit.Menu();
        WeaponPrefab();

        // Only uid 9000 is owned, so bronze.uid + 1 points at no weapon.
        UIManager.instance.OpenUI<WeaponUI>("UI/ui_weapon", ui => ui.Setup(bronze.uid + 1));   // as a bag cell opens it
        Engine.Run(() => false, 5);

        Assert.Null(Top<WeaponUI>());
        // Closing the screen leaves the equipment untouched.
        Assert.Equal(bronze.uid, Chara.CurrentEquipList[0]);
    }

    [Fact]
    public void ArrowsMoveAmongTheFiveSetsAndWrapAround()
    {
        Weapon(1001, 1, 0);
        EquipUI equip = OpenEquip();

        equip.textTotalAtk.text = "-";
        // Going back from set 0 wraps to the last of the five sets, index 4.
        equip.OnClickArrowBtn(-1);
        RunUntil(() => equip.textTotalAtk.text != "-");

        Assert.Equal(4, Chara.CurrentEquipListIndex);
        // Set 4 has nothing equipped, so its total is 0.
        Assert.Equal("0", equip.textTotalAtk.text);
        // The button for the selected set is the one turned off; the others stay clickable.
        Assert.False(equip.listButtonSet[4].interactable);
        Assert.True(equip.listButtonSet[0].interactable);
    }

    [Fact]
    public void HoldingEnhanceSpendsSpOnTheWeaponLevel()
    {
        ZalvanoEquipData bronze = Weapon(1001, 1, 0);
        Player.SP = 1000;
        EquipUI equip = OpenEquip();
        WeaponUI ui = OpenWeaponFromSlot(equip, 0);

        equip.textTotalAtk.text = "-";
        // Enhancing runs while the button is held, until OnPressUpEnhanceBtn; the wait stops once
        // the level rises.
        ui.OnPressDownEnhanceBtn();
        RunUntil(() => bronze.level == 2);
        ui.OnPressUpEnhanceBtn();

        // Of the 1000 SP, 200 go into the level and the remaining 800 are split between unspent SP
        // and the weapon's exp.
        Assert.Equal(800, Player.SP + bronze.exp);   // weapon_stat level 1 sp is 200
        Assert.Equal("2", ui.textLvCurrent.text);
        Assert.False(ui.imageSkillIcon_1.GetComponent<WeaponSkillDesc>().img_bg.enabled);   // no second skill
        RunUntil(() => equip.textTotalAtk.text != "-");
        // At level 2 Bronze Sword alone totals 20.
        Assert.Equal("20", equip.textTotalAtk.text);
    }

    [Fact]
    public void EvolutionNeedsAllMaterialsAndConsumesThem()
    {
        ZalvanoEquipData bronze = Weapon(1001, 5, 0);   // max level; needs 3 x item 1 and 1 x item 2
        Player.AddItemCount(1, 3);
        EquipUI equip = OpenEquip();
        WeaponUI ui = OpenWeaponFromSlot(equip, 0);
        // At max level the evolve entry point replaces enhancing.
        Assert.True(ui.btnGotoEvo.activeSelf);
        Assert.False(ui.btnEnhance.activeSelf);

        ui.OnClickGotoEvoBtn();
        // With item 2 missing, the evolve button is off, and calling its handler anyway must
        // change neither the weapon nor the items.
        Assert.False(ui.btnEvo.interactable);
        ui.OnClickEvoBtn();
        Assert.Equal(1001, bronze.id);
        Assert.Equal(3, Player.GetItemCount(1));

        Player.AddItemCount(2, 1);
        equip.textTotalAtk.text = "-";
        ui.OnClickEvoBtn();

        Assert.Equal(1002, bronze.id);
        // Evolving uses up all three of item 1 and the one of item 2, and no entry is left behind
        // in DicItemData.
        Assert.Empty(Player.DicItemData);
        Assert.Equal("Silver Sword", ui.textWeaponName.text);
        RunUntil(() => equip.textTotalAtk.text != "-");
        Assert.Equal("72", equip.textTotalAtk.text);   // (50 + 10) * 1.2
    }

    /// <summary>UI/ui_bag opened as the menu opens it, with a cell prefab, plus the item info window.</summary>
    static BagUI OpenBag()
    {
        GearKit.Menu();
        GearKit.Dialogs();
        // The item info screen is built here because a cell click on the item tab opens it.
        GearKit.Screen<WeaponItemInfoUI>("UI/ui_weapon_item_info");
        BagUI prefab = GearKit.Screen<BagUI>("UI/ui_bag");
        GameObject cell = new GameObject("cell");
        cell.transform.SetParent(prefab.transform);
        // The cell is an inactive template kept under the bag prefab, with the Image, Button and
        // BagUIItem parts a cell needs.
        cell.SetActive(false);
        cell.AddComponent<Image>();
        cell.AddComponent<Button>();
        prefab.bagUIItem = GearKit.Fill(cell.AddComponent<BagUIItem>());
        BagUI bag = null;
        // The callback hands over the opened instance, which is the one the tests then work on.
        UIManager.instance.OpenUI<BagUI>("UI/ui_bag", ui => bag = ui);
        RunUntil(() => bag != null && Ready(bag));
        return bag;
    }

    static bool Ready(BagUI bag)
    {
        // Ready needs both an interactable canvas group and at least one cell. Every tab change or
        // sort waits on it before reading cells.
        return bag.GetComponent<CanvasGroup>().interactable && bag.listBagUIItem.Count > 0;
    }

    static void WeaponTab(BagUI bag)
    {
        bag.OnClickWeaponBtn();
        RunUntil(() => Ready(bag));
    }

    [Fact]
    public void BagListsItemsWithTheirInfoAndOnlyUnequippedWeapons()
    {
        Player.AddItemCount(1, 4);
        Player.AddItemCount(701, 2);
        Weapon(1001, 1, 0);
        Weapon(2001, 3);
        BagUI bag = OpenBag();

        // Items 1 and 701 together fill six cells on the item tab.
        Assert.Equal(6, bag.listBagUIItem.Count);   // one cell per item row
        bag.listBagUIItem[0].OnItemClick();
        RunUntil(() => Top<WeaponItemInfoUI>() != null);
        WeaponItemInfoUI info = Top<WeaponItemInfoUI>();
        Assert.Equal("Iron Ore", info.textName.text);
        Assert.Equal("4", info.textCount.text);
        info.OnClickCloseBtn();

        WeaponTab(bag);
        // The weapon tab always shows bagSpaceMAX cells, filled or not.
        Assert.Equal(ZalvanoDefineScriptableObject.instance.bagSpaceMAX, bag.listBagUIItem.Count);
        Assert.Equal("LV 3", bag.listBagUIItem[0].textWeaponInfo.text);
        // Only the unequipped level 3 weapon gets a cell with weapon info; the Bronze Sword in
        // slot 0 is left out.
        Assert.False(bag.listBagUIItem[1].weaponInfo.activeSelf);
    }

    [Fact]
    public void BagUpdateOnTheItemTabKeepsItsItemCells()
    {
        Player.AddItemCount(1, 4);
        BagUI bag = OpenBag();
        DismantlingPrefab();
        WeaponData silver = TableManager.instance.GetLoadedTable<WeaponTable>("weapon").dicTableData[1002];

        // Dismantling from here while the item tab is showing makes the bag update in the
        // background.
        UIManager.instance.OpenUI<DismantlingUI>("UI/ui_dismantling", ui => ui.Setup(silver, new ZalvanoEquipData(1002, 2)));
        RunUntil(() => Object.FindObjectOfType<DismantlingUI>() != null && Object.FindObjectOfType<DismantlingUI>().btnConfirm.interactable);
        RunUntil(() => Ready(bag));

        Assert.Equal(6, bag.listBagUIItem.Count);   // one cell per item row, not the weapon cells
        // The update must keep the item tab's cells and cell size instead of switching to the
        // weapon layout.
        Assert.Equal(new Vector2(110, 110), bag.gridLayoutGroup.cellSize);
    }

    [Fact]
    public void ChosenSortAndStatLabelApplyAndAreSaved()
    {
        Weapon(2001, 1);   // star 3, ATK 45
        Weapon(1001, 3);   // star 1, ATK 30
        Weapon(2002, 2);   // star 2, ATK 32
        BagUI bag = OpenBag();
        WeaponTab(bag);

        bag.DropDownIndexChange(7);   // RARE_LOW: rarest last
        RunUntil(() => Ready(bag));
        // This switches the cell label from level to attack.
        bag.OnClickUpdateWeaponInfoBtn();

        Assert.Equal(new[] { "ATK 30", "ATK 32", "ATK 45" }, bag.listBagUIItem.Take(3).Select(c => c.textWeaponInfo.text));
        Assert.Equal(7, PlayerPrefs.GetInt("zalvano_bag_ui_sort_type"));
        // Both choices are stored in PlayerPrefs: sort index 7 and stat label type 1.
        Assert.Equal(1, PlayerPrefs.GetInt("zalvano_bag_ui_weapon_info_type"));
    }

    [Fact]
    public void ReopenedBagSelectsTheSavedSortSoLevelHighCanBePicked()
    {
        Weapon(2001, 3);   // star 3
        Weapon(1001, 1);   // star 1
        Weapon(2002, 2);   // star 2
        PlayerPrefs.SetInt("zalvano_bag_ui_sort_type", 7);   // RARE_LOW, chosen last time
        BagUI bag = OpenBag();
        // The listener is added by hand so that setting dropdown.value calls DropDownIndexChange.
        bag.dropdown.onValueChanged.AddListener(bag.DropDownIndexChange);   // as the prefab wires it
        WeaponTab(bag);
        // Opening the bag has applied the saved order, ascending rarity, which puts the star 1
        // weapon first and sorts the levels 1, 2, 3.
        Assert.Equal(new[] { "LV 1", "LV 2", "LV 3" }, bag.listBagUIItem.Take(3).Select(c => c.textWeaponInfo.text));

        // Unity fires onValueChanged only when the value differs. This works only because the
        // dropdown shows the saved 7 and not the default 0.
        bag.dropdown.value = 0;   // "Level High"
        RunUntil(() => Ready(bag));
        Assert.Equal(new[] { "LV 3", "LV 2", "LV 1" }, bag.listBagUIItem.Take(3).Select(c => c.textWeaponInfo.text));
        Assert.Equal(0, PlayerPrefs.GetInt("zalvano_bag_ui_sort_type"));
    }

    [Fact]
    public void LockedCellOffersBagSpaceRefusedWhenShortAndOnlyNoticeAtMax()
    {
        Player.Violet = 10;
        BagUI bag = OpenBag();
        WeaponTab(bag);

        // Cells below bagSpace are ordinary free cells, so clicking one opens no cost dialog.
        bag.listBagUIItem[Player.bagSpace - 1].OnItemClick();   // a free cell: nothing
        Engine.Run(() => false, 5);
        Assert.Null(Top<CommonCostInfoUI>());
        bag.listBagUIItem[Player.bagSpace].OnItemClick();       // the first locked cell
        RunUntil(() => Top<CommonCostInfoUI>() != null);
        // 10 Violet is not enough for more space, so Yes is off.
        Assert.False(Top<CommonCostInfoUI>().YesBtn.interactable);
        Top<CommonCostInfoUI>().OnClickNoBtn();

        Player.bagSpace = ZalvanoDefineScriptableObject.instance.bagSpaceMAX;
        bag.OnClickAddSpaceBtn();
        RunUntil(() => Top<CommonCostInfoUI>() != null);
        // At the maximum the dialog is only a notice: there is no No, and Yes leaves bagSpace
        // unchanged.
        Assert.False(Top<CommonCostInfoUI>().NoBtn.gameObject.activeSelf);
        Top<CommonCostInfoUI>().OnClickYesBtn();
        Engine.Run(() => false, 5);
        Assert.Equal(ZalvanoDefineScriptableObject.instance.bagSpaceMAX, Player.bagSpace);
    }

    [Fact]
    public void DismantlingFromTheBagRemovesTheWeaponAndReturnsSpAndItems()
    {
        ZalvanoEquipData bronze = Weapon(1001, 5);
        BagUI bag = OpenBag();
        WeaponPrefab();
        DismantlingPrefab();
        // This switches the bag into its dismantle mode, which changes what a weapon cell opens.
        bag.OnClickWeaponDestroyBtn();
        RunUntil(() => Ready(bag));

        bag.listBagUIItem[0].OnItemClick();
        // The wait needs the dismantling button shown, not just the weapon screen opened.
        RunUntil(() => Top<WeaponUI>() != null && Top<WeaponUI>().btnDismantling.activeSelf);
        Top<WeaponUI>().OnClickDismantlingBtn();
        RunUntil(() => Top<CommonInfoUI>() != null);
        // Dismantling asks for confirmation first, and the dismantling screen opens only after
        // Yes.
        Top<CommonInfoUI>().OnClickYesBtn();
        RunUntil(() => Object.FindObjectOfType<DismantlingUI>() != null && Object.FindObjectOfType<DismantlingUI>().btnConfirm.interactable);

        Assert.DoesNotContain(bronze, Player.ListEquipData);
        Assert.Equal(1800, Player.SP);                 // 60% of 200+400+600+800+1000
        Assert.Equal(2, Player.GetItemCount(1));       // drop group 6
        // Sorting by length puts "x1800" ahead of "x2", so the check does not depend on the order
        // of the units.
        Assert.Equal(new[] { "x1800", "x2" }, Object.FindObjectsOfType<DismantlingUiUnit>().Where(u => u.gameObject.activeInHierarchy).Select(u => u.textCount.text).OrderByDescending(t => t.Length));
    }

    [Fact]
    public void DismantlingRefundUnderAThousandSpIsDroppedAndEveryDropGroupPays()
    {
        GearKit.Menu();
        DismantlingPrefab();
        // The weapon is built on its own and never added to the player's list; Setup alone pays
        // out the refund.
        ZalvanoEquipData silver = new ZalvanoEquipData(1002, 2);   // 60% of 600 = 360; groups "6;7"
        WeaponData data = TableManager.instance.GetLoadedTable<WeaponTable>("weapon").dicTableData[1002];

        UIManager.instance.OpenUI<DismantlingUI>("UI/ui_dismantling", ui => ui.Setup(data, silver));
        RunUntil(() => Object.FindObjectOfType<DismantlingUI>() != null && Object.FindObjectOfType<DismantlingUI>().btnConfirm.interactable);

        // As the test name states, a refund of 360 SP, being under 1000, adds no SP at all.
        Assert.Equal(0, Player.SP);
        Assert.Equal(2, Player.GetItemCount(1));
        // Each group in "6;7" pays out: group 6 gives two of item 1 and group 7 gives one of item
        // 2.
        Assert.Equal(1, Player.GetItemCount(2));
    }
}
