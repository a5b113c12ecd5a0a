/*
 * Receives animation events from the chest creature and passes them on. Camera shakes and
 * particles go out as EventManager events and sounds go to SoundManager. The ends of the level-up
 * and death clips call back into ShopChestUI to move the draw forward.
 */
using UnityEngine;

public class ShopChestMob : MonoBehaviour {
	public ShopChestUI shopChestUI;

	public void OnAnimShakeCamera(ShakeCameraParam shakeCameraParam)
	{
		EventManager.instance.SendEvent(EventManager.EventID.BattleShakeCameraEvent, new object[]
			{
				shakeCameraParam
			});
	}

	public void OnAnimPlayParticle(string particleName)
	{
		EventManager.instance.SendEvent(EventManager.EventID.InstantiateParticle, new object[]
			{
				particleName
			});
	}

	public void OnAnimPlaySound(string soundName)
	{
		SoundManager.instance.PlaySound(soundName);
	}

	public void OnAnimPlayHitSound(string soundName)
	{
		// Appends the current hit count to the name, so base name X on the second hit plays X2.
		SoundManager.instance.PlaySound(soundName + shopChestUI.ChestHitCountNow);
	}

	public void OnAnimLevelUpEnd()
	{
		shopChestUI.ChestLevelUP();
	}

	public void OnAnimLevelDieEnd()
	{
		shopChestUI.ShowLayout2();
	}
}
