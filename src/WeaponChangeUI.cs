/*
 * Builds the list for choosing the weapon in one equipment slot and feeds it to an infinite
 * scroll. Setup registers for weapon-change events, records the slot and restarts SetupScrollItem.
 * SetupScrollItem sorts a copy of the owned weapons by attack, puts the slot's current weapon
 * first and marks each other weapon as free or as equipped in another slot. The item controller
 * reads the entries through GetWeaponChangeUnitData. A weapon change closes the screen, and
 * disabling it unregisters the event and stops the build.
 */
using MovementEffects;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class WeaponChangeUI : ZalvanoInfiniteScroll
{
    /// <summary>
    /// Row data in display order. Type 0 is the slot's current weapon, type 1 is a free weapon, and
    /// type 2 is a weapon equipped in another slot.
    /// </summary>
    private List<WeaponChangeUnitData> WeaponChangeUnitDataList = new List<WeaponChangeUnitData>();
    Dictionary<int, WeaponData> weaponTable;
    Dictionary<int, WeaponStatData> weaponStatTable;
    int currentSlotIndex;
    public WeaponChangeUIItemController weaponChangeUIItemController;
    CoroutineHandle coroutineStartSetupScrollItem;

    private void OnDisable()
    {
        EventManager.instance.UnRegisterEvent(EventManager.EventID.ChangeWeapon, OnEventChangeWeapon);

        Timing.KillCoroutines(coroutineStartSetupScrollItem);
    }

    public void Setup(int slotIndex)
    {
        EventManager.instance.RegisterEvent(EventManager.EventID.ChangeWeapon, OnEventChangeWeapon);
        currentSlotIndex = slotIndex;

        // Stops an earlier build so two runs never add to the list at once.
        if (coroutineStartSetupScrollItem.IsValid)
        {
            Timing.KillCoroutines(coroutineStartSetupScrollItem);
        }

        coroutineStartSetupScrollItem = Timing.RunCoroutine(SetupScrollItem());
    }

    private IEnumerator<float> SetupScrollItem()
    {
        weaponTable = TableManager.instance.GetLoadedTable<WeaponTable>("weapon").dicTableData;
        weaponStatTable = TableManager.instance.GetLoadedTable<WeaponStatTable>("weapon_stat").dicTableData;
        WeaponChangeUnitDataList.Clear();

        // 정렬된 상태로 사용하기 위해서 복사해와서 정렬해서 사용
        List<ZalvanoEquipData> listEquipData = new List<ZalvanoEquipData>(ZalvanoPlayerData.instance.ListEquipData);
        listEquipData.Sort((x, y) => {
            // Attack is (stat atk for the level plus bonusAtk) times atkMod, truncated. For
            // example, (100 + 20) times 1.5 gives 180. y is compared to x, so the list runs from
            // strongest to weakest.
            int yAtk = (int)((weaponStatTable[y.level].atk + weaponTable[y.id].bonusAtk) * weaponTable[y.id].atkMod);
            int xAtk = (int)((weaponStatTable[x.level].atk + weaponTable[x.id].bonusAtk) * weaponTable[x.id].atkMod);
            return yAtk.CompareTo(xAtk);
        });

        long[] currentEquipList = ZalvanoPlayerData.instance.GetCurrentCharacterData().CurrentEquipList;
        long currentUid = currentEquipList[currentSlotIndex];
        int currentWeaponAtk = 0;
        // A uid of 0 means the slot is empty, so no current entry is added and every row compares
        // against 0 attack.
        if (currentUid != 0)
        {
            // 장비함에서 현재 선택된 무기를 목록에서 뺀다
            ZalvanoEquipData currentEquipData = listEquipData.Find(x => x.uid == currentUid);
            currentWeaponAtk = (int)((weaponStatTable[currentEquipData.level].atk + weaponTable[currentEquipData.id].bonusAtk) * weaponTable[currentEquipData.id].atkMod);

            // 첫번째 아이템으로 생성한다. 현재 무기는 자기자신만 현재 무기로 지정한다.
            SetItemObj(currentEquipData, currentSlotIndex, currentWeaponAtk, 0);
            listEquipData.Remove(currentEquipData);
        }

        for (int i = 0; i < listEquipData.Count; i++)
        {
            ZalvanoEquipData equipData = listEquipData[i];
            // 다른 슬롯에 장착된 장비라면 장착된 슬롯임을 표시한다
            if (currentEquipList.Contains(equipData.uid))
            {
                // The scan stops at the first slot holding this uid, and its index is the slot the
                // row reports.
                int equippedSlotIndex = 0;
                for (int j = 0; j < currentEquipList.Length; j++)
                {
                    long uid = currentEquipList[j];
                    if (uid == equipData.uid)
                    {
                        break;
                    }
                    equippedSlotIndex++;
                }
                SetItemObj(equipData, equippedSlotIndex, currentWeaponAtk, 2);
            }
            else
            {
                // Free weapons carry the slot being edited, so choosing one targets that slot.
                SetItemObj(equipData, currentSlotIndex, currentWeaponAtk, 1);
            }
        }

        weaponChangeUIItemController.weaponChangeUI = this;
        // The controller must have its owner and row count before the base Setup builds the scroll
        // items.
        weaponChangeUIItemController.max = WeaponChangeUnitDataList.Count;

        Setup();

        yield return Timing.WaitForOneFrame;

        // Set one frame after the scroll is built, to signal that this screen is ready for the
        // tutorial.
        TutorialManager.instance.TargetUIloadingComplete = true;
    }

    private void SetItemObj(ZalvanoEquipData equipData, int slotIndex, int currentWeaponAtk, int type)
    {
        WeaponChangeUnitData data = new WeaponChangeUnitData();
        data.zalvanoEquipData = equipData;
        data.slotIIndex = slotIndex;
        data.currentSlotIndex = currentSlotIndex;
        data.currentWeaponAtk = currentWeaponAtk;
        data.type = type;

        WeaponChangeUnitDataList.Add(data);
    }

    public WeaponChangeUnitData GetWeaponChangeUnitData(int idx) {
        return this.WeaponChangeUnitDataList[idx];
    }

    private void OnEventChangeWeapon(params object[] args)
    {
        // Any weapon change, made here or elsewhere, closes this screen with a fade.
        UIManager.instance.CloseUI(gameObject, null, UIManager.TransferEffect.FADE);
    }

    public override void OnClickCloseBtn()
    {
        SoundManager.instance.PlaySound(SOUNDFX_BTN_SOUND_CLICK);

        base.OnClickCloseBtn();
    }

    public void OnClickBgCloseBtn()
    {
        // Background taps are ignored during a tutorial, but the close button still works.
        if (TutorialManager.instance.IsDoingTutorial()) return;        

        SoundManager.instance.PlaySound(SOUNDFX_BTN_SOUND_CLICK);

        base.OnClickCloseBtn();
    }
}
