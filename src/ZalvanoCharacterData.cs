/*
 * Holds one character's level, experience, equipment and skill rune slots. Equipment is kept as
 * five sets of five uids, with CurrentEquipListIndex choosing the active set. The lookups resolve
 * uids against ZalvanoPlayerData's equipment list, and the setters rewrite uids in the active set
 * only.
 */
using System.Collections.Generic;

public class ZalvanoCharacterData
{
    public const int MAX_EQUIP_SET = 5;
    public const int MAX_EQUIP_SOLT = 5;
    public const int MAX_SKILL_SOLT = 4;

    public int Level = 1;
    public int Exp = 0;

    public int CurrentEquipListIndex = 0;
    /// <summary>
    /// Every slot starts at 0, the value SetEquip writes when it clears a slot.
    /// </summary>
    public long[][] equipListSet = {
                                    new long[MAX_EQUIP_SOLT],
                                    new long[MAX_EQUIP_SOLT],
                                    new long[MAX_EQUIP_SOLT],
                                    new long[MAX_EQUIP_SOLT],
                                    new long[MAX_EQUIP_SOLT],
    };
    public long[] CurrentEquipList
    {
        get
        {
            // Returns the stored array itself, so writes through this property change the active
            // set; an index outside 0 to 4 throws.
            return equipListSet[CurrentEquipListIndex];
        }
    }

    public int[] CurrentSkillRuneList = new int[MAX_SKILL_SOLT];
    public int[] CurrentSkillRuneUnlockList = new int[MAX_SKILL_SOLT];

    /// <summary>
    /// Always returns exactly MAX_EQUIP_SOLT entries, in slot order. A uid with no match in the
    /// player's equipment yields a blank ZalvanoEquipData, so the list index always matches the slot
    /// index.
    /// </summary>
    public List<ZalvanoEquipData> GetEquipDataList()
    {
        List<ZalvanoEquipData> equipList = new List<ZalvanoEquipData>();
        for (int i = 0; i < CurrentEquipList.Length; ++i)
        {
            long uid = CurrentEquipList[i];

            ZalvanoEquipData equip = ZalvanoPlayerData.instance.ListEquipData.Find(equipData => equipData.uid == uid);

            if (equip != null)
            {
                equipList.Add(equip);
            }
            else
            {
                equipList.Add(new ZalvanoEquipData());
            }
        }

        return equipList;
    }

    /// <summary>
    /// Flattens all five sets in set order, padding unmatched uids with blank entries, so set i
    /// slot j lands at index i * 5 + j; set 2 slot 3, for example, is at 13.
    /// </summary>
    public List<ZalvanoEquipData> GetAllSetEquipDataList()
    {
        List<ZalvanoEquipData> equipList = new List<ZalvanoEquipData>();

        for (int i = 0; i < equipListSet.Length; ++i)
        {
            for (int j = 0; j < equipListSet[i].Length; ++j)
            {
                long uid = equipListSet[i][j];
                ZalvanoEquipData equip = ZalvanoPlayerData.instance.ListEquipData.Find(equipData => equipData.uid == uid);

                if (equip != null)
                {
                    equipList.Add(equip);
                }
                else
                {
                    equipList.Add(new ZalvanoEquipData());
                }
            }
        }

        return equipList;
    }

    public ZalvanoEquipData GetEquipData(int index)
    {
        // An index outside 0 to 4 returns null rather than throwing; a valid index rebuilds the
        // whole list to pick one entry.
        if (index >= 0 && index < MAX_EQUIP_SOLT) // 0~4
        {
            return GetEquipDataList()[index];
        }
        return null;
    }

    public void SetEquip(int slot, long uid)
    {
        //if new equiping weapon is already equiping at anotehr slot, clear the original slot to no equiping
        int equippedSlot = System.Array.FindIndex(CurrentEquipList, x => x == uid);
        // Clearing the other slot keeps the uid from sitting in two slots: equipping uid 9 into
        // slot 1 while it is in slot 3 leaves slot 3 at 0.
        if (equippedSlot != -1)
        {
            CurrentEquipList[equippedSlot] = 0;
        }
        CurrentEquipList[slot] = uid;
    }

    public void SwitchEquip(int oldslot, int slot, long uid)
    {
        // The uid previously in oldslot moves to slot and the given uid takes oldslot; whatever
        // slot held before is overwritten.
        long oldSlotUid = CurrentEquipList[oldslot];
        CurrentEquipList[oldslot] = uid;
        CurrentEquipList[slot] = oldSlotUid;
    }
}
