/*
 * Boss attack loop that starts the boss-battle tutorial once. Each cycle then waits aspd seconds
 * and any pause, and fires one of three attack triggers with equal chance. Dying sets isSkillKill
 * to false.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using MovementEffects;

public class BattleBoss_Fairy02 : BattleBossBase
{
	protected static readonly int HASH_IS_ATK2 = Animator.StringToHash("isAtk2");
	protected static readonly int HASH_IS_ATK3 = Animator.StringToHash("isAtk3");
	
	protected override IEnumerator<float> StartAtk()
	{
		int randomIdx = 0;

		//first tutorial
		Timing.RunCoroutine(TutorialManager.instance.StartTutorial(TutorialManager.TUTORIAL_STATE.BOSS_BATTLE));
		while (isAttack)
		{
			if (!isPauseAttack)
			{
				yield return Timing.WaitForSeconds(aspd);

                //wait for stun state
                while (isPauseAttack)
                {
                    yield return Timing.WaitForOneFrame;
                }

                if (IsStopAttack()) yield break;

				// The integer overload excludes 3, so the values are 0, 1 and 2, each with a
				// one-third chance.
				randomIdx = UnityEngine.Random.Range(0, 3);
				if (randomIdx == 0)
				{
					animator.SetTrigger(HASH_IS_ATK);
				}
				else if (randomIdx == 1)
				{
					animator.SetTrigger(HASH_IS_ATK2);
				}
				else
				{
					animator.SetTrigger(HASH_IS_ATK3);
				}
			}
			
			yield return Timing.WaitForOneFrame;
		}
	}
	
	protected override void OnBattleMobDieEvent(params object[] args)
	{
		isSkillKill = false;
	}
}
