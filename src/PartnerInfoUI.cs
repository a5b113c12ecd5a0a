using System.Collections.Generic;
using MovementEffects;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One partner's card: summon it with the rank-0 card cost, rank it up with the cost of its rank
/// (-1 meaning max rank) or make it the current partner. Summon and rank-up send
/// PartnerRankup(cardid), on which the partner list rebuilds itself.
/// </summary>
public class PartnerInfoUI : ZalvanoUIBase
{
    private const string PARTNERICON_UI = "PartnerIcon/pt_icon_ui";
    private const string SOUNDFX_PARTNER_RANKUP = "lvup_general";

    public Text textName;
    public Text textRank;
    public Text textCardCount;
    public Slider sliderCard;
    public Text textSkill1Name;
    public Text textSkill1Des;
    public Text textSkill2Name;
    public Text textSkill2Des;
    public Transform pt_parent;
    public Button btnSummon;
    public Button btnRankup;
    public Button btnSetCurrent;
    public GameObject imageCurrentPartner;

    private PartnerData tmpPartnerData;
    private PartnerItemUI tmpPartnerItemUI;
    private PartnerRankupTable partnerRankupTable;
    private GameObject tmpPartnerIcon;

    public void Setup(PartnerData partnerData, PartnerItemUI partnerItemUI)
    {
        tmpPartnerData = partnerData;
        tmpPartnerItemUI = partnerItemUI;
        partnerRankupTable = TableManager.instance.GetLoadedTable<PartnerRankupTable>("partner_rankup");

        textName.text = partnerData.name;
        textSkill1Name.text = partnerData.skill1name;
        textSkill1Des.text = partnerData.skill1des;
        textSkill2Name.text = partnerData.skill2name;
        textSkill2Des.text = partnerData.skill2des;

        ZalvanoPartnerData unlockPartnerData = ZalvanoPlayerData.instance.GetUnlockPartnerData(partnerData.cardid);
        Destroy(tmpPartnerIcon);
        LoadGameObject<PartnerIconUI>(PARTNERICON_UI, (icon) => {
            if (icon == null)
            {
                return;
            }
            tmpPartnerIcon = icon.gameObject;
            icon.transform.SetParent(pt_parent, false);
            icon.Setup(tmpPartnerData, null, unlockPartnerData == null);
        });

        UpdateState();

        // The summon tutorial waits for this window to be filled. It is told one frame later, as the
        // other screens do, because a cached prefab opens inside the tap the tutorial is waiting on.
        Timing.RunCoroutine(ReportLoadingComplete());
    }

    private IEnumerator<float> ReportLoadingComplete()
    {
        yield return Timing.WaitForOneFrame;
        TutorialManager.instance.TargetUIloadingComplete = true;
    }

    private void UpdateState()
    {
        int cardid = tmpPartnerData.cardid;
        ZalvanoPartnerData unlockPartnerData = ZalvanoPlayerData.instance.GetUnlockPartnerData(cardid);
        int rank = unlockPartnerData == null ? 0 : unlockPartnerData.rank;
        int rankupCardCount = partnerRankupTable.GetRankupCardCount(rank, tmpPartnerData.star);
        int itemCount = ZalvanoPlayerData.instance.GetItemCount(cardid);
        bool isCurrentPartner = ZalvanoPlayerData.instance.CurrentPartnerID == cardid;

        textRank.text = rank.ToString();
        if (rankupCardCount == -1)
        {
            textCardCount.text = "Max Rank";
            sliderCard.value = 1f;
        }
        else
        {
            textCardCount.text = $"{itemCount}/{rankupCardCount}";
            sliderCard.value = (float)itemCount / rankupCardCount;
        }

        btnSummon.gameObject.SetActive(unlockPartnerData == null);
        btnSummon.interactable = unlockPartnerData == null && rankupCardCount != -1 && itemCount >= rankupCardCount;
        btnRankup.gameObject.SetActive(unlockPartnerData != null);
        btnRankup.interactable = unlockPartnerData != null && rankupCardCount != -1 && itemCount >= rankupCardCount;
        btnSetCurrent.gameObject.SetActive(unlockPartnerData != null);
        btnSetCurrent.interactable = unlockPartnerData != null && !isCurrentPartner;
        imageCurrentPartner.SetActive(isCurrentPartner);
    }

