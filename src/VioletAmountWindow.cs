using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The Violet counter shown over shops and Violet-priced dialogs. UpdateVioletAmount(long) adds
/// the amount to the player data at once, because senders save right after sending.
/// UpdateVioletAmountWindow(bool show[, bool autoHide]) shows or hides the counter; with autoHide
/// it hides itself AUTO_HIDE_TIME after the last credit, for rewards that fly in with no closing
/// call. Listeners live from Awake to OnDestroy and only the window part is hidden, so a hidden
/// counter still credits.
/// </summary>
public class VioletAmountWindow : MonoBehaviour
{
    private const float AUTO_HIDE_TIME = 3f;

    [SerializeField]
    private GameObject window;

    [SerializeField]
    private Text textViolet;

    private long currentViolet = -1;
    private bool isAutoHide;

    /// <summary>
    /// Builds a counter with its own window and text under parent, for hosts without the prefab.
    /// </summary>
    public static VioletAmountWindow Create(Transform parent)
    {
        GameObject go = new GameObject("VioletAmountWindow");
        go.transform.SetParent(parent, false);
        return go.AddComponent<VioletAmountWindow>();
    }

    private void Awake()
    {
        if (window == null)
        {
            window = new GameObject("Window");
            window.transform.SetParent(this.transform, false);
        }
        if (textViolet == null)
        {
            GameObject goText = new GameObject("TextViolet");
            goText.transform.SetParent(window.transform, false);
            textViolet = goText.AddComponent<Text>();
        }
        window.SetActive(false);

        EventManager.instance.RegisterEvent(EventManager.EventID.UpdateVioletAmount, OnUpdateVioletAmount);
        EventManager.instance.RegisterEvent(EventManager.EventID.UpdateVioletAmountWindow, OnUpdateVioletAmountWindow);
    }

    private void OnDestroy()
    {
        EventManager.instance.UnRegisterEvent(EventManager.EventID.UpdateVioletAmount, OnUpdateVioletAmount);
        EventManager.instance.UnRegisterEvent(EventManager.EventID.UpdateVioletAmountWindow, OnUpdateVioletAmountWindow);
    }

    private void Update()
    {
        // Violet spent while the counter is open (bag space, BP, continue) shows without an event.
        if (window.activeSelf && currentViolet != (long)ZalvanoPlayerData.instance.Violet)
        {
            UpdateText();
        }
    }

    private void OnUpdateVioletAmount(params object[] args)
    {
        long amount = (long)args[0];
        ZalvanoPlayerData.instance.Violet = (long)ZalvanoPlayerData.instance.Violet + amount;
        UpdateText();

        if (isAutoHide)
        {
            CancelInvoke("Hide");
            Invoke("Hide", AUTO_HIDE_TIME);
        }
    }

    private void OnUpdateVioletAmountWindow(params object[] args)
    {
        bool show = (bool)args[0];
        CancelInvoke("Hide");

        if (show)
        {
            isAutoHide = args.Length > 1 && (bool)args[1];
            UpdateText();
            window.SetActive(true);
            if (isAutoHide)
            {
                Invoke("Hide", AUTO_HIDE_TIME);
            }
        }
        else
        {
            Hide();
        }
    }

    private void Hide()
    {
        isAutoHide = false;
        window.SetActive(false);
    }

    private void UpdateText()
    {
        currentViolet = ZalvanoPlayerData.instance.Violet;
        textViolet.text = currentViolet.ToString();
    }
}
