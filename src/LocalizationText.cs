/*
 * A UI Text whose content is replaced with the localized string for localizationID on wake and
 * each time UpdateLocalizationText fires; the subscription is removed when the component is
 * destroyed.
 */
using UnityEngine;
using UnityEngine.UI;

public class LocalizationText : Text
{
    public string localizationID;
    public bool formatText=true;

    /// <summary>
    /// Unlike ZalvanoLocalizationText, this sets its own text in Awake, before base.Awake, and
    /// passes formatText to GetString.
    /// </summary>
    protected override void Awake()
    {
        OnUpdateLocalizationText();
        EventManager.instance.RegisterEvent( EventManager.EventID.UpdateLocalizationText, OnUpdateLocalizationText );
        base.Awake();
    }

    protected override void OnDestroy()
    {
        EventManager.instance.UnRegisterEvent(EventManager.EventID.UpdateLocalizationText, OnUpdateLocalizationText);
        base.OnDestroy();
    }


    void OnUpdateLocalizationText(params object[] args)
    {
        // With no ID set it logs an error and leaves the current text unchanged.
        if (!string.IsNullOrEmpty(localizationID))
        {
            text = LocalizationManager.instance.GetString(localizationID, formatText);
        }
        else
        {
            Debug.LogError("找不到多國語系字串, localizationID需要設定id");
        }
    }
}
