/*
 * Shows the offline reward screen: the accumulated offline SP, and a line built from the partners'
 * total attack and the offline SP level that the offline_reward table gives for that total.
 * Pressing yes plays its own sound, sends the reward SP out in an event and closes the screen.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class OfflineRewardUI : ZalvanoUIBase {
    public Text textRewardSp;
    public Text textPartnerTotalAtk;

    private const string SOUNDFX_BTN_SOUND_YES = "lvup_general";

    private void Start() {
        textRewardSp.text = "X " + ZalvanoPlayerData.instance.TotalOfflineRewardSP;

        int partnerTotalAtk = GetPartnerTotalAtk();
        OfflineRewardTable offlineRewardTable = TableManager.instance.GetLoadedTable<OfflineRewardTable>("offline_reward");

        OfflineRewardData data = offlineRewardTable.GetOfflineRewardDataByPartnerTotalAtk(partnerTotalAtk);
        // With no matching table row, the level shows as 0.
        int offlineSpLv = 0;
        if (data != null) {
            offlineSpLv = data.offlineSpLv;
        }

        string format = LocalizationManager.instance.GetString("OFFLINEREWARDUI_PARTNER_TOTAL_ATK", true);
        // The localized format receives the level as its first argument and the total attack as
        // its second.
        textPartnerTotalAtk.text = string.Format(format, offlineSpLv, partnerTotalAtk);
    }

    /// <summary>
    /// Sums each owned partner's rank attack times its table atkmod and truncates, so contributions
    /// of 10 × 1.5 and 7.4 make 22.4, shown as 22. Every owned id must be in the partner table, or
    /// the dictionary lookup throws.
    /// </summary>
    private int GetPartnerTotalAtk() {
        Dictionary<int, PartnerData> dicPartnerTableData = TableManager.instance.GetLoadedTable<PartnerTable>("partner").dicTableData;
        PartnerRankupTable partnerRankupTable = TableManager.instance.GetLoadedTable<PartnerRankupTable>("partner_rankup");

        float totalAtk = 0;
        for (int i = 0; i < ZalvanoPlayerData.instance.ListPartnerData.Count; ++i) {
            ZalvanoPartnerData partnerData = ZalvanoPlayerData.instance.ListPartnerData[i];
            PartnerData partnerTableData = dicPartnerTableData[partnerData.id];
            totalAtk += partnerRankupTable.GetPartnerAtk(partnerData.rank, partnerTableData.star) * partnerTableData.atkmod;
        }

        return (int)totalAtk;
    }

    public void OnClickYesBtn() {
        SoundManager.instance.PlaySound(SOUNDFX_BTN_SOUND_YES);
        EventManager.instance.SendEvent(EventManager.EventID.BattleDropOutAdsSp, ZalvanoPlayerData.instance.GetOfflineRewardSp());
        // Calls the base close directly, so the override's click sound does not play over the yes
        // sound.
        base.OnClickCloseBtn();
    }

    public override void OnClickCloseBtn() {
        SoundManager.instance.PlaySound(SOUNDFX_BTN_SOUND_CLICK);
        base.OnClickCloseBtn();
    }
}
