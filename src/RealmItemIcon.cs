/*
 * Shows one reward slot in GodRealmUI as a loaded item or weapon icon, and reports press and
 * release to a callback that shows or hides a detail window. Each Setup overload loads its icon
 * asynchronously and assigns the callback only once the icon is parented, so presses made before
 * loading finishes do nothing.
 */
using UnityEngine;
public class RealmItemIcon : MonoBehaviour
{
    public delegate void OnClickCallback(bool active, string name, string desc, int idx);
    OnClickCallback m_cb;

    const string UI_WEAPONICON_S = "WeaponIcon_S/ui_weaponicon_S2";
    const string UI_ITEMICON = "ItemIcon/ui_itemicon";
    public int idx = 0;

    GameObject imageIcon;
    public GameObject ImageIcon
    {
        get
        {
            return imageIcon;
        }
    }

    bool isItemType;//true: item, false:weapon
    ItemData itemData;
    WeaponData weaponData;

    bool isDown = false;

    public void Setup(ItemData p_itemData, OnClickCallback p_cb)
    {
        gameObject.SetActive(true);
        isItemType = true;
        itemData = p_itemData;
        ResourceManager.instance.LoadGameObject<ItemIconUI>(UI_ITEMICON, delegate (ItemIconUI icon)
        {
            // If this slot was destroyed before loading finished, the icon is not attached and the
            // callback stays cleared.
            if (ZalvanoUtility.IsNullOrDestroyed(this))
            {
                m_cb = null;
                return;
            }

            if (icon != null)
            {
                icon.transform.SetParent(this.transform, false);
                icon.Setup(itemData, -1, false, false);
                imageIcon = icon.gameObject;
                m_cb = p_cb;
            }
        });
    }

    public void Setup(WeaponData p_weaponData, OnClickCallback p_cb)
    {
        isItemType = false;
        weaponData = p_weaponData;
        ResourceManager.instance.LoadGameObject<WeaponIconUI>(UI_WEAPONICON_S, delegate (WeaponIconUI weaponIcon)
        {
            if (ZalvanoUtility.IsNullOrDestroyed(this))
            {
                m_cb = null;
                return;
            }

            if (weaponIcon != null)
            {
                weaponIcon.transform.SetParent(this.transform, false);
                weaponIcon.Setup(weaponData,0, false, false, true, false);
                imageIcon = weaponIcon.gameObject;
                m_cb = p_cb;
            }
        });
    }

    /// <summary>
    /// Removing the icon also drops the callback, so the slot ignores presses until Setup runs
    /// again.
    /// </summary>
    public void ClearImageObj()
    {
        if(null != imageIcon)
        {
            Destroy(imageIcon);
            m_cb = null;
        }
    }

    public void OnBtnPressDown()
    {
        // isDown allows one show event per press; OnBtnPressUp clears it.
        if (isDown)
        {
            return;
        }
        isDown = true;

        if (m_cb!=null)
        {
            if (isItemType)
            {
                m_cb.Invoke(true, itemData.name, itemData.des, idx);
            }
            else
            {
                // Weapons send a shared localized caption instead of their own description.
                m_cb.Invoke(true, weaponData.name, LocalizationManager.instance.GetString("COMMON_MSG_WEAPON"), idx);
            }
        }
    }

    public void OnBtnPressUp()
    {
        isDown = false;

        if (m_cb != null)
        {
            // Whenever a callback is set, releasing sends a hide event with empty text.
            m_cb.Invoke(false, string.Empty, string.Empty, idx);
        }
    }
}
