/*
 * Shows one button per language and disables the button of the language now in use, so the active
 * choice can't be picked again; pressing another button sets the language through
 * LocalizationManager and refreshes the buttons.
 */
using UnityEngine;
using UnityEngine.UI;

public class LanguageUI : ZalvanoUIBase {
    public Button[] btnList;

    private void Start() {
        Setup();
    }

    /// <summary>
    /// btnList is indexed by the Language enum value, so its order must match the enum; the Default
    /// setting disables the English button.
    /// </summary>
    private void Setup() {
        foreach (Button b in btnList) {
            b.interactable = true;
        }

        Language currentLanguage = LocalizationManager.instance.CurrentLanguage;
        if (currentLanguage == Language.Default) {
            btnList[(int)Language.English].interactable = false;
        } else {
            btnList[(int)currentLanguage].interactable = false;
        }
    }

    public void OnClickLanguageBtn(int index) {
        switch (index) {
            case (int)Language.Chinese_TW:
                LocalizationManager.instance.SetLanguage(Language.Chinese_TW);
                break;
            case (int)Language.Chinese_CN:
                LocalizationManager.instance.SetLanguage(Language.Chinese_CN);
                break;
            case (int)Language.Japanese:
                LocalizationManager.instance.SetLanguage(Language.Japanese);
                break;
            case (int)Language.English:
                LocalizationManager.instance.SetLanguage(Language.English);
                break;
            // An index that is not one of the four languages is only logged, and Setup still runs
            // afterwards.
            default:
                Debug.LogError("OnClickLanguageBtn: error index=" + index);
                break;
        }

        Setup();
    }

    public override void OnClickCloseBtn() {
        SoundManager.instance.PlaySound(SOUNDFX_BTN_SOUND_CLICK);
        base.OnClickCloseBtn();
    }
}
