/*
 * Runs the reward pop-up that offers a skill-point bonus for watching an ad. Start sets the base
 * reward from the current character's level, and each button leads to ShowRewardSpUI. The Yes path
 * either grants the bonus directly or opens a connecting screen and shows the ad, and OnAdsFinish
 * handles the result. isGetReward lets only the first Yes or No press act. The amount finally sent
 * on close is whatever adsRewardSp holds after ShowRewardSpUI.
 */
using MovementEffects;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class AdsUI : ZalvanoUIBase
{
    public Text textRewardSp;
    public Text textYesBtn;
    public GameObject uiRewardSp;
    public Text textGetSp;

    /// <summary>
    /// Connecting screen opened while the ad loads; it is null when none is open.
    /// </summary>
    private InterConectUI interConectUI;

    /// <summary>
    /// Base reward, multiplied in place by 5 when the ad succeeds.
    /// </summary>
    private int adsRewardSp;
    private bool isGetReward;
    private CoroutineHandle coroutineHandleCloseImageConnecting;

    private const string SOUNDFX_BTN_SOUND_GET_SP_OK = "lvup_general";

    void Start()
    {
        CharacterTable characterTable = TableManager.instance.GetLoadedTable<CharacterTable>("character");
        ZalvanoCharacterData zalvanoCharacterData = ZalvanoPlayerData.instance.GetCurrentCharacterData();
        CharacterData characterData = characterTable.GetCharacterData(ZalvanoPlayerData.instance.CurrentCharacterID, zalvanoCharacterData.Level);
        // Level squared times 30, never under 3000. For example, level 5 gives 750, so 3000 is
        // used, and level 20 gives 12000.
        adsRewardSp = Mathf.Max(zalvanoCharacterData.Level * zalvanoCharacterData.Level * 30, 3000);

        textRewardSp.text = "X " + adsRewardSp;
        
        if (ZalvanoPlayerData.instance.CanSkipAd) {
            textYesBtn.text = LocalizationManager.instance.GetString("ADSUI_GET_REWARD", false);
        } else {
            textYesBtn.text = LocalizationManager.instance.GetString("ADSUI_WATCH", true);
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        Timing.KillCoroutines(coroutineHandleCloseImageConnecting);
    }

    public void OnClickYesBtn()
    {
        SoundManager.instance.PlaySound(SOUNDFX_BTN_SOUND_CLICK);

        if (isGetReward)
        {
            return;
        }

        // The flag is set before the ad starts, so repeated taps while it loads are ignored.
        isGetReward = true;

        if(ZalvanoPlayerData.instance.CanSkipAd) {
            OnAdsFinish(true);
        } else {
            // The 10-second close timer and the ad request both start only once the connecting
            // screen has opened.
            UIManager.instance.OpenUI<InterConectUI>("UI/ui_inter_conect", delegate (InterConectUI ui)
            {
                interConectUI = ui;
                coroutineHandleCloseImageConnecting = Timing.RunCoroutine(StartCloseImageConnecting());
    
                AdsManager.instance.ShowAd(OnAdsFinish);
            },
            UIManager.TransferEffect.FADE);
        }
    }

    public void OnClickNoBtn()
    {
        SoundManager.instance.PlaySound(SOUNDFX_BTN_SOUND_CLICK);

        if (isGetReward)
        {
            return;
        }

        isGetReward = true;
        ShowRewardSpUI(false);
    }

    public override void OnClickCloseBtn()
    {
        SoundManager.instance.PlaySound(SOUNDFX_BTN_SOUND_GET_SP_OK);
        
        EventManager.instance.SendEvent(EventManager.EventID.StartCountdownAdsChest);
        // Sends the final amount, so a successful ad sends five times the base, for example 15000
        // instead of 3000.
        EventManager.instance.SendEvent(EventManager.EventID.BattleDropOutAdsSp, adsRewardSp);
        base.OnClickCloseBtn();
    }

    private void OnAdsFinish(bool isSuccess)
    {
        Debug.Log("OnAdsFinish: isSuccess=" + isSuccess);
        // Stops the 10-second timer so it cannot close a connecting screen after the result has
        // arrived.
        Timing.KillCoroutines(coroutineHandleCloseImageConnecting);
        
        CloseInterConectUI();

        // After ads finish
        ShowRewardSpUI(isSuccess);
    }

    private void ShowRewardSpUI(bool isAdsSuccess)
    {
        if (isAdsSuccess)
        {
            // Changes the field itself, so the close event and the on-screen text both show the
            // multiplied value.
            adsRewardSp *= 5;
            ZalvanoAnalyticsManager.LogAdsReward("sp5x", adsRewardSp);
        }
        else {
            ZalvanoAnalyticsManager.LogAdsReward("sp1x", adsRewardSp);
        }

        textGetSp.text = "X " + adsRewardSp;
        uiRewardSp.SetActive(true);
    }

    private IEnumerator<float> StartCloseImageConnecting()
    {
        // The connecting screen is closed after 10 seconds even if the ad never reports back.
        yield return Timing.WaitForSeconds(10.0f);
        CloseInterConectUI();
    }

    private void CloseInterConectUI()
    {
        if (interConectUI != null) {
            interConectUI.OnClickCloseBtn();
            // Clearing the field keeps the timer and OnAdsFinish from closing the same screen
            // twice.
            interConectUI = null;
        }        
    }
}
