/*
 * Boss attack loop that first starts the boss-battle tutorial. Then, every aspd seconds and after
 * any pause ends, it fires one of two attack triggers with equal chance.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using MovementEffects;

public class BattleBoss_Fairy01 : BattleBossBase
{
	protected static readonly int HASH_IS_ATK2 = Animator.StringToHash("isAtk2");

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

				// The integer overload excludes the upper bound, so the result is 0 or 1.
				randomIdx = UnityEngine.Random.Range(0, 2);
				if (randomIdx == 0)
				{
					animator.SetTrigger(HASH_IS_ATK);
				}
				else
				{
					animator.SetTrigger(HASH_IS_ATK2);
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
