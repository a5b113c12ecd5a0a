/*
 * Feeds an infinite scroll list of weapon choices. The owner sets max and weaponChangeUI first.
 * After item setup, the scroll content is sized to max rows, and each recycled row is filled from
 * the weapon change UI's data by row index, or hidden when the index is out of range.
 * WeaponChangeUnitData carries one row's values.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

[RequireComponent(typeof(ZalvanoInfiniteScroll))]
public class WeaponChangeUIItemController : UIBehaviour, IInfiniteScrollSetup
{
	private int _max;
	private WeaponChangeUI _weaponChangeUI;

	#region setter
	public int max {
		set { 
			_max = value;
		}
	}

	public WeaponChangeUI weaponChangeUI {
		set { 
			_weaponChangeUI = value;
		}
	}
	#endregion

	#region IInfiniteScrollSetup implementation
	public void OnPostSetupItems ()
	{
		ZalvanoInfiniteScroll infiniteScroll = GetComponent<ZalvanoInfiniteScroll>();
		infiniteScroll.onUpdateItem.AddListener(OnUpdateItem);
		ScrollRect scrollRect = GetComponentInChildren<ScrollRect>();
		scrollRect.movementType = ScrollRect.MovementType.Elastic;
		Vector2 size = scrollRect.content.sizeDelta;
		// Content height is row size times row count; for example, itemScale 100 and max 8 give
		// 800.
		size.y = infiniteScroll.itemScale * _max;
		scrollRect.content.sizeDelta = size;
	}

	public void OnUpdateItem(int rowIndex, GameObject row)
	{
		// Indices outside 0..max-1 have no data, so those rows are hidden.
		if(rowIndex < 0 || rowIndex >= _max){
			row.SetActive(false);
			return;
		}
		row.SetActive(true);
		WeaponChangeUIScrollItem weaponChangeUIScrollItem = row.GetComponent<WeaponChangeUIScrollItem>();
		WeaponChangeUnitData data = _weaponChangeUI.GetWeaponChangeUnitData (rowIndex);
		// The int type is cast to the item's EquipBtnType enum, so it must hold one of that enum's
		// values.
		weaponChangeUIScrollItem.Setup(data.zalvanoEquipData, data.slotIIndex, data.currentSlotIndex, data.currentWeaponAtk, (WeaponChangeUIScrollItem.EquipBtnType)data.type);
	}
	#endregion
}

public class WeaponChangeUnitData
{
	public ZalvanoEquipData zalvanoEquipData;
	public int slotIIndex;
	public int currentSlotIndex;
	public int currentWeaponAtk;
	public int type;
}
