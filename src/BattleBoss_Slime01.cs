/*
 * Boss attack loop that fires the attack trigger every aspd seconds. It waits out any pause before
 * firing and stops once IsStopAttack returns true.
 */
using System.Collections.Generic;
using System.Collections;
using MovementEffects;
using UnityEngine;

public class BattleBoss_Slime01 : BattleBossBase
{
    protected static readonly int HASH_ATK = Animator.StringToHash("atk");

    protected override IEnumerator<float> StartAtk()
    {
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

                if (IsStopAttack())
                    yield break;

                animator.SetTrigger(HASH_IS_ATK);
            }

            yield return Timing.WaitForOneFrame;
        }
    }
}
