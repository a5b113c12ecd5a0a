using UnityEngine;

/// <summary>
/// Red or green badge on a menu button. It follows the tip events that TipManager sends for its
/// location as (TipLocation, TipType, bool show). The colour shown last replaces the other (which
/// is why TipManager sends green again after clearing red), and TipType.none clears both.
/// Listeners live from Awake to OnDestroy, so a badge keeps its state while its panel is closed.
/// </summary>
public class MenuUITip : MonoBehaviour
{
    public TipManager.TipLocation tipLocation;
    public GameObject imageTip_green;
    public GameObject imageTip_red;

    private bool showGreen;
    private bool showRed;

    private void Awake()
    {
        EventManager.instance.RegisterEvent(EventManager.EventID.TipCharacter, OnTipEvent);
        EventManager.instance.RegisterEvent(EventManager.EventID.TipPartner, OnTipEvent);
        EventManager.instance.RegisterEvent(EventManager.EventID.TipWeapon, OnTipEvent);
        EventManager.instance.RegisterEvent(EventManager.EventID.TipAds, OnTipEvent);
        EventManager.instance.RegisterEvent(EventManager.EventID.TipHomeSetting, OnTipEvent);
        UpdateBadge();
    }

    private void OnDestroy()
    {
        EventManager.instance.UnRegisterEvent(EventManager.EventID.TipCharacter, OnTipEvent);
        EventManager.instance.UnRegisterEvent(EventManager.EventID.TipPartner, OnTipEvent);
        EventManager.instance.UnRegisterEvent(EventManager.EventID.TipWeapon, OnTipEvent);
        EventManager.instance.UnRegisterEvent(EventManager.EventID.TipAds, OnTipEvent);
        EventManager.instance.UnRegisterEvent(EventManager.EventID.TipHomeSetting, OnTipEvent);
    }

    private void OnTipEvent(params object[] args)
    {
        if ((TipManager.TipLocation)args[0] != tipLocation)
        {
            return;
        }
        SetTip((TipManager.TipType)args[1], (bool)args[2]);
    }

    public void OpenTip(TipManager.TipType tipType)
    {
        SetTip(tipType, true);
    }

    private void SetTip(TipManager.TipType tipType, bool show)
    {
        switch (tipType)
        {
            case TipManager.TipType.green:
                showGreen = show;
                if (show) showRed = false;
                break;
            case TipManager.TipType.red:
                showRed = show;
                if (show) showGreen = false;
                break;
            default:
                showGreen = false;
                showRed = false;
                break;
        }
        UpdateBadge();
    }

    private void UpdateBadge()
    {
        imageTip_red.SetActive(showRed);
        imageTip_green.SetActive(showGreen && !showRed);
    }
}
