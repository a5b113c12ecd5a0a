/*
 * A coin dropout that carries a violet amount. It flies to the coin target over a random 0.3 to
 * 1.3 seconds, then adds its amount through UpdateVioletAmount and deactivates.
 */
using System;
using UnityEngine;
public class VioletDropout : CoinDropout
{
	public override void Setup(long getSP, GameObjectPoolData goData)
	{
		sp = getSP;
	}

	public override void FlyToTarget()
	{
		base.gameObject.GetComponent<Animator>().enabled = false;
		LeanTween.move(base.gameObject, coinFlyTarget.position, UnityEngine.Random.Range(0.3f, 1.3f)).setEase(LeanTweenType.easeInQuart).setOnComplete(DestroyGameObject);
	}

	protected override void DestroyGameObject()
	{
		CoinDropout.playSoundCounter++;
		// The pickup counter is shared with other CoinDropout instances. With a mod of 5, the
		// sound plays on the 5th, 10th and so on.
		if (CoinDropout.playSoundCounter % ZalvanoDefineScriptableObject.instance.spSoundCounterMod == 0)
		{
			SoundManager.instance.PlaySound(SOUNDFX_GET_SP);
		}
		EventManager.instance.SendEvent(EventManager.EventID.UpdateVioletAmount, sp);
		base.gameObject.SetActive(false);
	}
}
