/*
 * Hides its own object on Awake when the player's restoration list is empty.
 */
using UnityEngine;

public class SettingsRestoringItemUI : MonoBehaviour {
	private void Awake()
	{
		if(ZalvanoPlayerData.instance.ListRestoration.Count == 0)
		{
			this.gameObject.SetActive(false);
		}
	}
}