    public void OnClickSummonBtn()
    {
        int cardid = tmpPartnerData.cardid;
        if (ZalvanoPlayerData.instance.GetUnlockPartnerData(cardid) != null)
        {
            return;
        }

        int rankupCardCount = partnerRankupTable.GetRankupCardCount(0, tmpPartnerData.star);
        if (rankupCardCount == -1 || ZalvanoPlayerData.instance.GetItemCount(cardid) < rankupCardCount)
        {
            return;
        }

        SoundManager.instance.PlaySound(SOUNDFX_PARTNER_RANKUP);
        ZalvanoPlayerData.instance.AddItemCount(cardid, -rankupCardCount);
        ZalvanoPlayerData.instance.UnlockPartner(cardid);
        TipManager.instance.SaveHomeSettingTarget(cardid);

        // A summoned partner starts at rank 1, which unlocks its first skill when it needs no
        // higher rank.
        if (tmpPartnerData.skill1getrank <= 1)
        {
            OpenSkillUnlockUI(true);
        }
        SendRankup();
    }

    public void OnClickRankupBtn()
    {
        ZalvanoPartnerData unlockPartnerData = ZalvanoPlayerData.instance.GetUnlockPartnerData(tmpPartnerData.cardid);
        if (unlockPartnerData == null)
        {
            return;
        }

        int rankupCardCount = partnerRankupTable.GetRankupCardCount(unlockPartnerData.rank, tmpPartnerData.star);
        if (rankupCardCount == -1 || ZalvanoPlayerData.instance.GetItemCount(tmpPartnerData.cardid) < rankupCardCount)
        {
            return;
        }

        SoundManager.instance.PlaySound(SOUNDFX_PARTNER_RANKUP);
        ZalvanoPlayerData.instance.AddItemCount(tmpPartnerData.cardid, -rankupCardCount);
        unlockPartnerData.rank++;

        // Each skill is announced on the rank that unlocks it.
        if (unlockPartnerData.rank == tmpPartnerData.skill1getrank)
        {
            OpenSkillUnlockUI(true);
        }
        if (unlockPartnerData.rank == tmpPartnerData.skill2getrank)
        {
            OpenSkillUnlockUI(false);
        }
        SendRankup();
    }

    public void OnClickSetCurrentBtn()
    {
        int cardid = tmpPartnerData.cardid;
        if (ZalvanoPlayerData.instance.GetUnlockPartnerData(cardid) == null || ZalvanoPlayerData.instance.CurrentPartnerID == cardid)
        {
            return;
        }

        ZalvanoPlayerData.instance.CurrentPartnerID = cardid;
        ZalvanoAnalyticsManager.LogSetPartner(cardid.ToString());

        // The partner list closes itself on SetCurrentPartner, so this window closes with it.
        OnClickCloseBtn();
        EventManager.instance.SendEvent(EventManager.EventID.SetCurrentPartner);
        EventManager.instance.SendEvent(EventManager.EventID.UpdatePartnerSkillBuff);
    }

    private void SendRankup()
    {
        // The partner list rebuilds its items on PartnerRankup, destroying the one that holds the
        // shared highlight, so the highlight goes back to the list first.
        ReleaseHighlight();

        EventManager.instance.SendEvent(EventManager.EventID.PartnerRankup, tmpPartnerData.cardid);
        EventManager.instance.SendEvent(EventManager.EventID.UpdatePartnerSkillBuff);
        TipManager.instance.CheckPartnerCardState();

        UpdateState();
    }

    private void OpenSkillUnlockUI(bool isFirstSkill)
    {
        PartnerData partnerData = tmpPartnerData;
        UIManager.instance.OpenUI<SkillUnlockUI>("UI/ui_skillunlock", delegate (SkillUnlockUI ui)
        {
            ui.Setup(partnerData, isFirstSkill);
        }, UIManager.TransferEffect.NONE);
    }

    private void ReleaseHighlight()
    {
        if (tmpPartnerItemUI != null)
        {
            tmpPartnerItemUI.SetHighlightFrame(false);
            tmpPartnerItemUI = null;
        }
    }

    public override void OnClickCloseBtn()
    {
        SoundManager.instance.PlaySound(SOUNDFX_BTN_SOUND_CLICK);
        ReleaseHighlight();
        base.OnClickCloseBtn();
    }

    /// <summary>
    /// Also covers the back key, which closes the window without OnClickCloseBtn.
    /// </summary>
    protected override void OnDestroy()
    {
        base.OnDestroy();
        ReleaseHighlight();
    }
}
