/*
 * Runs the cloud save and load screen. Start shows the last save time and asks for a Google login
 * when the player is not logged in. Save and load each go through a confirm dialog and a network
 * check, then open a connecting overlay whose open callback stores it in interConectUI and starts
 * the request; each result handler shows a dialog and closes that overlay. A load parses the
 * downloaded JSON, enforces a 24-hour cooldown from the save's last load time, stamps a new load
 * time, writes it back remotely and, only if that write succeeds, applies the data through
 * SaveDataAndQuit.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;

public class SettingsSaveUI : ZalvanoUIBase {
    private const string SETTINGSUI_NO_SAVE = "SETTINGSUI_NO_SAVE";
    private const string SETTINGSUI_LAST_SAVE = "SETTINGSUI_LAST_SAVE";
    private const string SETTINGSUI_SAVE_CONFIRM_TITLE = "SETTINGSUI_SAVE_CONFIRM_TITLE";
    private const string SETTINGSUI_LOAD_CONFIRM_TITLE = "SETTINGSUI_LOAD_CONFIRM_TITLE";
    private const string SETTINGSUI_LOAD_CONFIRM = "SETTINGSUI_LOAD_CONFIRM";

    public Transform imageBg;
    public GameObject textNetworkConnecting;
    public Text textLastSaveTime;

    /// <summary>
    /// Serialized save data kept between OnLoadResult and OnSaveLastLoadTimeResult, because the
    /// load time must be stored remotely before the data is applied.
    /// </summary>
    private string loadResultMsg;

    /// <summary>
    /// Set by the overlay's open callback, then closed and cleared by each result path; the null
    /// checks stop an overlay that was already closed from being closed again.
    /// </summary>
    private InterConectUI interConectUI;

    private void Start() {
        Setup();

        // A player who is not logged in is prompted right away, and cancelling that prompt closes
        // this screen.
        if (!ZalvanoLoginManager.instance.IsLogined) {
            ShowNeedLoginUI();
        }
    }

    /// <summary>
    /// A failed login shows a dialog and closes this screen: user cancel gets its own text, any
    /// other return code the failure text, with the numeric code passed to string.Format.
    /// </summary>
    private void OnLoginResult(bool isSuccess, string msg, ZalvanoLoginManager.ReturnCode returnCode) {
        if (!isSuccess) UIManager.instance.OpenUI<CommonInfoUI>("UI/ui_commonInfo", delegate (CommonInfoUI ui) {
            Debug.LogError(msg);
            string message;
            if (returnCode == ZalvanoLoginManager.ReturnCode.User_Cancel) {
                message = LocalizationManager.instance.GetString("SETTINGSUI_USER_CANCEL", false);
            } else {
                message = LocalizationManager.instance.GetString("SETTINGSUI_LOGIN_FAILDED", true);
            }
            ui.Setup(string.Format(message, (int)returnCode));
        });

        // The overlay closes on success too, while the screen itself closes only on failure.
        if (interConectUI != null) {
            interConectUI.OnClickCloseBtn();
            interConectUI = null;
        }

        if (!isSuccess) {
            OnClickCloseBtn();
        }
    }

    private void Setup() {
        DateTime time = ZalvanoLoginManager.GetLastSaveTime();

        // Zero ticks, the default DateTime, is read as no save; any other time is shown after the
        // label, converted to local time.
        if (time.Ticks == 0) {
            textLastSaveTime.text = LocalizationManager.instance.GetString(SETTINGSUI_NO_SAVE, false);
        } else {
            textLastSaveTime.text = LocalizationManager.instance.GetString(SETTINGSUI_LAST_SAVE, true) + time.ToLocalTime();
        }
    }

    public void OnClickBtnSave() {
        if (ZalvanoLoginManager.instance.IsLogined) {
            UIManager.instance.OpenUI<CommonInfoUI>("UI/ui_commonInfo", delegate (CommonInfoUI ui) {
                ui.Setup(
                    LocalizationManager.instance.GetString(SETTINGSUI_SAVE_CONFIRM_TITLE, false),
                    null,
                    delegate {
                        // When no network is reachable, the request is never started and only a
                        // message is shown.
                        if (Application.internetReachability == NetworkReachability.NotReachable) {
                            UIManager.instance.OpenUI<CommonInfoUI>("UI/ui_commonInfo", delegate (CommonInfoUI ui2) {
                                ui2.Setup(LocalizationManager.instance.GetString("SETTINGSUI_NO_NETWORK", false));
                            });
                        } else {
                            UIManager.instance.OpenUI<InterConectUI>("UI/ui_inter_conect", delegate (InterConectUI ui2) {
                                // The overlay is stored before the request starts, so that
                                // OnSaveResult can close it.
                                interConectUI = ui2;
                                ZalvanoLoginManager.instance.SaveData(ZalvanoPlayerData.SaveToPlayerPrefs(false), OnSaveResult);
                            });
                        }
                    },
                    delegate {
                        Debug.Log("OnClickBtnSave: cancel");
                    }
                );
            });
        } else {
            ShowNeedLoginUI();
        }
    }

    public void OnClickBtnLoad() {
        if (ZalvanoLoginManager.instance.IsLogined) {
            UIManager.instance.OpenUI<CommonInfoUI>("UI/ui_commonInfo", delegate (CommonInfoUI ui) {
                // Unlike the save confirm, the load confirm also shows a message body.
                ui.Setup(
                    LocalizationManager.instance.GetString(SETTINGSUI_LOAD_CONFIRM_TITLE, false),
                    LocalizationManager.instance.GetString(SETTINGSUI_LOAD_CONFIRM, true),
                    delegate {
                        if (Application.internetReachability == NetworkReachability.NotReachable) {
                            UIManager.instance.OpenUI<CommonInfoUI>("UI/ui_commonInfo", delegate (CommonInfoUI ui2) {
                                ui2.Setup(LocalizationManager.instance.GetString("SETTINGSUI_NO_NETWORK", false));
                            });
                        } else {
                            UIManager.instance.OpenUI<InterConectUI>("UI/ui_inter_conect", delegate (InterConectUI ui2) {
                                interConectUI = ui2;
                                ZalvanoLoginManager.instance.LoadData(OnLoadResult);
                            });
                        }
                    },
                    delegate {
                        Debug.Log("OnClickBtnLoad: cancel");
                    }
                );
            });
        } else {
            ShowNeedLoginUI();
        }
    }

    private void ShowNeedLoginUI() {
        UIManager.instance.OpenUI<CommonInfoUI>("UI/ui_commonInfo", delegate (CommonInfoUI ui) {
            ui.Setup(
                LocalizationManager.instance.GetString("SETTINGSUI_NEED_LOGIN", true),
                null,
                delegate {
                    UIManager.instance.OpenUI<InterConectUI>("UI/ui_inter_conect", delegate (InterConectUI ui2) {
                        interConectUI = ui2;

                        // The login result goes to OnLoginResult, which closes this overlay.
                        ZalvanoLoginManager.instance.LoginFirebaseWithGoogle(OnLoginResult);
                    });
                },
                delegate {
                    // Declining to log in closes the whole screen, since save and load both
                    // require a login.
                    OnClickCloseBtn();
                }
            );
        });
    }

    /// <summary>
    /// A success refreshes the last save time shown on screen; a failure shows the raw result
    /// message instead of localized text.
    /// </summary>
    private void OnSaveResult(bool isSuccess, string msg) {
        UIManager.instance.OpenUI<CommonInfoUI>("UI/ui_commonInfo", delegate (CommonInfoUI ui) {
            if (isSuccess) {
                ui.Setup(LocalizationManager.instance.GetString("SETTINGSUI_SAVE_SUCCESS", false));
            } else {
                ui.Setup("OnSaveResult", string.Format("isSuccess={0}\nmsg={1}", isSuccess, msg));
            }
        });

        if (interConectUI != null) {
            interConectUI.OnClickCloseBtn();
            interConectUI = null;
        }

        if (isSuccess) {
            Setup();
        }
    }

    private void OnLoadResult(bool isSuccess, string msg) {
        if (isSuccess) {
            ZalvanoPlayerData data = null;
            try {
                // Any parse exception is swallowed and logged, leaving data null.
                data = JsonConvert.DeserializeObject<ZalvanoPlayerData>(msg);
            } catch {
                Debug.LogError("SaveDataAndQuit: Parse save text failed");
            }

            // Unparseable or null data only closes the overlay, without showing any dialog.
            if (data == null) {
                if (interConectUI != null) {
                    interConectUI.OnClickCloseBtn();
                    interConectUI = null;
                }
                return;
            }

            // Cooldown example: a last load at 10:00 UTC and a current time of 20:00 UTC give 10
            // hours, which is under 24, so the load is refused and the dialog shows 10:00 the next
            // day in local time.
            TimeSpan diffTimeSpan = DateTime.UtcNow - data.GetLastLoadTime();
            if (diffTimeSpan.TotalHours < 24) {
                Debug.LogError("進行雲端讀檔後24小時內無法再次讀檔: TotalHours=" + diffTimeSpan.TotalHours);
                UIManager.instance.OpenUI<CommonInfoUI>("UI/ui_commonInfo", delegate (CommonInfoUI ui) {
                    DateTime lastLoadTime = data.GetLastLoadTime();
                    DateTime disableLoadTime = lastLoadTime + new TimeSpan(24, 0, 0);

                    ui.Setup(
                        LocalizationManager.instance.GetString("SETTINGSUI_LOAD_COOLDOWN_TITLE", false),
                        LocalizationManager.instance.GetString("SETTINGSUI_LOAD_COOLDOWN", true) + disableLoadTime.ToLocalTime()
                    );
                    
                    if (interConectUI != null) {
                        interConectUI.OnClickCloseBtn();
                        interConectUI = null;
                    }
                });
            } else {
                // The new load time is stamped into data before serializing, so the restored save
                // carries it and a further load within 24 hours is refused.
                data.LastLoadTime = DateTime.UtcNow.Ticks;
                loadResultMsg = JsonConvert.SerializeObject(data);
                // The data is applied only after the remote write of the load time reports
                // success.
                ZalvanoLoginManager.instance.SaveLastLoadTime(data.LastLoadTime, OnSaveLastLoadTimeResult);
            }
        } else {
            UIManager.instance.OpenUI<CommonInfoUI>("UI/ui_commonInfo", delegate (CommonInfoUI ui) {
                // On failure, a null msg means no save exists; any other message is logged as an
                // error.
                if (msg == null) {
                    ui.Setup(LocalizationManager.instance.GetString("SETTINGSUI_LOAD_NOSAVE", false));
                } else {
                    Debug.LogError("OnLoadResult: " + msg);
                    ui.Setup(LocalizationManager.instance.GetString("SETTINGSUI_LOAD_FAILED", false));
                }
            });

            if (interConectUI != null) {
                interConectUI.OnClickCloseBtn();
                interConectUI = null;
            }
        }
    }

    private void OnSaveLastLoadTimeResult(bool isSuccess) {
        if (isSuccess) {
            // On success, the JSON stored in loadResultMsg is handed to SaveDataAndQuit.
            ZalvanoPlayerData.SaveDataAndQuit(loadResultMsg);
        } else {
            Debug.LogError("OnSaveLastLoadTimeResult: fail");
            // A failed write discards the pending restore, so nothing is applied, and says so.
            loadResultMsg = null;
            UIManager.instance.OpenUI<CommonInfoUI>("UI/ui_commonInfo", delegate (CommonInfoUI ui) {
                ui.Setup(LocalizationManager.instance.GetString("SETTINGSUI_LOAD_FAILED", false));
            });

            if (interConectUI != null) {
                interConectUI.OnClickCloseBtn();
                interConectUI = null;
            }
        }
    }

    /// <summary>
    /// Moves imageBg to the last sibling and shows the connecting text, or moves imageBg back to
    /// the first sibling and hides the text.
    /// </summary>
    private void EnableBlocker(bool enable) {
        if (enable) {
            imageBg.SetAsLastSibling();
            textNetworkConnecting.SetActive(true);
        } else {
            imageBg.SetAsFirstSibling();
            textNetworkConnecting.SetActive(false);
        }
    }
}
