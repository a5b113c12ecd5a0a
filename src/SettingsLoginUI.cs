/*
 * Keeps a callback given through Setup and, on yes, runs it and closes the screen; Setup must be
 * called first, or the call throws.
 */
using System;
using UnityEngine;

public class SettingsLoginUI : ZalvanoUIBase {
    public const string PATH_ASSET = "UI/ui_settings_login";

    private Action btnYesCallback;

    public void Setup(Action btnYesCallback) {
        this.btnYesCallback = btnYesCallback;
    }

    public void OnClickYes() {
        btnYesCallback();
        OnClickCloseBtn();
    }
}
