using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One row of the weapon swap list: the weapon, its attack against the slot's current weapon and
/// a button that equips it into the slot being changed. Equipping sends ChangeWeapon, on which the
/// swap list closes and the equipment and weapon screens refresh.
/// </summary>
public class WeaponChangeUIScrollItem : MonoBehaviour
{
    /// <summary>
    /// Cast from the row type of WeaponChangeUI: the slot's own weapon, a free weapon, or one
    /// equipped in another slot of the set.
    /// </summary>
    public enum EquipBtnType
    {
        Current = 0,
        Equip = 1,
        Switch = 2,
    }

    private const string WEAPONICON_S2 = "WeaponIcon_S/ui_weaponicon_S2";
    private const string SOUNDFX_BTN_SOUND_CLICK = "btn_click";

    private const string WEAPONCHANGEUI_CURRENT = "WEAPONCHANGEUI_CURRENT";
    private const string WEAPONCHANGEUI_EQUIP = "WEAPONCHANGEUI_EQUIP";
    private const string WEAPONCHANGEUI_SWITCH = "WEAPONCHANGEUI_SWITCH";

    public Text textName;
    public Text textLv;
    public Text textAtk;
    public Text textAtkDiff;
    public Text textSlot;
    public Transform weaponPos;
    public Button btnEquip;
    public Text textBtnEquip;

    private ZalvanoEquipData zalvanoEquipData;
    private int slotIndex;
    private int currentSlotIndex;
    private EquipBtnType equipBtnType;
    private GameObject tmpIcon;

    /// <summary>
    /// slotIndex is the slot that holds this weapon for Switch, and the slot being changed
    /// otherwise; currentSlotIndex is always the slot being changed.
    /// </summary>
    public void Setup(ZalvanoEquipData zalvanoEquipData, int slotIndex, int currentSlotIndex, int currentWeaponAtk, EquipBtnType equipBtnType)
    {
        this.zalvanoEquipData = zalvanoEquipData;
        this.slotIndex = slotIndex;
        this.currentSlotIndex = currentSlotIndex;
        this.equipBtnType = equipBtnType;

        Dictionary<int, WeaponData> weaponTable = TableManager.instance.GetLoadedTable<WeaponTable>("weapon").dicTableData;
        Dictionary<int, WeaponStatData> weaponStatTable = TableManager.instance.GetLoadedTable<WeaponStatTable>("weapon_stat").dicTableData;
        WeaponData weaponData = weaponTable[zalvanoEquipData.id];
        // Same attack as the list sorts by.
        int atk = (int)((weaponStatTable[zalvanoEquipData.level].atk + weaponData.bonusAtk) * weaponData.atkMod);
        int atkDiff = atk - currentWeaponAtk;

        textName.text = weaponData.name;
        textLv.text = "LV " + zalvanoEquipData.level;
        textAtk.text = atk.ToString();
        textAtkDiff.text = equipBtnType == EquipBtnType.Current ? string.Empty : (atkDiff >= 0 ? "+" + atkDiff : atkDiff.ToString());

        switch (equipBtnType)
        {
            case EquipBtnType.Current:
                textSlot.text = (slotIndex + 1).ToString();
                textBtnEquip.text = LocalizationManager.instance.GetString(WEAPONCHANGEUI_CURRENT);
                btnEquip.interactable = false;
                break;
            case EquipBtnType.Switch:
                textSlot.text = (slotIndex + 1).ToString();
                textBtnEquip.text = LocalizationManager.instance.GetString(WEAPONCHANGEUI_SWITCH);
                btnEquip.interactable = true;
                break;
            default:
                textSlot.text = string.Empty;
                textBtnEquip.text = LocalizationManager.instance.GetString(WEAPONCHANGEUI_EQUIP);
                btnEquip.interactable = true;
                break;
        }

        // Rows are reused while scrolling, so the old icon goes before the new one loads.
        Destroy(tmpIcon);
        tmpIcon = null;
        ResourceManager.instance.LoadGameObject<WeaponIconUI>(WEAPONICON_S2, (icon) => {
            if (icon == null)
            {
                return;
            }
            // A row reused again before this load ended keeps only its newest icon.
            if (this.zalvanoEquipData != zalvanoEquipData)
            {
                Destroy(icon.gameObject);
                return;
            }
            Destroy(tmpIcon);
            tmpIcon = icon.gameObject;
            icon.transform.SetParent(weaponPos, false);
            icon.Setup(weaponData, zalvanoEquipData.level, false, false, false, true);
        }, this.gameObject);
    }

    public void OnClickEquipBtn()
    {
        ZalvanoCharacterData characterData = ZalvanoPlayerData.instance.GetCurrentCharacterData();
        switch (equipBtnType)
        {
            case EquipBtnType.Current:
                return;
            case EquipBtnType.Switch:
                // The weapon moves into the slot being changed and that slot's weapon (or nothing)
                // takes its old place.
                characterData.SwitchEquip(currentSlotIndex, slotIndex, zalvanoEquipData.uid);
                break;
            default:
                characterData.SetEquip(currentSlotIndex, zalvanoEquipData.uid);
                break;
        }

        SoundManager.instance.PlaySound(SOUNDFX_BTN_SOUND_CLICK);
        EventManager.instance.SendEvent(EventManager.EventID.ChangeWeapon, currentSlotIndex, zalvanoEquipData.uid);
    }
}
