/*
 * Shows one log line in the feed. Setup fills the text according to the message type and loads a
 * matching icon under the text. On enable the item becomes opaque and schedules a fade after five
 * seconds, while DisableItem starts the same fade at once. The fade takes 0.3 s; after 0.35 s the
 * object goes back to the pool through goData, which Setup must have set first.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using MovementEffects;

public class LogUIItem : MonoBehaviour {
	public Text itemText;
	public CanvasGroup canvasGroup;
	public GameObjectPoolData goData;

	private const string LOGUI_MSG_EXP_SP = "LOGUI_MSG_EXP_SP";
	private const string LOGUI_MSG_ITEM = "LOGUI_MSG_ITEM";
	private const string LOGUI_MSG_WEAPON = "LOGUI_MSG_WEAPON";

	private MovementEffects.CoroutineHandle coroutineStartDelayDisableItem;
	private MovementEffects.CoroutineHandle coroutineStartDisableItem;

	private GameObject tmpIcon;

	public void Setup(GameObjectPoolData goData, params object[] args)
	{
		// Removes the icon left from this pooled object's previous use before a new one loads.
		Destroy(tmpIcon);
		this.goData = goData;
		// args[0] picks the layout, and the remaining arguments are read by position. SP takes a
		// count, ITEM takes a name, count and icon name, and WEAPON takes a name and icon name. An
		// array shorter than its layout throws.
		switch((LogUIItemType)args[0])
		{
			case LogUIItemType.SP:
			{
				string spCount = args[1].ToString();
				itemText.text = string.Format(LocalizationManager.instance.GetString(LOGUI_MSG_EXP_SP), spCount);
				ResourceManager.instance.LoadGameObject<Transform>("ItemIcon/crystal", delegate (Transform transIcon) {
					tmpIcon = transIcon.gameObject;
 					transIcon.SetParent(itemText.transform, false);
					transIcon.localPosition = new Vector3(-125f, 0f, 0f);
				}, gameObject);
				break;
			}
			case LogUIItemType.ITEM:
			{
				string name = args[1].ToString();
				string count = args[2].ToString();
				string iconName = args[3].ToString();
				itemText.text = string.Format(LocalizationManager.instance.GetString(LOGUI_MSG_ITEM), name, count);
				ResourceManager.instance.LoadGameObject<Transform>("ItemIcon/" + iconName, delegate (Transform transIcon) {
					tmpIcon = transIcon.gameObject;
					transIcon.SetParent(itemText.transform, false);
					transIcon.localPosition = new Vector3(-125, 0, 0);
					transIcon.localScale = new Vector3(0.5f, 0.5f, 1);
				}, gameObject);
				break;
			}
			case LogUIItemType.WEAPON:
			{
				string name = args[1].ToString();
				string iconName = args[2].ToString();
				itemText.text = string.Format(LocalizationManager.instance.GetString(LOGUI_MSG_WEAPON), name);
				ResourceManager.instance.LoadGameObject<Transform>("WeaponIcon/" + iconName, delegate (Transform transIcon) {
					tmpIcon = transIcon.gameObject;
					transIcon.SetParent(itemText.transform, false);
					transIcon.localPosition = new Vector3(-135, 0, 0);
					transIcon.localScale = new Vector3(0.3f, 0.3f, 1);
				}, gameObject);
				break;
			}
			default:
			{
				Debug.LogError("AddLog: error type, args[0]=" + args[0]);
				break;
			}
		}
	}

	private void OnEnable ()
	{
		// The previous fade left alpha at 0 when the object went back to the pool, so it is reset
		// here.
		canvasGroup.alpha = 1f;
		coroutineStartDelayDisableItem = Timing.RunCoroutine(StartDelayDisableItem());
	}

	private void OnDisable ()
	{
		Timing.KillCoroutines(coroutineStartDelayDisableItem);
	}

	public void DisableItem ()
	{
		coroutineStartDisableItem = Timing.RunCoroutine(StartDisableItem());
	}
	private IEnumerator<float> StartDelayDisableItem()
	{
		yield return Timing.WaitForSeconds(5f);
		coroutineStartDisableItem = Timing.RunCoroutine(StartDisableItem());
	}

	private IEnumerator<float> StartDisableItem()
	{
		LeanTween.alphaCanvas(canvasGroup, 0f, 0.3f);
		// Waits slightly longer than the 0.3 s tween so the fade finishes before the pool disables
		// the object.
		yield return Timing.WaitForSeconds(0.35f);
		GameObjectPoolManager.instance.DisableGameObject(goData);
	}

}
