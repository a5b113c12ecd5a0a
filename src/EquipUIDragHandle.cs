/*
 * Sends an equip-UI drag-stop event with no arguments whenever a drag on this object ends.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class EquipUIDragHandle : MonoBehaviour, IEndDragHandler {

	public void OnEndDrag (PointerEventData data)
	{
		EventManager.instance.SendEvent (EventManager.EventID.EquipUiDragingStop);
	}
}
