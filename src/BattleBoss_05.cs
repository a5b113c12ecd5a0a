/*
 * Gives a mob a flee timer: Start announces the full fleeTime over BattleMobFleeTime and starts a
 * one-second countdown coroutine. At zero the mob is flagged as fled, its HP is forced to zero,
 * BattleMobFlee is sent and the flee animation plays, after which Update skips the base logic.
 * OnDestroy stops the countdown and sends the flee-time event with false.
 */
using UnityEngine;
using System.Collections;
using MovementEffects;
using System.Collections.Generic;

public class BattleBoss_05 : BattleMobData
{
	protected static readonly int HASH_FLEE = Animator.StringToHash("flee");
	
	public float fleeTime = 20;
	private float fleeCountdownTime;
	private bool isFlee;
	private CoroutineHandle coroutineCountdown;
	
	public override void Start()
	{
		base.Start();
		
		//start 20 second flee time
		fleeCountdownTime = fleeTime;
		EventManager.instance.SendEvent(EventManager.EventID.BattleMobFleeTime, true, fleeCountdownTime);
		// The countdown runs every second while HP stays above zero, so killing the boss first
		// ends it silently; destroying it stops it.
		coroutineCountdown = Timing.RunCoroutine(StartCountdownFleeTime());
	}
	
	override public void OnDestroy()
	{
		base.OnDestroy();
		Timing.KillCoroutines(coroutineCountdown);
		
		EventManager.instance.SendEvent(EventManager.EventID.BattleMobFleeTime, false);
	}
	
	IEnumerator<float> StartCountdownFleeTime()
	{
		//start countdown
		while (currentHp > 0)
		{
			yield return Timing.WaitForSeconds(1.0f);
			
			// HP is checked again after the wait because it may reach zero during that second; in
			// that case no tick is sent and the loop exits.
			if (currentHp > 0)
			{
				fleeCountdownTime -= 1;
				EventManager.instance.SendEvent(EventManager.EventID.BattleMobFleeTime, true, fleeCountdownTime);
				
	   			if (fleeCountdownTime <= 0)
	   			{
	   				isFlee = true;
	   				currentHp = 0;
	   				
	   				EventManager.instance.SendEvent(EventManager.EventID.BattleMobFlee);
					animator.Play(HASH_FLEE);
	   			}
			}
		}
	}
	
	protected override void Update()
	{
		if (isFlee) return;
		
		base.Update();
	}
}
