/*
 * Boss that charges a smash after every three normal attacks. StartAtk alternates between normal
 * attacks, counted in attackCount, and a charge cycle chosen by StartCharge, which resets the
 * count. The charge shows the skill UI and waits ChargeTime. If the boss is still charging, it
 * then plays the smash and sends atk times a random 0.9 to 1.1 factor times MagnifyingPower. A
 * player skill with index 0 that ends during the charge interrupts it, and so does any other skill
 * that ends while charging once HP is zero.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using MovementEffects;

public class BattleBoss_Smash01 : BattleBossBase
{
    const string BOSS_STATE_MSG_SMASH = "BOSS_STATE_MSG_SMASH";

    protected static readonly int HASH_IS_SKILL = Animator.StringToHash("isSkill");
    protected static readonly int HASH_IS_SMASH = Animator.StringToHash("isSmash");
    protected static readonly int HASH_IS_INTERRUPT = Animator.StringToHash("isInterrupt");

    public float ChargeTime = 5;
    public float MagnifyingPower = 3;

    /// <summary>
    /// Normal attacks are counted after they fire, so the charge begins on the fourth cycle.
    /// </summary>
    const int attacksBeforeCharge = 3;
    private int attackCount;
    private bool isCharging = false;
    private int skillIndex = -1;

    protected override IEnumerator<float> StartAtk()
    {
        while (isAttack)
        {
            // StartCharge resets attackCount when it returns true, so this check also uses up the
            // count. Because of short-circuiting, it runs only when the boss is not paused.
            if (!isPauseAttack && StartCharge())
            {
                //waitting attack time
                yield return Timing.WaitForSeconds(aspd);
                if (IsStopAttack()) yield break;

                //enable charge
                SetChargeState(true);

                //start charging anim
                animator.SetBool(HASH_IS_SKILL, true);
                UIManager.instance.OpenUI<BossSkillEffectUI>("UI/ui_boss_skill_effect", (comp) =>
                {
                    comp.Setup(LocalizationManager.instance.GetString(BOSS_STATE_MSG_SMASH), null);
                });

                //charging to smash时间
                yield return Timing.WaitForSeconds(ChargeTime);
                if (IsStopAttack()) yield break;

                //show smash anim
                if (isCharging)
                {
                    animator.SetTrigger(HASH_IS_SMASH);
                    yield return Timing.WaitForSeconds(0.6f);

                    //damage sena only time
                    float randomFloatVal = UnityEngine.Random.Range(0.9f, 1.1f);
                    // Example: with atk 100, a roll of 1.0 and MagnifyingPower 3, the smash deals
                    // 300.
                    EventManager.instance.SendEvent(EventManager.EventID.BattleBossAtk, atk * randomFloatVal * MagnifyingPower);

                    //disable charge
                    SetChargeState(false);
                }

                animator.ResetTrigger(HASH_IS_HIT);
                animator.SetBool(HASH_IS_SKILL, false);
            }
            else if(!isPauseAttack)
            {
                yield return Timing.WaitForSeconds(aspd);

                if (IsStopAttack()) yield break;

                animator.SetTrigger(HASH_IS_ATK);

                attackCount++;
            }

            yield return Timing.WaitForOneFrame;
        }
    }

    private bool StartCharge()
    {
        if (attackCount >= attacksBeforeCharge)
        {
            attackCount = 0;
            return true;
        }

        return false;
    }

    private void SetChargeState(bool p_isCharging)
    {
        // Repeated states are ignored, so the close-UI event goes out only on a real change from
        // charging to idle.
        if (isCharging == p_isCharging) return;

        isCharging = p_isCharging;
        if (!isCharging)
        {
            EventManager.instance.SendEvent(EventManager.EventID.CloseBossSkillEffectUI);
        }
    }

    protected override void OnBattleSkillStart(params object[] args)
    {
        skillIndex = -1;
        base.OnBattleSkillStart(args);
        // args[0] is the skill index that OnBattleSkillEnd compares against.
        skillIndex = (int)args[0];
    }

    protected override void OnBattleSkillEnd(params object[] args)
    {
        base.OnBattleSkillEnd();
        // Index 0 cancels the charge and sends the close-UI event once more, after SetChargeState
        // has already sent it.
        if (skillIndex == 0 && isCharging)
        {
            animator.SetBool(HASH_IS_SKILL, false);
            animator.SetTrigger(HASH_IS_INTERRUPT);
            SetChargeState(false);

            EventManager.instance.SendEvent(EventManager.EventID.CloseBossSkillEffectUI);
        }
        else if (skillIndex != 0 && isCharging && currentHp <= 0)
        {
            animator.SetBool(HASH_IS_SKILL, false);
            animator.SetTrigger(HASH_IS_INTERRUPT);
            SetChargeState(false);
        }
    }

    protected override void OnBattleMobDieEvent(params object[] args)
    {

    }

    public override void OnDestroy()
    {
        EventManager.instance.SendEvent(EventManager.EventID.CloseBossSkillEffectUI);

        base.OnDestroy();
        Timing.KillCoroutines(coroutineStartAtk);
    }
}
