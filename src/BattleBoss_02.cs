/*
 * Boss that layers defense and break phases on BattleBossBase's attack loop. Each hit goes through
 * CalculateDamage, which scales the damage by phase and then calls UpdateBossState. When HP drops
 * into a new band (80% or 30% of max), the boss enters DEFENSE, which cuts damage to 10% and opens
 * the effect UI. If skill index 0 starts during DEFENSE, the next hit that stays in the same band
 * ends DEFENSE and starts BREAK, which doubles damage for 10 seconds before the boss returns to
 * NORMAL. StartAtk triggers the attack animation every aspd seconds, except while the effect UI is
 * open, during BREAK or during a pause.
 */
using MovementEffects;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 遺跡02的姑菇王boss
/// </summary>
public class BattleBoss_02 : BattleBossBase
{
    protected static readonly int HASH_IS_DEFENSE = Animator.StringToHash("isDefense");
    protected static readonly int HASH_IS_REVERT = Animator.StringToHash("isRevert");
    protected static readonly int HASH_BREAK = Animator.StringToHash("break");

    const string BOSS_STATE_MSG_DEFENSE = "BOSS_STATE_MSG_DEFENSE";

    enum Boss_HP_State
    {
        HP_0,           // 死亡
        HP_30,          // 30% HP
        HP_80,          // 80% HP
        HP_100,         // 當前HP
    }

    enum Boss_State
    {
        NORMAL,         // 一般狀態
        DEFENSE,        // 防禦狀態, 傷害變為10%
        BREAK,          // 破防狀態, 傷害變為200%
    }

    Boss_State currentState;
    Boss_HP_State currentHpState;
    float hpPercent80;
    float hpPercent30;

    bool isShowSkillEffect;
    bool isSkillBreak;

    CoroutineHandle coroutineHandleStartBreakState;
    CoroutineHandle coroutineHandleStartDefenseState;

    public override void Start()
    {
        base.Start();

        currentState = Boss_State.NORMAL;
        currentHpState = Boss_HP_State.HP_100;
        hpPercent80 = hp * 0.8f;
        hpPercent30 = hp * 0.3f;
    }

    public override int CalculateDamage(int damage)
    {
        // While a break is pending, the hit takes its full damage with no phase scaling, including
        // the hit that turns DEFENSE into BREAK.
        if (isSkillBreak)
        {
            // 打斷攻擊existed
        }
        else
        {
            switch (currentState)
            {
                case Boss_State.DEFENSE:
                    // Example: 57 × 0.1 = 5.7, and the cast truncates it to 5. Any hit below 10
                    // becomes 0.
                    damage = (int)(damage * 0.1f);
                    break;

                case Boss_State.BREAK:
                    damage = damage * 2;
                    break;
                default:
                    break;
            }

        }

        currentHp -= damage;
        UpdateBossState();
        return damage;
    }

    /// <summary>
    /// 每 aspd秒 觸發一次
    /// 施放臨時大招覆蓋掉普通大招, 並中斷此方法
    /// </summary>
    /// <returns></returns>
    protected override IEnumerator<float> StartAtk()
    {
        while (isAttack)
        {
            // 被大招打中的時候不能做任何action
            if (!isShowSkillEffect && currentState != Boss_State.BREAK && !isPauseAttack)
            {
                yield return Timing.WaitForSeconds(aspd);

                // After the aspd wait, the loop holds while paused or broken, so an attack that is
                // due fires after the pause or break ends instead of being dropped.
                while (isPauseAttack || currentState == Boss_State.BREAK)
                {
                    yield return Timing.WaitForOneFrame;
                }

                if (IsStopAttack())
                    yield break;

                animator.SetTrigger(HASH_IS_ATK);
            }

            yield return Timing.WaitForOneFrame;
        }

        // Leaving the loop closes any open boss skill effect UI.
        EventManager.instance.SendEvent(EventManager.EventID.CloseBossSkillEffectUI);
    }

    protected override void OnBattleSkillStart(params object[] args)
    {
        base.OnBattleSkillStart(args);

        // Only skill index 0 arms the break, and only while DEFENSE is active. The switch to BREAK
        // waits for the next hit in UpdateBossState.
        int index = (int)args[0];
        if (index == 0)
        {
            if (currentState == Boss_State.DEFENSE)
            {
                isSkillBreak = true;
            }
        }
    }

    void UpdateBossState()
    {
        // The default of HP_100 covers HP above 80%. Example with hp 1000: the thresholds are 800
        // and 300, and a hit to 790 moves the band from HP_100 to HP_80 and starts DEFENSE.
        Boss_HP_State nextHpState = Boss_HP_State.HP_100;
        // At zero HP the band is set to HP_0 and the method returns early, so the killing hit
        // starts neither defense nor break.
        if (currentHp <= 0)
        {
            currentHpState = Boss_HP_State.HP_0;
            return;
        }
        else if (currentHp <= hpPercent30)
        {
            nextHpState = Boss_HP_State.HP_30;
        }
        else if (currentHp <= hpPercent80)
        {
            nextHpState = Boss_HP_State.HP_80;
        }

        // 狀態有改變
        if (currentHpState != nextHpState)
        {
            currentHpState = nextHpState;

            // 破防狀態中不會進入防禦狀態
            if (this.currentState != Boss_State.BREAK)
                coroutineHandleStartDefenseState = Timing.RunCoroutine(StartDefenseState());
        }
        else
        {
            // A break only happens on a hit that leaves the band unchanged. If the armed hit also
            // crosses a band, DEFENSE starts again and isSkillBreak stays set.
            if (isSkillBreak && this.currentState == Boss_State.DEFENSE)
            {
                isSkillBreak = false;

                EventManager.instance.SendEvent(EventManager.EventID.CloseBossSkillEffectUI);

                coroutineHandleStartBreakState = Timing.RunCoroutine(StartBreakState());
            }
        }
    }

    /// <summary>
    /// 開始防禦狀態
    /// </summary>
    IEnumerator<float> StartDefenseState()
    {
        Timing.RunCoroutine(TutorialManager.instance.StartTutorial(TutorialManager.TUTORIAL_STATE.SKILL_BREAK));

        currentState = Boss_State.DEFENSE;
        animator.SetTrigger(HASH_IS_DEFENSE);
        isShowSkillEffect = true;
        UIManager.instance.OpenUI<BossSkillEffectUI>("UI/ui_boss_skill_effect", (comp) => {
            comp.Setup(LocalizationManager.instance.GetString(BOSS_STATE_MSG_DEFENSE), () => {
                // isShowSkillEffect is cleared only when the UI closes and calls back; until then
                // StartAtk starts no new attack cycle.
                isShowSkillEffect = false;
            });
        }, UIManager.TransferEffect.NONE, false);

        yield return Timing.WaitForOneFrame;
    }

    /// <summary>
    /// 開始破防狀態
    /// </summary>
    IEnumerator<float> StartBreakState()
    {
        currentState = Boss_State.BREAK;
        animator.Play(HASH_BREAK);

        yield return Timing.WaitForSeconds(10);
        // The boss returns to NORMAL only if it is still in BREAK after the 10 seconds. A dead
        // boss gets no revert animation.
        if (currentState == Boss_State.BREAK)
        {
            currentState = Boss_State.NORMAL;
            if (currentHp > 0)
                animator.SetTrigger(HASH_IS_REVERT);
        }
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        Timing.KillCoroutines(coroutineHandleStartBreakState);
        Timing.KillCoroutines(coroutineHandleStartDefenseState);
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
