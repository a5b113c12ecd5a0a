/*
 * Boss that raises a damage shell each time its HP first drops to 70% or to 30% of max HP.
 * CalculateDamage subtracts HP and calls UpdateBossState, which compares the current HP band with
 * the band that last raised a shell; on a change it raises the shell and opens the boss skill
 * effect UI. While the shell is up, hits deal 0 and play no hit animation, and a player skill
 * start drops the shell. StartAtk sends a BattleBossAtk event every aspd plus 0.5 seconds, and
 * skips a cycle while isShowSkillEffect is set by the effect UI or by a partner attack.
 */
using System.Collections.Generic;
using UnityEngine;
using MovementEffects;

/// <summary>
/// 遺跡01關的3個姑菇王
/// </summary>
public class BattleBoss_01 : BattleMobData
{
    enum Boss_State
    {
        HP_0,
        HP_5,
        HP_30,
        HP_70,
        HP_100,
    }
    static readonly int HASH_BOSS01_SKILL = Animator.StringToHash("anim_boss01_skill");

    float hpPercent70;
    float hpPercent30;
    float hpPercent5;
    bool isAttack = true;
    bool isShellActivate;
    /// <summary>
    /// currentState is the band for the current HP, and currentShellState is the band that last
    /// raised a shell. Because the two are compared, each band raises a shell only once.
    /// </summary>
    Boss_State currentState;
    Boss_State currentShellState;
    CoroutineHandle coroutineStartAtk;

    bool isShowSkillEffect;

    public override void Start()
    {
		Debug.LogError("舊版姑菇王AI, 不再使用");
        base.Start();

        hpPercent70 = hp * 0.7f;
        hpPercent30 = hp * 0.3f;
        currentState = Boss_State.HP_100;
        currentShellState = Boss_State.HP_100;
        coroutineStartAtk = Timing.RunCoroutine(StartAtk());

        EventManager.instance.RegisterEvent(EventManager.EventID.BattleCharacterDie, OnBattleCharacterDie);
        EventManager.instance.RegisterEvent(EventManager.EventID.BattleCharacterContinue, OnBattleCharacterContinue);
        EventManager.instance.RegisterEvent(EventManager.EventID.BattlePartnerAttackStart, OnPartnerAttackStart);
        EventManager.instance.RegisterEvent(EventManager.EventID.BattlePartnerAttackEnd, OnPartnerAttackEnd);

    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        Timing.KillCoroutines(coroutineStartAtk);
        EventManager.instance.UnRegisterEvent(EventManager.EventID.BattleCharacterDie, OnBattleCharacterDie);
        EventManager.instance.UnRegisterEvent(EventManager.EventID.BattleCharacterContinue, OnBattleCharacterContinue);
        EventManager.instance.UnRegisterEvent(EventManager.EventID.BattlePartnerAttackStart, OnPartnerAttackStart);
        EventManager.instance.UnRegisterEvent(EventManager.EventID.BattlePartnerAttackEnd, OnPartnerAttackEnd);
    }

    protected override void OnBattleMobHitEvent(params object[] args)
    {
        // There is no hit reaction while the shell absorbs the damage, and none once HP is zero.
        if (!isShellActivate)
        {
			if (currentHp > 0)
	            animator.SetTrigger(HASH_IS_HIT);
        }
    }
    
    public override int CalculateDamage(int damage)
    {
        // The shell check comes before the subtraction, so a shielded hit leaves both HP and the
        // band unchanged.
        if (isShellActivate)
            return 0;

        currentHp -= damage;
        UpdateBossState();

        return damage;
    }

    protected override void OnBattleSkillStart(params object[] args)
    {
        base.OnBattleSkillStart(args);

        if (isShellActivate)
            isShellActivate = false;
    }

    void OnBattleCharacterDie(params object[] args)
    {
        isAttack = false;
    }

    void OnBattleCharacterContinue(params object[] args)
    {
        isAttack = true;
        Timing.KillCoroutines(coroutineStartAtk);
        coroutineStartAtk = Timing.RunCoroutine(StartAtk());
    }

    /// <summary>
    /// 每 aspd秒 觸發一次
    /// 施放臨時大招覆蓋掉普通大招, 並中斷此方法
    /// </summary>
    /// <returns></returns>
    IEnumerator<float> StartAtk()
    {
        while (isAttack)
        {
            // Each cycle waits aspd seconds, then, unless an effect is showing, another 0.5
            // seconds before the hit is sent. HP and isAttack are checked again after each wait
            // because either can change while waiting.
            yield return Timing.WaitForSeconds(aspd);

            // 被大招打中的時候不能做任何action
            if (!isShowSkillEffect)
            {
                if (!isAttack || currentHp <= 0)
                    yield break;

                yield return Timing.WaitForSeconds(0.5f);
                if (!isAttack || currentHp <= 0)
                    yield break;

                float randomFloatVal = Random.Range(0.9f, 1.1f);
                EventManager.instance.SendEvent(EventManager.EventID.BattleBossAtk, atk * randomFloatVal);
            }

            yield return Timing.WaitForOneFrame;
        }
    }

    /// <summary>
    /// 遺跡01關的3個姑菇王
    /// </summary>
    void UpdateBossState()
    {
        // Example with hp 100, so the thresholds are 30 and 70: a hit to 65 gives HP_70, which
        // differs from HP_100 and raises a shell, and a later hit to 60 stays in HP_70 and raises
        // none. The 30% check runs first so that 25 lands in HP_30. At zero HP the band is left as
        // it was, so the killing hit raises no shell.
        if (currentHp <= 0)
        {
            Debug.LogError("mob is dead, don't activate shell");
        }
        else if (currentHp <= hpPercent30)
        {
            currentState = Boss_State.HP_30;
        }
        else if (currentHp <= hpPercent70)
        {
            currentState = Boss_State.HP_70;
        }

        if (currentState != currentShellState)
        {
            currentShellState = currentState;
            isShellActivate = true;

            Timing.RunCoroutine(StartShowSkillEffect());
        }

        Debug.Log("UpdateBossHpState: currentState=" + currentState);
    }

    /// <summary>
    /// 顯示限定技能的動畫
    /// </summary>
    IEnumerator<float> StartShowSkillEffect()
    {
        isShowSkillEffect = true;
        // The boss skill animation is played inside the open callback, together with the UI setup.
        // OnSkillEffectFinish is handed to the UI as its close callback and clears
        // isShowSkillEffect when the UI closes.
        UIManager.instance.OpenUI<BossSkillEffectUI>("UI/ui_boss_skill_effect", (comp) => {
            comp.Setup("skill name", OnSkillEffectFinish);
            animator.Play(HASH_BOSS01_SKILL);
        }, UIManager.TransferEffect.NONE, false);
        
        yield return Timing.WaitForOneFrame;
    }

    void OnSkillEffectFinish()
    {
        isShowSkillEffect = false;
    }


    public void OnAnimInstantiateParticle(string particleName)
    {
    }

    /// <summary>
    /// 夥伴技能播放中, boss停止攻擊
    /// </summary>
    public void OnPartnerAttackStart(params object[] args)
    {
        isShowSkillEffect = true;
    }

    /// <summary>
    /// 夥伴技能播放完成
    /// </summary>
    public void OnPartnerAttackEnd(params object[] args)
    {
        isShowSkillEffect = false;
    }
}
