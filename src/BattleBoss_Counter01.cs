/*
 * Boss that takes a counter stance when its HP crosses 75% and 30% of hp. Each hit goes through
 * CalculateDamage, which subtracts HP and calls UpdateBossState; a threshold crossing plays the
 * skill animation. The OnAnimSkillEnd animation event then turns on the defense state, where
 * damage drops to a tenth and normal attacks are held. While the boss defends, every tenth counted
 * hit launches a counter attack through StartAtk2. A player skill with index 0 breaks the stance,
 * and the next hit after that plays the interrupt animation.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using MovementEffects;

public class BattleBoss_Counter01 : BattleBossBase
{
    const string BOSS_STATE_MSG_COUNTER = "BOSS_STATE_MSG_COUNTER";

    protected static readonly int HASH_SKILL = Animator.StringToHash("skill");
    protected static readonly int HASH_INTERRUPT = Animator.StringToHash("interrupt");

    /// <summary>
    /// Values rise in order, so currentHpState &gt; nextState detects a drop into a lower band.
    /// </summary>
    enum Boss_HP_State
    {
        HP_0,
        HP_30,
        HP_75,
        HP_100,
    }

    private bool isDefenseState = false;
    private bool isSkillBreak;
    private Boss_HP_State currentHpState;

    private float HP_PERCENT75;
    private float HP_PERCENT30;

    private int counterCount;

    protected CoroutineHandle coroutineStartAtk2;

    private bool isSkillPlaying;
    private bool isAtk2;

    public override void Start()
    {
        base.Start();

        isDefenseState = false;
        currentHpState = Boss_HP_State.HP_100;

        HP_PERCENT75 = hp * 0.75f;
        HP_PERCENT30 = hp * 0.3f;
    }

    public override int CalculateDamage(int damage)
    {
        if (isDefenseState)
        {
            // The cast truncates, so a 15-damage hit becomes 1 and any hit below 10 becomes 0.
            damage = (int)(damage * 0.1f);
        }

        currentHp -= damage;

        UpdateBossState();

        return damage;
    }

    protected override IEnumerator<float> StartAtk()
    {
        while (isAttack)
        {
            // Attacks are held while the skill plays or the boss defends. The flags are checked
            // again after the wait because they can change during it.
            if (!isSkillPlaying && !isDefenseState && !isPauseAttack)
            {
                yield return Timing.WaitForSeconds(aspd);
                if (IsStopAttack())
                    yield break;

                if (!isSkillPlaying && !isDefenseState && !isPauseAttack)
                    animator.SetTrigger(HASH_IS_ATK);
            }

            yield return Timing.WaitForOneFrame;
        }
    }

    protected override void OnBattleSkillStart(params object[] args)
    {
        base.OnBattleSkillStart(args);
        // args[0] is read as the skill index, and only index 0 breaks the stance.
        if ((isDefenseState) && (int)args[0] == 0)
        {
            isDefenseState = false;
            isSkillBreak = true;
            EventManager.instance.SendEvent(EventManager.EventID.CloseBossSkillEffectUI);
        }
    }

    private void UpdateBossState()
    {
        Boss_HP_State nextState = Boss_HP_State.HP_100;

        if (currentHp <= 0)
        {
            currentHpState = Boss_HP_State.HP_0;

            return;

        }
        else if (currentHp <= HP_PERCENT30)
        {
            nextState = Boss_HP_State.HP_30;
        }
        else if (currentHp <= HP_PERCENT75)
        {
            nextState = Boss_HP_State.HP_75;
        }
        // While the counter attack runs, hits still lower HP but are not counted and do not change
        // state.
        if (isAtk2)
            return;
        counterCount++;

        // Example with hp 1000: a hit that leaves 740 gives HP_75, which is below HP_100, so the
        // skill starts once. Later hits in the same band go to the else branch.
        if (currentHpState > nextState)
        {
            currentHpState = nextState;

            if (!isDefenseState && !isSkillPlaying)
            {
                isSkillBreak = false;
                isSkillPlaying = true;

                animator.Play(HASH_SKILL);


            }

        }
        else
        {
            if (isSkillBreak)
            {
                isSkillBreak = false;
                animator.Play(HASH_INTERRUPT);
            }
            else
            {
                // counterCount is reset to 0 when the stance begins, so the 10th, 20th and later
                // counted hits while defending each start a counter attack, replacing any that is
                // still running.
                if ((counterCount >= 10) && (counterCount % 10 == 0) && (isDefenseState))
                {

                    if (coroutineStartAtk2.IsValid)
                        Timing.KillCoroutines(coroutineStartAtk2);
                    coroutineStartAtk2 = Timing.RunCoroutine(StartAtk2());

                }
            }
        }
    }


    IEnumerator<float> StartAtk2()
    {
        isAtk2 = true;
        animator.SetTrigger(HASH_IS_ATK);
        yield return Timing.WaitForSeconds(0.8f);
        if (IsStopAttack())
            yield break;
        float randomFloatVal = UnityEngine.Random.Range(0.9f, 1.1f);
        EventManager.instance.SendEvent(EventManager.EventID.BattleBossAtk, atk * randomFloatVal);
    }

    protected override void OnBattleMobDieEvent(params object[] args)
    {

    }

    public override void OnDestroy()
    {
        Timing.KillCoroutines(coroutineStartAtk2);
        Timing.KillCoroutines(coroutineStartAtk);

        EventManager.instance.SendEvent(EventManager.EventID.CloseBossSkillEffectUI);

        base.OnDestroy();
    }

    public void OnAnimSkillEnd()
    {
        counterCount = 0;
        isDefenseState = true;

        // isSkillPlaying clears only when this UI callback runs, so attacks stay held until the
        // panel has opened.
        UIManager.instance.OpenUI<BossSkillEffectUI>("UI/ui_boss_skill_effect", (comp) =>
        {
            comp.Setup(LocalizationManager.instance.GetString(BOSS_STATE_MSG_COUNTER), null);

            isSkillPlaying = false;
        });
    }

    public void OnAnimAtk2End()
    {
        isAtk2 = false;
    }
}
