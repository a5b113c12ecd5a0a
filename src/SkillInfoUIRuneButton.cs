/*
 * Drives one rune button in the skill info screen. The full Setup stores the index, id, callback
 * and two sprites and shows the new-rune tip from TipManager, while the short Setup only swaps the
 * sprites. SetLock and SetSelect change interactability, the lock image and the sprite. A click
 * reports the index and id to the callback, hides the tip and stores 1 under TipManager's rune key
 * formatted with the id.
 */
using UnityEngine;
using UnityEngine.UI;

public class SkillInfoUIRuneButton : MonoBehaviour 
{
	public delegate void Callback(int index, int id);

	private const string SOUNDFX_BTN_SOUND_CLICK = "btn_click";

	public Button button;
	public GameObject imageLock;
	public GameObject imageTip;

	private Sprite spriteButtonNormal;
	private Sprite spriteButtonSelect;
	private int btnIndex;
	private int id;
	private Callback btnCallback;

	public void Setup(int index, int id, Callback cb, Sprite spriteButtonNormal, Sprite spriteButtonSelect)
	{
		this.btnIndex = index;
		this.id = id;
		this.btnCallback = cb;

		this.spriteButtonNormal = spriteButtonNormal;
		this.spriteButtonSelect = spriteButtonSelect;

		this.button.image.sprite = spriteButtonNormal;
		this.imageTip.SetActive (TipManager.instance.CheckSingleRuneTip (this.id));
	}

	/// <summary>
	/// Leaves the callback as it was, so a click only logs a warning unless the full Setup ran
	/// first.
	/// </summary>
	public void Setup(Sprite spriteButtonNormal, Sprite spriteButtonSelect)
	{
		this.spriteButtonNormal = spriteButtonNormal;
		this.spriteButtonSelect = spriteButtonSelect;

		this.button.image.sprite = spriteButtonNormal;
	}

	public void SetLock(bool enable)
	{
		if(enable)
		{
			this.button.interactable = false;
			this.imageLock.SetActive(true);
		}
		else
		{
			this.button.interactable = true;
			this.imageLock.SetActive(false);
		}
	}

	public void SetSelect(bool enable)
	{
		if(enable)
		{
			this.button.image.sprite = spriteButtonSelect;
		}
		else
		{
			this.button.image.sprite = spriteButtonNormal;
		}
	}

	public void OnClickBtn()
	{
		if(btnCallback != null)
		{
			SoundManager.instance.PlaySound(SOUNDFX_BTN_SOUND_CLICK);

			btnCallback(btnIndex, id);
			this.imageTip.SetActive(false);

			// Writes 1 to the PlayerPrefs key built from KEY_TIP_RUNE_NEW and this button's id.
			PlayerPrefs.SetInt (string.Format (TipManager.instance.KEY_TIP_RUNE_NEW, id), 1);

		}
		else
		{
			Debug.LogWarning("OnClickBtn: btnCallback is null");
		}
	}
}
