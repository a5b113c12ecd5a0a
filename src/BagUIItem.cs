/*
 * Drives one bag slot that shows either an owned weapon or a stack of items, chosen by which Setup
 * overload is called. Each Setup stores its data, shows or hides the weapon info label and starts
 * an asynchronous icon load. When the prefab arrives, it is parented under the slot and the
 * placeholder Image is destroyed. A slot holding neither weapon nor item can be marked locked.
 * OnItemClick sends a tap to the weapon screen, the item info screen or an AddSpace event, in that
 * order of priority.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class BagUIItem : MonoBehaviour {
	private const string SOUNDFX_BTN_SOUND_CLICK = "btn_click";
	private const string WEAPONICON_S2 = "WeaponIcon_S/ui_weaponicon_S2";
	private const string UI_ITEMICON = "ItemIcon/ui_itemicon";

	public Image image;
	public Sprite bglock;
	public GameObject weaponInfo;
	public Text textWeaponInfo;

	/// <summary>
	/// Stays null in item mode; UpdateWeaponInfo and OnItemClick use that to tell the two modes
	/// apart.
	/// </summary>
	private BagEquipData equipData;
	/// <summary>
	/// Zero means no item; OnItemClick opens item info only for a nonzero ID.
	/// </summary>
	private int itemID;
	private int itemCount;
	private bool isDismantlingMode;
	private bool islock;

	public void Setup(BagEquipData data, bool isDismantlingMode, BagUI.WeaponInfoType weaponInfoType) {
		this.equipData = data;
		this.isDismantlingMode = isDismantlingMode;
		weaponInfo.SetActive(true);
		UpdateWeaponInfo(weaponInfoType);
		StartCreateWeaponIcon();
	}

	public void Setup(int itemID, int itemCount) {
		this.itemID = itemID;
		this.itemCount = itemCount;
		weaponInfo.SetActive(false);
		StartCreateItemIcon();
	}

	private void StartCreateWeaponIcon() {
		ResourceManager.instance.LoadGameObject<WeaponIconUI>(WEAPONICON_S2, (icon) => {
			icon.transform.SetParent(transform, false);
			icon.Setup(equipData.weaponData, equipData.zalvanoEquipData.level, true, false, false, true);
			// Once the real icon is in place the placeholder is destroyed, and image is nulled so
			// later reads see it is gone.
			Destroy(image);
			image = null;
		});
	}

	private void StartCreateItemIcon() {
		ResourceManager.instance.LoadGameObject<ItemIconUI>(UI_ITEMICON, (icon) => {
			icon.transform.SetParent(transform, false);
			// Needs the "item" table already in TableManager's cache, and itemID must be one of
			// its keys, because the dictionary indexer throws on a missing key.
			Dictionary<int, ItemData> dicTableData = TableManager.instance.GetLoadedTable<ItemTable>("item").dicTableData;
			icon.Setup(dicTableData[itemID], itemCount, true, true);
			Destroy(image);
			image = null;
		});
	}

	public void DisableWeaponInfo(bool setLock = false) {
		weaponInfo.SetActive(false);
		// With setLock, a slot holding no weapon or item reacts to a click by requesting more bag
		// space.
		if (setLock) {
			islock = true;
			image.sprite = bglock;
		}
	}

	public void UpdateWeaponInfo (BagUI.WeaponInfoType weaponInfoType) {
		if (equipData == null)
			return;

		switch (weaponInfoType) {
			case BagUI.WeaponInfoType.LV:
			// Because it shares a body with default, any unlisted info type shows the level.
			default:
				textWeaponInfo.text = "LV " + equipData.zalvanoEquipData.level.ToString();
				break;
			case BagUI.WeaponInfoType.ATK:
				textWeaponInfo.text = "ATK " + equipData.weaponAtk.ToString();
				break;
			case BagUI.WeaponInfoType.RANK:
				textWeaponInfo.text = "RANK " + equipData.weaponData.limitLv.ToString();
				break;
		}
	}

	public void OnItemClick () {
		SoundManager.instance.PlaySound(SOUNDFX_BTN_SOUND_CLICK);
		if (equipData != null) {
			UIManager.instance.OpenUI<WeaponUI>("UI/ui_weapon", (ui) => {
				long uid = this.equipData.zalvanoEquipData.uid;
				ui.Setup(uid, this.isDismantlingMode);
			});
		} else if (itemID != 0) {
			UIManager.instance.OpenUI<WeaponItemInfoUI>("UI/ui_weapon_item_info", (ui) => {
				ui.Setup(itemID);
			});
		} else if (islock) {
			EventManager.instance.SendEvent(EventManager.EventID.AddSpace);
		}

	}
}

/// <summary>
/// Bundles a saved equip record with its weapon table row and an attack value worked out elsewhere,
/// for display in a bag slot.
/// </summary>
public class BagEquipData {
	public ZalvanoEquipData zalvanoEquipData;
	public WeaponData weaponData;
	public int weaponAtk;
	public BagEquipData(ZalvanoEquipData zalvanoEquipData, WeaponData weaponData, int weaponAtk) {
		this.zalvanoEquipData = zalvanoEquipData;
		this.weaponData = weaponData;
		this.weaponAtk = weaponAtk;
	}

}
