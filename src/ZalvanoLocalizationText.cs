/*
 * Fills the assigned Text with the localized string for localizationID at Start and on every
 * UpdateLocalizationText event, without formatting; the listener is removed on destroy.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class ZalvanoLocalizationText : MonoBehaviour
{
    public string localizationID;
    /// <summary>
    /// This field is not fetched from the required Text component here, so it must be assigned in
    /// the inspector.
    /// </summary>
    public Text text = null;

    // Use this for initialization
    void Start()
    {
        OnUpdateLocalizationText();
        EventManager.instance.RegisterEvent(EventManager.EventID.UpdateLocalizationText, OnUpdateLocalizationText);
    }

    private void OnDestroy()
    {
        EventManager.instance.UnRegisterEvent(EventManager.EventID.UpdateLocalizationText, OnUpdateLocalizationText);
    }

    void OnUpdateLocalizationText(params object[] args)
    {
        if (!string.IsNullOrEmpty(localizationID))
        {
            text.text = LocalizationManager.instance.GetString(localizationID, false);
        }
        else {
            Debug.LogError("找不到多國語系字串, localizationID需要設定id");
        }
    }
}
