/*
 * Drives a two-button message dialog. Setup fills the title and description, labels the buttons
 * through LocalizationManager and stores one callback per button. Each click handler plays a sound
 * when playSound is set, then asks UIManager to close the current UI with a fade. It hands
 * UIManager a delegate that invokes the stored callback if there is one.
 */
using UnityEngine;
using UnityEngine.UI;

public class CommonInfoUI : ZalvanoUIBase 
{
    public const string PATH_ASSET = "UI/ui_commonInfo";

    public delegate void CommonUICallback();

    [SerializeField]
    protected Text textTitle;

    [SerializeField]
    protected Text textDesc;

    public Button YesBtn;
    public Button NoBtn;

    protected CommonUICallback YesBtnCb;
    protected CommonUICallback NoBtnCb;

    public bool playSound = true;

    public virtual void Setup(string p_title, string p_desc = null, CommonUICallback p_YesBtnCb = null, CommonUICallback p_NoBtnCb = null)
    {
        YesBtn.GetComponentInChildren<Text>().text = LocalizationManager.instance.GetString("COMMON_MSG_YES");
        // A null cancel callback hides the No button entirely, so a dialog built without one shows
        // only Yes.
        if (p_NoBtnCb != null)
        {
            NoBtn.GetComponentInChildren<Text>().text = LocalizationManager.instance.GetString("COMMON_MSG_CANCEL");
        }
        else
        {
            NoBtn.gameObject.SetActive(false);
        }

        textTitle.text = p_title;
        textDesc.text = p_desc;
        YesBtnCb = p_YesBtnCb;
        NoBtnCb = p_NoBtnCb;

        // During a tutorial the No button stays visible but cannot be pressed.
        if (TutorialManager.instance.IsDoingTutorial())
        {
            NoBtn.interactable = false;
        }
    }

    public void OnClickYesBtn()
    {
        if (playSound)
        {
            SoundManager.instance.PlaySound(SOUNDFX_BTN_SOUND_OPEN);
        }

		UIManager.instance.CloseCurrentUI(delegate() 
		  {
            if (YesBtnCb != null)
            {
                YesBtnCb();
            }
          }, UIManager.TransferEffect.FADE);
    }

    public void OnClickNoBtn()
    {
        if (playSound)
        {
            SoundManager.instance.PlaySound(SOUNDFX_BTN_SOUND_CLICK);
        }
        
        UIManager.instance.CloseCurrentUI(delegate()
          {
            if(NoBtnCb != null)
            {
                NoBtnCb();
            }
          }, UIManager.TransferEffect.FADE);
    }
}
