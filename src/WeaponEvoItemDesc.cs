/*
 * Shows an item's name and description in the weapon info window while its button is held, and
 * hides it on release. Press-down does nothing for an empty slot and sends at most once per hold.
 * Release always resets and hides.
 */
using UnityEngine;

public class WeaponEvoItemDesc : MonoBehaviour
{

    private bool hasItem;
    private bool isDown;
    string itemName = string.Empty;
    string itemDesc = string.Empty;

    public void Setup(bool p_hasItem, string p_itemName = "", string p_itemDesc = "")
    {
        hasItem = p_hasItem;
        itemName = p_itemName;
        itemDesc = p_itemDesc;
    }

    public void OnBtnPressDown()
    {
        if (!hasItem)
        {
            return;
        }

        if (isDown)
        {
            return;
        }

        isDown = true;

        EventManager.instance.SendEvent(EventManager.EventID.ActiveWeaponUIInfoWindow, true, itemName, itemDesc);
    }

    public void OnBtnPressUp()
    {
        isDown = false;

        // Sent even when no item is set or nothing was shown.
        EventManager.instance.SendEvent(EventManager.EventID.ActiveWeaponUIInfoWindow, false);
    }
}
