/*
 * Sets up a settings row from the MoonMoon flag once at Start. When the flag is set, the toggle
 * shows and the button is off; otherwise the unlock text and button show. A click closes this UI
 * with a fade and sends the event that opens the shop.
 */
using UnityEngine;
using UnityEngine.UI;

public class SettingsMoonMoonItemUI : MonoBehaviour
{
	public Button button;
	public GameObject toggleSlider;
	public GameObject textUnlockMoonMoon;


	void Start()
	{
		if(ZalvanoPlayerData.instance.MoonMoon)
		{
			button.enabled = false;
			toggleSlider.SetActive(true);
			textUnlockMoonMoon.SetActive(false);
		}
		else
		{
			button.enabled = true;
			toggleSlider.SetActive(false);
			textUnlockMoonMoon.SetActive(true);
		}
	}

	public void OnClickUnlockMoonMoon()
	{
		UIManager.instance.CloseCurrentUI(null, UIManager.TransferEffect.FADE);
		EventManager.instance.SendEvent(EventManager.EventID.MenuUiOpenShop, new object[0]);
	}
}
