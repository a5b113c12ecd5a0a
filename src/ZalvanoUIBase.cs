/*
 * Base class for UI panels. Awake caches the CanvasGroup that SetInteractable uses. OnDestroy sets
 * a flag so LoadGameObject destroys objects that finish loading after the panel is gone instead of
 * handing them on. Subclasses that override OnDestroy must call the base version.
 */
using UnityEngine;
using UnityEngine.UI;

public class ZalvanoUIBase : MonoBehaviour
{
    // 傳場動畫
    public UIManager.TransferEffect transferEffect;
    public bool isEnableBlocker;

    // 音效
    protected const string SOUNDFX_BTN_SOUND_OPEN = "btn_open";
    protected const string SOUNDFX_BTN_SOUND_CLICK = "btn_click";

    // 讓介面有可互動旗標
    private CanvasGroup baseCanvasGroup;
    private bool isDestroyed;
    public bool CanReturnBtnClose = true;

    void Awake()
    {
        this.baseCanvasGroup = GetComponent<CanvasGroup>();
    }

    /// <summary>
    /// ui需要加資源的時候使用，切記object用完要delete，ref：MissonUI
   	/// </summary>
    protected void LoadGameObject<T>(string bundlePrefabName, ResourceManager.LoadComplete<T> onComplete) where T : Component
    {
        // The callback may arrive after this panel is destroyed; the isDestroyed check keeps
        // onComplete from running on a dead panel.
        ResourceManager.instance.LoadGameObject<T>(bundlePrefabName, (loaded) => {
            if(isDestroyed)
            {
                Debug.LogError("LoadGameObject: ui is destroyed, bundlePrefabName=" + bundlePrefabName);
                GameObject.Destroy(loaded.gameObject);
            } else {
                onComplete(loaded);
            }
        });
    }

    /// <summary>
    /// 讓介面有可互動旗標
    /// </summary>
    public void SetInteractable(bool enable)
    {
        if(this.baseCanvasGroup != null)
        {
            this.baseCanvasGroup.interactable = enable;
        } else {
            Debug.LogError("ZalvanoUIBase: UI需要有CanvasGroup");
        }
    }

    public virtual void OnClickCloseBtn()
    {
        UIManager.instance.CloseUI(this.gameObject, null, transferEffect);
    }

    protected virtual void OnDestroy()
    {
        this.isDestroyed = true;
    }
}
