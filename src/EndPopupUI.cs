/*
 * Shows a two-page end popup with a banner and localized texts. The first close moves a
 * CLEAR_STAGE popup on to its AFTER_CLEAR page, and the next close fades it out. The type field
 * ties Setup and the close handler together.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class EndPopupUI : ZalvanoUIBase {

    public enum Type
    {
        CLEAR_STAGE,
        AFTER_CLEAR,
        COUNT,
    }

    const string L10N_END_POPUP_UI_MSG1 = "END_POPUP_UI_MSG1";
    const string L10N_END_POPUP_UI_MSG2 = "END_POPUP_UI_MSG2";
    const string L10N_END_POPUP_UI_MSG3 = "END_POPUP_UI_MSG3";
    const string L10N_END_POPUP_UI_MSG4 = "END_POPUP_UI_MSG4";
    const string L10N_END_POPUP_UI_PRODUCER = "END_POPUP_UI_PRODUCER";

	//-------------------------------------------------
    private Type type;
	public Image imgBanner;
	/// <summary>
	/// Indexed by (int)Type: entry 0 is the CLEAR_STAGE banner, entry 1 the AFTER_CLEAR banner.
	/// </summary>
	public Sprite[] spriteBanner = new Sprite[(int)Type.COUNT];
    public Text txtMsgUp;
    public Text txtMsgDown;
    public Text txtMsgProducer;

	//-------------------------------------------------

    public void Setup(Type p_type)
    {
        type = p_type;
		// p_type must be CLEAR_STAGE or AFTER_CLEAR, since only those two have a banner slot.
		imgBanner.sprite = spriteBanner[(int)type];
        switch (type)
        {
            case Type.CLEAR_STAGE:
                txtMsgUp.text = LocalizationManager.instance.GetString(L10N_END_POPUP_UI_MSG1, true);
                txtMsgDown.text = LocalizationManager.instance.GetString(L10N_END_POPUP_UI_MSG2, true);
                txtMsgProducer.text = LocalizationManager.instance.GetString(L10N_END_POPUP_UI_PRODUCER, true);
                break;
            case Type.AFTER_CLEAR:
                txtMsgUp.text = LocalizationManager.instance.GetString(L10N_END_POPUP_UI_MSG3, true);
                txtMsgDown.text = LocalizationManager.instance.GetString(L10N_END_POPUP_UI_MSG4, true);
                // Clears the producer line so text from the CLEAR_STAGE page does not stay on the
                // second page.
                txtMsgProducer.text = string.Empty;
                break;
            default:
                break;
        }
    }

    public override void OnClickCloseBtn()
    {
        SoundManager.instance.PlaySound(SOUNDFX_BTN_SOUND_CLICK);
        // CLEAR_STAGE re-runs Setup in place, so the same popup stays open with the second page's
        // banner and texts; any other type closes it.
        switch (type)
        {
            case Type.CLEAR_STAGE:
                Setup(Type.AFTER_CLEAR);
                break;
            case Type.AFTER_CLEAR:
            default:
                UIManager.instance.CloseUI(this.gameObject, null, UIManager.TransferEffect.FADE);
                break;
        }
    }
}
