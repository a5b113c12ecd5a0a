/*
 * Receives animation events on the chest screen and passes them to ShopChestUI. It reveals the
 * reward, finishes the layout hide, reopens touch and plays sounds, playing a star sound only for
 * an index within the drawn rank.
 */
using UnityEngine;

public class ShopChestUIAnimEvent : MonoBehaviour {
	public ShopChestUI shopChestUI;
	public void OnAnimationShowReward()
	{
		shopChestUI.ActiveReward();
	}

	public void OnAnimatioHideLayout2()
	{
		shopChestUI.HideLayout2AnimDone();
	}

	public void OnAnimationEnd()
	{
		shopChestUI.CanTouch = true;
	}

	public void OnAnimPlaySound(string soundName)
	{
		SoundManager.instance.PlaySound(soundName);
	}

	private const string SOUND_STAR = "Chest_star";

	public void OnAnimPlayStarsSound(int idx)
	{
		if(shopChestUI.CanPlayStarSound(idx))
		{
			SoundManager.instance.PlaySound(SOUND_STAR);
		}
	}

}
