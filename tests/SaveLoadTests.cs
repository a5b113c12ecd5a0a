/*
 * Checks the player save rules: a new player gets a save file, and a save followed by a load
 * builds a new instance with the same progress. An empty file falls back to the PlayerPrefs copy,
 * or else to a new player, and an unparsable file or a different version resets the data.
 * LoadFromPlayerPrefs replaces ZalvanoPlayerData.instance, so a reference taken before a load
 * still points at the old object. The later tests cover item counts, partners, cleared-map bits,
 * bag fullness, weapon uids and equip slots.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Job 3: the player save file, its PlayerPrefs backup, and the rules of the data it holds.</summary>
public class SaveLoadTests : GameTest
{
    /// <summary>
    /// The tests read and write this path directly to empty or corrupt the file between saves and
    /// loads.
    /// </summary>
    static readonly string SaveFile = ZalvanoPlayerData.PATH_SAVEFILE;

    /// <summary>Adds a weapon as drops and purchases do and returns its uid.</summary>
    static long AddWeapon(ZalvanoPlayerData data, int id)
    {
        data.AddWeapon(id);
        // Relies on AddWeapon appending the new entry at the end of ListEquipData, so the last
        // element's uid belongs to the weapon just added.
        return data.ListEquipData[data.ListEquipData.Count - 1].uid;
    }

    [Fact]
    public void NewPlayerGetsAFileAndARoundTripKeepsProgress()
    {
        // With no save yet, loading makes a new player and writes the file, so SP starts at 0 and
        // there is no equipment.
        ZalvanoPlayerData.LoadFromPlayerPrefs();
        Assert.True(File.Exists(SaveFile));
        ZalvanoPlayerData data = ZalvanoPlayerData.instance;
        Assert.Equal(0L, (long)data.SP);
        Assert.Empty(data.ListEquipData);

        data.SP = 1234;
        data.Violet = 56;
        data.LastAdsRewardTime = 99;
        data.IsRewardFBLogin = true;
        data.AddItemCount(701, 3);
        long uid = AddWeapon(data, 1001);
        // Puts the new weapon's uid in slot 2 of chara1's current set; it must survive the reload
        // for the equip assertion at the end.
        data.GetCharacterData(CharacterID.chara1).SetEquip(2, uid);
        data.UnlockPartner(702);
        ZalvanoPlayerData.SaveToPlayerPrefs();
        // The asserts below run on the object this load builds, so they check what was stored
        // rather than what stayed in memory.
        ZalvanoPlayerData.LoadFromPlayerPrefs();

        ZalvanoPlayerData loaded = ZalvanoPlayerData.instance;
        Assert.NotSame(data, loaded);
        Assert.Equal(1234L, (long)loaded.SP);
        Assert.Equal(56L, (long)loaded.Violet);
        Assert.Equal(99L, (long)loaded.LastAdsRewardTime);
        Assert.True(loaded.IsRewardFBLogin);
        Assert.Equal(3, loaded.GetItemCount(701));
        Assert.Equal(1001, loaded.ListEquipData[0].id);
        Assert.Equal(uid, loaded.GetCharacterData(CharacterID.chara1).CurrentEquipList[2]);
        // Six character entries come back even though only chara1 was touched, and the unlocked
        // partner reads rank 1.
        Assert.Equal(6, loaded.DicCharacterData.Count);
        Assert.Equal(1, loaded.GetUnlockPartnerData(702).rank);
    }

    [Fact]
    public void EmptySaveFileFallsBackToThePlayerPrefsCopyElseANewPlayer()
    {
        ZalvanoPlayerData data = ZalvanoPlayerData.instance;
        data.SP = 500;
        // SaveToPlayerPrefs(true) also keeps the PlayerPrefs copy at SP 500. The empty-file load
        // below returns 500, not 9, so the plain save at SP 9 did not replace that copy.
        ZalvanoPlayerData.SaveToPlayerPrefs(true);
        data.SP = 9;
        ZalvanoPlayerData.SaveToPlayerPrefs();

        File.WriteAllText(SaveFile, "");
        ZalvanoPlayerData.LoadFromPlayerPrefs();
        Assert.Equal(500L, (long)ZalvanoPlayerData.instance.SP);

        // With both the copy and the file gone, the load falls back to a new player at SP 0 and
        // writes a non-empty file again.
        PlayerPrefs.DeleteAll();
        File.WriteAllText(SaveFile, "");
        ZalvanoPlayerData.LoadFromPlayerPrefs();
        Assert.Equal(0L, (long)ZalvanoPlayerData.instance.SP);
        Assert.NotEqual("", File.ReadAllText(SaveFile));
    }

    [Fact]
    public void UnparsableFileOrOtherVersionResets()
    {
        ZalvanoPlayerData data = ZalvanoPlayerData.instance;
        data.SP = 500;
        data.AddItemCount(1, 2);
        // Saves with a version one above SAVEDATA_VERSION. The load treats it as foreign: it
        // resets to a new player at the current version and deletes the ZalvanoPlayerDataKey copy.
        data.version = ZalvanoPlayerData.SAVEDATA_VERSION + 1;
        ZalvanoPlayerData.SaveToPlayerPrefs(true);
        ZalvanoPlayerData.LoadFromPlayerPrefs();
        Assert.Equal(ZalvanoPlayerData.SAVEDATA_VERSION, ZalvanoPlayerData.instance.version);
        Assert.Equal(0L, (long)ZalvanoPlayerData.instance.SP);
        Assert.Equal(0, ZalvanoPlayerData.instance.GetItemCount(1));
        Assert.False(PlayerPrefs.HasKey("ZalvanoPlayerDataKey"));

        ZalvanoPlayerData.instance.SP = 7;
        ZalvanoPlayerData.SaveToPlayerPrefs();
        // A truncated JSON object cannot be parsed, and the load resets SP to 0 rather than
        // keeping the 7 saved just before.
        File.WriteAllText(SaveFile, "{\"SP\":");
        ZalvanoPlayerData.LoadFromPlayerPrefs();
        Assert.Equal(0L, (long)ZalvanoPlayerData.instance.SP);
    }

    [Fact]
    public void SaveDataAndQuitAppliesTheGivenSaveAndQuits()
    {
        ZalvanoPlayerData.instance.SP = 777;
        // The returned string is the save text at SP 777. SaveDataAndQuit applies it over the
        // later save at SP 1, asks to quit, and stores it, so a reload still reads 777.
        string restored = ZalvanoPlayerData.SaveToPlayerPrefs();
        ZalvanoPlayerData.instance.SP = 1;
        ZalvanoPlayerData.SaveToPlayerPrefs();

        ZalvanoPlayerData.SaveDataAndQuit(restored);

        Assert.Equal(777L, (long)ZalvanoPlayerData.instance.SP);
        Assert.True(Engine.quitRequested);
        ZalvanoPlayerData.LoadFromPlayerPrefs();
        Assert.Equal(777L, (long)ZalvanoPlayerData.instance.SP);
    }

    [Fact]
    public void ItemCountsPartnersAndClearedMaps()
    {
        ZalvanoPlayerData data = ZalvanoPlayerData.instance;
        // Counts add up, so 3 and then -1 gives 2. Taking 5 from 2 removes the entry, -1 on a
        // missing id adds nothing, and id -1 is refused, so the dictionary ends up empty.
        data.AddItemCount(1, 3);
        data.AddItemCount(1, -1);
        Assert.Equal(2, data.GetItemCount(1));
        data.AddItemCount(1, -5);
        data.AddItemCount(2, -1);
        data.AddItemCount(-1, 4);
        Assert.Empty(data.DicItemData);

        // Unlocking a partner that is already owned keeps rank 3 and a single entry; a partner
        // never unlocked reads back null.
        data.UnlockPartner(701);
        data.GetUnlockPartnerData(701).rank = 3;
        data.UnlockPartner(701);
        Assert.Single(data.ListPartnerData);
        Assert.Equal(3, data.GetUnlockPartnerData(701).rank);
        Assert.Null(data.GetUnlockPartnerData(702));

        // ClearMap is a bit set: map 3 sets bit value 8 and map 0 sets 1, so 8 | 1 = 9. Clearing
        // map 3 again changes nothing.
        data.SaveClearMap(3);
        data.SaveClearMap(0);
        data.SaveClearMap(3);
        Assert.Equal(9L, data.ClearMap);
    }

    [Fact]
    public void BagIsFullOnlyWithUnequippedWeaponsAtSpaceBelowTheMaximum()
    {
        ZalvanoPlayerData data = ZalvanoPlayerData.instance;
        // With space 3, three unequipped weapons fill the bag. Putting one into set 4, slot 0
        // leaves 2 unequipped, so no more space is needed.
        data.bagSpace = 3;
        long first = AddWeapon(data, 1001);
        AddWeapon(data, 1002);
        AddWeapon(data, 2001);
        Assert.True(data.IsNeedAddBagSpace());

        data.GetCurrentCharacterData().equipListSet[4][0] = first;
        Assert.False(data.IsNeedAddBagSpace());

        // A fourth weapon brings the unequipped count back to 3, but with bagSpace at bagSpaceMAX
        // the bag cannot grow, so the result stays false.
        AddWeapon(data, 2002);
        data.bagSpace = ZalvanoDefineScriptableObject.instance.bagSpaceMAX;
        Assert.False(data.IsNeedAddBagSpace());
    }

    /// <summary>Weapons added in one loop, as several drops in one frame, each get their own uid.</summary>
    [Fact]
    public void WeaponsAddedTogetherGetDistinctUids()
    {
        ZalvanoPlayerData data = ZalvanoPlayerData.instance;
        // Adds 100 weapons with no frame between them; the distinct count must equal the number
        // added.
        for (int i = 0; i < 100; i++)
            data.AddWeapon(1001);
        Assert.Equal(100, data.ListEquipData.Select(x => x.uid).Distinct().Count());
    }

    [Fact]
    public void EquipMovesAWeaponOutOfItsOldSlotAndSwitchSwaps()
    {
        ZalvanoCharacterData character = ZalvanoPlayerData.instance.GetCurrentCharacterData();
        // Equipping 11 in slot 1 takes it out of slot 0 and replaces 22, giving { 0, 11, 0, 0, 0
        // }.
        character.SetEquip(0, 11);
        character.SetEquip(1, 22);
        character.SetEquip(1, 11);
        Assert.Equal(new long[] { 0, 11, 0, 0, 0 }, character.CurrentEquipList);

        character.SetEquip(0, 33);
        // After the switch, 11 and 33 have traded slots 0 and 1.
        character.SwitchEquip(0, 1, 11);
        Assert.Equal(new long[] { 11, 33, 0, 0, 0 }, character.CurrentEquipList);

        // CurrentEquipList follows CurrentEquipListIndex; set 1 was never touched, so every slot
        // in it reads 0.
        character.CurrentEquipListIndex = 1;
        Assert.All(character.CurrentEquipList, uid => Assert.Equal(0L, uid));
    }
}
