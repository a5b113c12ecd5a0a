/*
 * Keeps a stack of open UI panels, where the last entry in m_uiDataList is the topmost panel.
 * OpenUI loads a prefab through ResourceManager.LoadGameObject, parents it under UIParent and
 * plays an entry effect. CloseUI removes a panel from the list at once and destroys it after its
 * exit effect. The blocker object is shown while a panel loads, then recomputed so it stays on
 * only while some open panel asked for it. Update closes the top panel when Escape is pressed, or
 * raises MenuUiClickEscape when no panel is open.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIManager : MonoBehaviour {
    private class UiData {
        public RectTransform rectUI;
        public bool isEnableBlocker;

        public UiData(RectTransform rectUI, bool isEnableBlocker) {
            this.rectUI = rectUI;
            this.isEnableBlocker = isEnableBlocker;
        }
    }

    // Transfer effect with animation Hash
    private static readonly int HASH_UI_OPEN = Animator.StringToHash("open");
    /// <summary>
    /// Trigger hashes for the Animator states that ANIMATION plays. The prefab's Animator must have
    /// states with these names.
    /// </summary>
    private static readonly int HASH_UI_CLOSE = Animator.StringToHash("close");

    private static UIManager m_instance = null;

    public GameObject goBlocker;
    public Transform UIParent;
    private int blockerCount;
    public List<ZalvanoUIBase> UiDataList { get { return m_uiDataList; } }
    // UI objects
    private List<ZalvanoUIBase> m_uiDataList = new List<ZalvanoUIBase>();
    public List<SkillUnlockUI> unlockUiList = new List<SkillUnlockUI>();

    /// <summary>
    /// Use lazy instantiation
    /// </summary>
    public static UIManager instance {
        get {
            if (m_instance == null) {
                m_instance = new GameObject("UIManager").AddComponent<UIManager>();
            }
            return m_instance;
        }
    }

    private void Awake() {
        if (m_instance != null && m_instance != this) {
            Debug.LogWarning("UIManager has been instantiated.");
            Destroy(this.gameObject);
            return;
        }
        DontDestroyOnLoad(this.gameObject);
        m_instance = this;
        this.gameObject.name = "UIManager";
        VioletAmountWindow.Create(this.transform);
        // Registered here and unregistered in OnDestroy, so a destroyed duplicate never leaves a
        // handler behind.
        EventManager.instance.RegisterEvent(EventManager.EventID.UIManagerEnableBlocker, OnUIManagerEnableBlocker);
    }

    private void OnDestroy() {
        EventManager.instance.UnRegisterEvent(EventManager.EventID.UIManagerEnableBlocker, OnUIManagerEnableBlocker);
    }

    private void OnUIManagerEnableBlocker(params object[] args) {
        // Senders of UIManagerEnableBlocker must pass a bool as the first argument, or this cast
        // throws.
        bool isActive = (bool)args[0];
        EnableBlocker(isActive);
    }

    public void EnableBlocker(bool enable) {
        goBlocker.SetActive(enable);
    }

    /// <summary>
    /// The blocker is on when at least one open panel has isEnableBlocker set. A blocker switched
    /// on through the event is therefore turned back off by the next open or close unless some
    /// panel needs it.
    /// </summary>
    private void UpdateBlockerState() {
        ZalvanoUIBase uiData = m_uiDataList.Find(x => {
            return x.isEnableBlocker;
        });

        if (uiData == null) {
            EnableBlocker(false);
        } else {
            EnableBlocker(true);
        }
    }

    /// <summary>
    /// Open UI
    /// </summary>
    public void OpenUI<T>(string uiPrefabName, OpenComplete<T> onComplete = null, TransferEffect effect = TransferEffect.FADE, bool isEnableBlocker = false) where T : Component {
        // The blocker covers input during the asynchronous load, so a second tap cannot open the
        // same panel twice.
        EnableBlocker(true);

        ResourceManager.instance.LoadGameObject<RectTransform>(uiPrefabName, (uiTransform) => {
            EnableBlocker(false);

            T ui = null;

            if (uiTransform != null) {
                // The prefab must carry a ZalvanoUIBase, otherwise the next line throws a
                // NullReferenceException.
                ZalvanoUIBase uiBase = uiTransform.GetComponent<ZalvanoUIBase>();
                uiBase.transferEffect = effect;
                uiBase.isEnableBlocker = isEnableBlocker;
                // The panel is added before its effect plays, so it is the top for CloseCurrentUI
                // and the Escape key from the first frame.
                m_uiDataList.Add(uiBase);
                // Passing false keeps the prefab's local layout instead of preserving its world
                // position under the new parent.
                uiTransform.SetParent(this.UIParent, false);
                CanvasGroup canvasGroup = null;
                // This is null when the prefab lacks T, and onComplete then receives null even
                // though the panel stays open.
                ui = uiTransform.GetComponent<T>();

                switch (effect) {
                    case TransferEffect.NONE:
                        break;
                    case TransferEffect.POPUP:
                        // POPUP grows the panel from 80% scale while fading it in, both over 0.15
                        // s. POPUP and FADE both need a CanvasGroup on the prefab.
                        uiTransform.localScale = new Vector3(.80f, .80f, 1f);
                        LeanTween.scale(uiTransform, Vector3.one, .15f).tweenType = LeanTweenType.easeInOutSine;
                        canvasGroup = uiBase.GetComponent<CanvasGroup>();
                        canvasGroup.alpha = 0f;
                        LeanTween.alphaCanvas(canvasGroup, 1f, .15f);
                        break;
                    case TransferEffect.FADE:
                        canvasGroup = uiBase.GetComponent<CanvasGroup>();
                        canvasGroup.alpha = 0f;
                        LeanTween.alphaCanvas(canvasGroup, 1f, .15f);
                        break;
                    case TransferEffect.ANIMATION:
                        Animator anim = uiBase.GetComponent<Animator>();
                        anim.Play(HASH_UI_OPEN);
                        break;
                    default:
                        Debug.LogError("OpenUI<T>: TransferEffect not implemented");
                        break;
                }
            } else {
                Debug.LogError("OpenUI<T>: ResourceManager load UI fail, uiPrefabName=" + uiPrefabName);
            }
            UpdateBlockerState();

            if (onComplete != null) {
                // On a failed load the callback still fires, with null, so callers must check the
                // argument.
                onComplete(ui);
            }
        });
    }

    /// <summary>
    /// Closes the last opened panel. With nothing open, the callback still runs so callers are not
    /// left waiting.
    /// </summary>
    public void CloseCurrentUI(CloseComplete onComplete = null, TransferEffect effect = TransferEffect.FADE) {
        int count = m_uiDataList.Count;
        int uiIndex = count - 1;

        if (uiIndex >= 0) {
            CloseUI(m_uiDataList[uiIndex].gameObject, onComplete, effect);
        } else if (onComplete != null) {
            onComplete();
        }
    }

    /// <summary>
    /// uiIndex indexes m_uiDataList directly, and an out-of-range value throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    public void CloseUI(int uiIndex, CloseComplete onComplete = null, TransferEffect effect = TransferEffect.FADE) {
        CloseUI(m_uiDataList[uiIndex].gameObject, onComplete, effect);
    }

    public void CloseUI(GameObject ui, CloseComplete onComplete = null, TransferEffect effect = TransferEffect.FADE) {
        if (ui == null) {
            if (onComplete != null) {
                onComplete();
            }
            return;
        }

        // A panel that is not in the list is left untouched, but the blocker is still recomputed
        // and the callback still runs.
        int uiIndex = m_uiDataList.FindIndex(x => {
            return x.gameObject == ui;
        });

        if (uiIndex >= 0) {
            // Remove ui
            GameObject uiGameObject = m_uiDataList[uiIndex].gameObject;
            // Removing the panel before its exit effect means the blocker check and the callback
            // already see it as closed while it animates.
            m_uiDataList.RemoveAt(uiIndex);

            Debug.LogFormat("CloseUI: uiIndex={0}, uiGameObject={1}", uiIndex, uiGameObject);

            CanvasGroup canvasGroup = null;

            switch (effect) {
                case TransferEffect.NONE:
                    GameObject.Destroy(uiGameObject);
                    break;
                case TransferEffect.POPUP:
                    RectTransform rectUI = uiGameObject.GetComponent<RectTransform>();
                    LeanTween.scale(rectUI, new Vector3(.80f, .80f, 1f), .15f).tweenType = LeanTweenType.easeInOutSine;
                    canvasGroup = uiGameObject.GetComponent<CanvasGroup>();
                    LeanTween.alphaCanvas(canvasGroup, 0f, .15f);
                    // The destroy is delayed to 0.2 s, longer than the 0.15 s tween, so the fade
                    // or shrink can finish first.
                    GameObject.Destroy(uiGameObject, .2f);
                    break;
                case TransferEffect.FADE:
                    canvasGroup = uiGameObject.GetComponent<CanvasGroup>();
                    LeanTween.alphaCanvas(canvasGroup, 0f, .15f);
                    GameObject.Destroy(uiGameObject, .2f);
                    break;
                case TransferEffect.ANIMATION:
                    Animator anim = uiGameObject.GetComponent<Animator>();
                    anim.Play(HASH_UI_CLOSE);
                    // Play takes effect on the next update; updating at once makes the length read
                    // below the close state's.
                    anim.Update(0f);
                    GameObject.Destroy(uiGameObject, anim.GetCurrentAnimatorStateInfo(0).length);
                    break;
                default:
                    Debug.LogError("CloseUI: TransferEffect not implemented");
                    GameObject.Destroy(uiGameObject);
                    break;
            }
        }
        UpdateBlockerState();
        // The callback runs immediately, before any delayed destroy, so the panel's object may
        // still exist when it is called.
        if (onComplete != null) {
            onComplete();
        }
    }

    /// <summary>
    /// While set, Update ignores Escape entirely, so a screen can turn off back-key closing without
    /// changing any panel.
    /// </summary>
    public bool StopUseBackBtn { set { stopUseBackBtn = value; } }
    private bool stopUseBackBtn;

    private void Update() {
        if (stopUseBackBtn) {
            return;
        }

        // On Android the hardware back button also reports KeyCode.Escape, so this handles back as
        // well.
        if (Input.GetKeyDown(KeyCode.Escape)) {
            if (TutorialManager.instance.IsDoingTutorial()) {
                return;
            }
            if (m_uiDataList.Count == 0) {
                EventManager.instance.SendEvent(EventManager.EventID.MenuUiClickEscape);
            } else {
                ZalvanoUIBase uiBase = m_uiDataList[m_uiDataList.Count - 1];
                // Panels that report CanReturnBtnClose as false stay open, and only a warning is
                // logged.
                if (uiBase.CanReturnBtnClose) {
                    CloseCurrentUI( null, TransferEffect.FADE);
                } else {
                    UnityEngine.Debug.LogWarning("不能使用返回鍵關閉: uiBase=" + uiBase);
                }
            }
        }
    }

    public delegate void OpenComplete<T>(T ui) where T : Component;
    public delegate void CloseComplete();

    /// <summary>
    /// Specify ani name = "open"
    /// </summary>
    public enum TransferEffect {
        NONE,
        POPUP,
        FADE,
        ANIMATION,
    }
}
