using UnityEngine;

/// <summary>
/// Thank-you notice shown after a purchase. Its text is localized in the prefab.
/// </summary>
public class ThankYouUI : ZalvanoUIBase
{
    public override void OnClickCloseBtn()
    {
        SoundManager.instance.PlaySound(SOUNDFX_BTN_SOUND_CLICK);
        base.OnClickCloseBtn();
    }
}
