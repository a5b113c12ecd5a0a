/*
 * Shows what dismantling a weapon returns, and credits it to the player at the same time. Setup
 * stores the weapon's table row and owned data, then runs StartSetUI. StartSetUI refunds part of
 * the skill points spent on the weapon's levels and adds each item from the weapon's undo drop
 * groups. It builds one unit per reward under content and enables Confirm only after everything
 * has been credited.
 */
using System.Collections.Generic;
using UnityEngine;
using MovementEffects;
using UnityEngine.UI;

public class DismantlingUI :  ZalvanoUIBase
{
	public const string PATH_ASSET = "UI/ui_dismantling";
	public DismantlingUiUnit unit;
    public Transform content;
    public Button btnConfirm;
    WeaponData weaponData;
    ZalvanoEquipData zalvanoEquipData;

    public void Setup(WeaponData p_weaponData, ZalvanoEquipData p_zalvanoEquipData)
	{        
        weaponData = p_weaponData;
        zalvanoEquipData = p_zalvanoEquipData;

        Timing.RunCoroutine(StartSetUI());
    }

    private IEnumerator<float> StartSetUI() {
        DropgroupTable dropgroupTable = TableManager.instance.GetLoadedTable<DropgroupTable>("dropgroup");
        ItemTable itemTable = TableManager.instance.GetLoadedTable<ItemTable>("item");
        WeaponStatTable weaponStatTable = TableManager.instance.GetLoadedTable<WeaponStatTable>("weapon_stat");

        int i;
        int addSp = 0;

        // Sums the sp column of weapon_stat for levels 1 up to the weapon's level. Level 0 leaves
        // the sum at 0.
        for (i = 1; i <= zalvanoEquipData.level; i++)
        {
            addSp += weaponStatTable.dicTableData[i].sp;
        }

        // Keeps 60 percent, truncated. For example, 2050 becomes 1230.
        addSp = (int)(addSp * 0.6f);
        // A refund under 1000 is neither credited nor shown.
        if(addSp >= 1000) {
            ZalvanoPlayerData.instance.SP += addSp;

            DismantlingUiUnit unitInstance = Instantiate(unit);
            // The SP unit takes suffix "00", and item units take "01", "02" and so on in drop
            // group order.
            unitInstance.name = unit.name + "00";
            unitInstance.gameObject.SetActive(true);
            unitInstance.transform.SetParent(content, false);
            unitInstance.SetupSp(addSp);
                    
            EventManager.instance.SendEvent(EventManager.EventID.MenuUiUpdateSp);
            TipManager.instance.CheckCharacterLvTip();
        }

        for (i = 0; i < weaponData.undoDropGroupId.Count; i++) {
            DismantlingUiUnit unitInstance = Instantiate(unit);                                    
            DropgroupData dropgroupData = dropgroupTable.GetDropgroupData(weaponData.undoDropGroupId[i]);
            ItemData itemData = itemTable.dicTableData[dropgroupData.itemId];

            unitInstance.name = unit.name + (i + 1).ToString("00");
            unitInstance.gameObject.SetActive(true);
            unitInstance.transform.SetParent(content, false);
            unitInstance.Setup(itemData, dropgroupData.count);

            // Items are credited as each unit is built, before UpdateBag tells other views to
            // refresh.
            ZalvanoPlayerData.instance.AddItemCount(dropgroupData.itemId, dropgroupData.count);            
        }
        EventManager.instance.SendEvent(EventManager.EventID.UpdateBag);
        btnConfirm.interactable = true;


        yield return Timing.WaitForOneFrame;        
    }

    public override void OnClickCloseBtn()
    {
        SoundManager.instance.PlaySound(SOUNDFX_BTN_SOUND_CLICK);

        base.OnClickCloseBtn();
    }

}
