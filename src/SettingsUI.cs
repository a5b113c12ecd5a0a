/*
 * Drives the settings screen. Start loads the three on/off prefs into their toggles and hooks
 * their handlers, and the buttons open child windows or handle the account. Login passes through
 * two windows: SettingsLoginUI calls StartLogin, which opens a connecting window and starts Google
 * sign-in only once that window exists. OnLoginResult then closes it, shows any error and
 * refreshes the button label.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Settings menu. The gesture, notification and MoonMoon toggles write their prefs and tell their
/// readers; volume, language and cloud save open their own windows; the account button logs in
/// through SettingsLoginUI or logs out. The MoonMoon and restoration entries run themselves.
/// </summary>
public class SettingsUI : ZalvanoUIBase
{
    private const string KEY_SETTINGS_GESTURE = "zalvano_settings_gesture";
    private const string KEY_SETTINGS_NOTIFICATION = "zalvano_settings_notification";
    private const string KEY_SETTINGS_MOONMOON = "zalvano_settings_moonmoon";

    private const string PATH_SETTINGS_VOLUME = "UI/ui_settings_volume";
    private const string PATH_SETTINGS_SAVE = "UI/ui_settings_save";
    private const string PATH_LANGUAGE = "UI/ui_language";

    private const string SETTINGSUI_LOGIN = "SETTINGSUI_LOGIN";
    private const string SETTINGSUI_LOGOUT = "SETTINGSUI_LOGOUT";

    public SettingsToggleSlider toggleGesture;
    public SettingsToggleSlider toggleNotification;
    public SettingsToggleSlider toggleMoonMoon;
    public Text textLogin;

    /// <summary>
    /// This is the connecting window that StartLogin opened, kept so OnLoginResult can close it; it
    /// is null when none is open.
    /// </summary>
    private InterConectUI interConectUI;

    private void Start()
    {
        SetupToggle(toggleGesture, KEY_SETTINGS_GESTURE, OnToggleGesture);
        SetupToggle(toggleNotification, KEY_SETTINGS_NOTIFICATION, OnToggleNotification);
        SetupToggle(toggleMoonMoon, KEY_SETTINGS_MOONMOON, OnToggleMoonMoon);

        UpdateLoginText();
    }

    private void SetupToggle(SettingsToggleSlider toggle, string key, UnityEngine.Events.UnityAction<SettingsToggleSlider, bool> callback)
    {
        // Every toggle is on until the player turns it off, as the readers of these prefs assume.
        toggle.Setup(PlayerPrefs.GetInt(key, 1));
        // The event is created when none is assigned, so AddListener has something to attach to.
        if (toggle.onSliderToggle == null)
        {
            toggle.onSliderToggle = new SettingsToggleSlider.OnSliderToggle();
        }
        toggle.onSliderToggle.AddListener(callback);
    }

    private void OnToggleGesture(SettingsToggleSlider toggle, bool enable)
    {
        SoundManager.instance.PlaySound(SOUNDFX_BTN_SOUND_CLICK);
        // The value is stored as 1 or 0, matching the default of 1 that SetupToggle reads.
        PlayerPrefs.SetInt(KEY_SETTINGS_GESTURE, enable ? 1 : 0);
        EventManager.instance.SendEvent(EventManager.EventID.SettingsGesture, enable);
    }

    /// <summary>
    /// Read when the reminders are scheduled on leaving, so nothing else needs telling.
    /// </summary>
    private void OnToggleNotification(SettingsToggleSlider toggle, bool enable)
    {
        SoundManager.instance.PlaySound(SOUNDFX_BTN_SOUND_CLICK);
        PlayerPrefs.SetInt(KEY_SETTINGS_NOTIFICATION, enable ? 1 : 0);
    }

    /// <summary>
    /// The pref is written before the event: the battle reads it when the single argument is false.
    /// </summary>
    private void OnToggleMoonMoon(SettingsToggleSlider toggle, bool enable)
    {
        SoundManager.instance.PlaySound(SOUNDFX_BTN_SOUND_CLICK);
        PlayerPrefs.SetInt(KEY_SETTINGS_MOONMOON, enable ? 1 : 0);
        EventManager.instance.SendEvent(EventManager.EventID.SettingsEnableMoonMoon, enable);
    }

    public void OnClickVolumeBtn()
    {
        SoundManager.instance.PlaySound(SOUNDFX_BTN_SOUND_OPEN);
        UIManager.instance.OpenUI<SettingsVolumeUI>(PATH_SETTINGS_VOLUME, null, UIManager.TransferEffect.FADE, false);
    }

    public void OnClickLanguageBtn()
    {
        SoundManager.instance.PlaySound(SOUNDFX_BTN_SOUND_OPEN);
        UIManager.instance.OpenUI<LanguageUI>(PATH_LANGUAGE, null, UIManager.TransferEffect.FADE, false);
    }

    public void OnClickSaveBtn()
    {
        SoundManager.instance.PlaySound(SOUNDFX_BTN_SOUND_OPEN);
        UIManager.instance.OpenUI<SettingsSaveUI>(PATH_SETTINGS_SAVE, null, UIManager.TransferEffect.FADE, false);
    }

    public void OnClickLoginBtn()
    {
        SoundManager.instance.PlaySound(SOUNDFX_BTN_SOUND_OPEN);
        // Logging out needs no window, so the label is refreshed at once.
        if (ZalvanoLoginManager.instance.IsLogined)
        {
            ZalvanoLoginManager.instance.Logout();
            UpdateLoginText();
        }
        else
        {
            UIManager.instance.OpenUI<SettingsLoginUI>(SettingsLoginUI.PATH_ASSET, delegate (SettingsLoginUI ui)
            {
                // StartLogin runs only when the login window calls it back.
                ui.Setup(StartLogin);
            });
        }
    }

    private void StartLogin()
    {
        UIManager.instance.OpenUI<InterConectUI>("UI/ui_inter_conect", delegate (InterConectUI ui)
        {
            interConectUI = ui;
            // Sign-in starts inside the open callback, so interConectUI is already set when
            // OnLoginResult needs to close it.
            ZalvanoLoginManager.instance.LoginFirebaseWithGoogle(OnLoginResult);
        });
    }

    private void OnLoginResult(bool isSuccess, string msg, ZalvanoLoginManager.ReturnCode returnCode)
    {
        if (interConectUI != null)
        {
            interConectUI.OnClickCloseBtn();
            interConectUI = null;
        }

        if (!isSuccess)
        {
            Debug.LogError(msg);
            UIManager.instance.OpenUI<CommonInfoUI>("UI/ui_commonInfo", delegate (CommonInfoUI ui)
            {
                string message;
                // User_Cancel gets its own text and every other code gets the failure text. Either
                // text is formatted with the numeric returnCode, so a {0} placeholder in it shows
                // the code.
                if (returnCode == ZalvanoLoginManager.ReturnCode.User_Cancel)
                {
                    message = LocalizationManager.instance.GetString("SETTINGSUI_USER_CANCEL", false);
                }
                else
                {
                    message = LocalizationManager.instance.GetString("SETTINGSUI_LOGIN_FAILDED", true);
                }
                ui.Setup(string.Format(message, (int)returnCode));
            });
        }

        // The result may come after this screen is closed.
        if (this != null)
        {
            UpdateLoginText();
        }
    }

    private void UpdateLoginText()
    {
        // The label names the action the button will take: the logout text while logged in, the
        // login text otherwise.
        textLogin.text = LocalizationManager.instance.GetString(ZalvanoLoginManager.instance.IsLogined ? SETTINGSUI_LOGOUT : SETTINGSUI_LOGIN, false);
    }

    public override void OnClickCloseBtn()
    {
        SoundManager.instance.PlaySound(SOUNDFX_BTN_SOUND_CLICK);
        base.OnClickCloseBtn();
    }
}
