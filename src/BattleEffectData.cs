/*
 * Pooled particle effect that stops itself and returns to the pool after autoDestroyDelay seconds.
 * Setup starts both the playback and the timed release.
 */
using UnityEngine;

using System.Collections;
using System.Collections.Generic;

// can use EventManager InstantiateParticle to show effect
public class BattleEffectData : GameObjectPoolData
{
	ParticleSystem ps;
	public float autoDestroyDelay = 1.5f;
	MovementEffects.CoroutineHandle coroutineHandleStartAutoStop;

	public void Setup(string prefabName)
	{
		this.prefabName = prefabName;
		this.go = this.gameObject;
		this.isUsed = true;

		ps = GetComponent<ParticleSystem>();
		ps.Play(true);
		coroutineHandleStartAutoStop = MovementEffects.Timing.RunCoroutine(InternalStartAutoStop());
	}

	IEnumerator<float> InternalStartAutoStop()
	{
		yield return MovementEffects.Timing.WaitForSeconds(autoDestroyDelay);
		// The object may be destroyed during the wait; in that case it is left alone.
		if(!IsDestroyed)
		{
			ps.Stop(true);
			GameObjectPoolManager.instance.DisableGameObject(this);
		}


	}

	/// <summary>
	/// Killing the timer keeps the release step from running after destruction.
	/// </summary>
	protected override void OnDestroy()
	{
		base.OnDestroy();
		MovementEffects.Timing.KillCoroutines(coroutineHandleStartAutoStop);
	}
}
