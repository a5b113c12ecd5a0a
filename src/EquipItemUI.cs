/*
 * Shows one equipment slot: an empty-slot label when no weapon is set, or the attack value plus a
 * weapon icon that is loaded asynchronously under weaponPos. Setup increases a load counter before
 * each load, so only the newest request keeps its icon. Setup always ends with UpdateTip, so the
 * green or red marker matches the last tip type passed in.
 */
using UnityEngine;
using UnityEngine.UI;

public class EquipItemUI : MonoBehaviour
{
    public Text textAtk;

    public GameObject imageIconSword;

    public GameObject textValueNone;

    public Transform weaponPos;

    public GameObject imageTip_green;

    public GameObject imageTip_red;

    private GameObject tmpIcon;

    // Counts the icon loads started by Setup; a load that finishes after a newer Setup is dropped.
    private int iconLoadCount;

    public TipManager.TipType currentTipType
    {
        get;
        private set;
    }

    public void Setup(int slotIndex, TipManager.TipType p_tipType = TipManager.TipType.none, WeaponData weaponData = null, int lv = 0, int atk = 0)
    {
        currentTipType = p_tipType;
        // Captured by the callback below. For example, two quick Setup calls take tokens 1 and 2,
        // so when load 1 finishes the counter is already 2.
        int iconLoad = ++iconLoadCount;
        // An id of 0 is treated the same as no weapon. The counter was still raised above, so any
        // pending load discards its icon.
        if (weaponData == null || weaponData.id == 0)
        {
            Object.Destroy(tmpIcon);
            textValueNone.SetActive(true);
            imageIconSword.SetActive(false);
        }
        else
        {
            textValueNone.SetActive(false);
            imageIconSword.SetActive(true);
            textAtk.text = atk.ToString();
            // The previous icon is removed before the new load starts, so the slot shows no icon
            // until the callback runs.
            Object.Destroy(tmpIcon);
            ResourceManager.instance.LoadGameObject("WeaponIcon_S/ui_weaponicon_S2", (WeaponIconUI icon) => {
                if (iconLoad != iconLoadCount)
                {
                    Object.Destroy(icon.gameObject);
                    return;
                }
                tmpIcon = icon.gameObject;
                icon.transform.SetParent(weaponPos, worldPositionStays: false);
                icon.Setup(weaponData, 0, false, false, false, true);
                // The slot at index 0 gets its icon scaled up to 1.35 on x and y. Other slots keep
                // the prefab's scale.
                if (slotIndex == 0)
                {
                    icon.transform.localScale = new Vector3(1.35f, 1.35f, 1f);
                }
            });
        }
        UpdateTip(currentTipType);
    }

    public void UpdateTip(TipManager.TipType p_tipType)
    {
        currentTipType = p_tipType;
        // Any tip type other than green or red hides both markers.
        switch (p_tipType)
        {
            case TipManager.TipType.green:
                imageTip_green.SetActive(true);
                imageTip_red.SetActive(false);
                break;
            case TipManager.TipType.red:
                imageTip_green.SetActive(false);
                imageTip_red.SetActive(true);
                break;
            default:
                imageTip_green.SetActive(false);
                imageTip_red.SetActive(false);
                break;
        }
    }
}
