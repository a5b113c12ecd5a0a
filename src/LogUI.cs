/*
 * Shows up to three pooled log entries as a stacked feed. Each message event takes an item from
 * the pool and inserts it at the top. A fourth entry is faded out. Positions are then tweened
 * again: the newest slides in from the right and older ones move up one slot.
 */
using UnityEngine;
using System.Collections.Generic;

public class LogUI : MonoBehaviour {
	public GameObject imageLogBg_0;

	private const string KEY_LOG_ITEM_NAME = "image_log_bg";

	private int[] listPos = new int[3]{ 0, 45, 90 };
	private List<LogUIItem> listLogUiItem = new List<LogUIItem>();

	private void OnEnable ()
	{
		EventManager.instance.RegisterEvent(EventManager.EventID.LogUISetMessage, OnLogUISetMessage);
	}

	private void OnDisable ()
	{
		EventManager.instance.UnRegisterEvent(EventManager.EventID.LogUISetMessage, OnLogUISetMessage);
	}

	private void OnLogUISetMessage(params object[] args)
	{
		// Drops entries the pool has already reclaimed, such as ones that faded out on their own
		// timer.
		listLogUiItem.RemoveAll(x => x.goData.isUsed == false);
		GameObjectPoolData goData = null;
		goData = GameObjectPoolManager.instance.EnableGameObject(KEY_LOG_ITEM_NAME, imageLogBg_0);
		LogUIItem newItem = goData.go.GetComponent<LogUIItem>();
		newItem.Setup(goData, args);
		listLogUiItem.Insert(0, newItem);
		if (listLogUiItem.Count > 3)
		{
			listLogUiItem[3].DisableItem();
			listLogUiItem.RemoveAt(3);
		}
		for (int i = 0; i < listLogUiItem.Count; i++)
		{
			GameObject go = listLogUiItem[i].gameObject;
			LeanTween.cancel(go);
			if (i == 0)
			{
				go.transform.localPosition = new Vector3(720f, 0f, 0f);
				LeanTween.moveLocalX(go, 0f, 0.3f);
			}
			else
			{
				// Slot i starts at listPos[i-1] and moves to listPos[i]; for example, the second
				// entry goes from y 0 to 45.
				go.transform.localPosition = new Vector3(0f, listPos[i - 1], 0f);
				LeanTween.moveLocalY(go, listPos[i], 0.3f);
			}
		}
	}

}
