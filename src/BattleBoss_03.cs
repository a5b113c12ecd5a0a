/*
 * Boss that pairs BattleBossBase's pause and stop flags with a plain timed attack. StartAtk starts
 * the boss battle tutorial, then triggers the attack animation every aspd seconds once no pause is
 * active, until IsStopAttack reports true.
 */
using System.Collections.Generic;
using MovementEffects;

/// <summary>
/// 遺跡03的boss
/// </summary>
public class BattleBoss_03 : BattleBossBase
{
    protected static readonly int HASH_ATK = UnityEngine.Animator.StringToHash("atk");

    protected override IEnumerator<float> StartAtk()
    {
        Timing.RunCoroutine(TutorialManager.instance.StartTutorial(TutorialManager.TUTORIAL_STATE.BOSS_BATTLE));

        while (isAttack)
        {
            if (!isPauseAttack)
            {
                yield return Timing.WaitForSeconds(aspd);

                while (isPauseAttack)
                {
                    yield return Timing.WaitForOneFrame;
                }

                if (IsStopAttack())
                    yield break;

                animator.SetTrigger(HASH_IS_ATK);
            }

            yield return Timing.WaitForOneFrame;
        }
    }

	/// <summary>
	/// Replaces the base die handler; only isSkillKill is cleared.
	/// </summary>
	protected override void OnBattleMobDieEvent(params object[] args)
	{
        // skill chain
        isSkillKill = false;
	}
}
