/*
 * Boss that raises a hit-counting shield when its HP drops past 90%, 60% and 30% of hp.
 * CalculateDamage zeroes damage while shielded, then calls UpdateBossState, which lowers the
 * shield count by one per hit and updates BreakShieldUI; a count of zero breaks the shield.
 * StartSpell sets the count for the band and waits spellTime. If the shield still stands at the
 * end, the boss heals a tenth of hp, capped at its starting HP, and ResetShield starts another
 * round for the band HP is now in. A drop raises each band's shield at most once, tracked in
 * triggeredHpState.
 */
using System.Collections.Generic;
using System;
using System.Collections;
using UnityEngine;
using MovementEffects;

public class BattleBoss_Shield01 : BattleBossBase
{
    const string BOSS_STATE_MSG_SHIELD = "BOSS_STATE_MSG_SHIELD";

    protected static readonly int HASH_SKILL = Animator.StringToHash("skill");
    protected static readonly int HASH_IS_SPELL = Animator.StringToHash("isSpell");
    protected static readonly int HASH_INTERRUPT = Animator.StringToHash("interrupt");
    
    /// <summary>
    /// Ordered from lowest to highest, so a smaller value means lower HP.
    /// </summary>
    enum Boss_HP_State
    {
        HP_0,
        HP_30,
        HP_60,
        HP_90,
        HP_100,
    }
    
    /// <summary>
    /// These are the hits needed to break the shields raised at the 90%, 60% and 30% bands, in that
    /// order.
    /// </summary>
    public int shieldCount_0 = 20;
	public int shieldCount_1 = 30;
	public int shieldCount_2 = 40;
	public float spellTime = 5;

	private List<Boss_HP_State> triggeredHpState = new List<Boss_HP_State>();
    private bool isShieldState;
    private Boss_HP_State currentHpState;

    private int revertHp;

    private int currentShieldCount;

    private float HP_PERCENT90;
    private float HP_PERCENT60;
    private float HP_PERCENT30;

    private BreakShieldUI breakShieldUI;

    private int currentHp_MAX;

    private CoroutineHandle coroutineStartSpell;

    public override void Start()
    {
        base.Start();

        isShieldState = false;

		// The HP at start is the cap for healing after an unbroken shield.
		currentHp_MAX = currentHp;
        currentHpState = Boss_HP_State.HP_100;

        // Example with hp 1000: the heal is 100 and the thresholds are 900, 600 and 300.
        revertHp = (int)(hp * 0.1f);
        HP_PERCENT90 = hp * 0.9f;
        HP_PERCENT60 = hp * 0.6f;
        HP_PERCENT30 = hp * 0.3f;

        // breakShieldUI is assigned only in this callback, and later methods use it on every hit.
        UIManager.instance.OpenUI<BreakShieldUI>("UI/ui_breakShield", (ui) =>
        {
            breakShieldUI = ui;
            breakShieldUI.Setup(spellTime);
            breakShieldUI.DisableUI();
        });
    }

    public override int CalculateDamage(int damage)
    {
        if (isShieldState)
        {
            damage = 0;

            animator.SetTrigger(HASH_IS_HIT);
        }

        currentHp -= damage;

        UpdateBossState();

        return damage;
    }

    protected override IEnumerator<float> StartAtk()
    {
        while (isAttack)
        {
            if (!isShieldState && !isPauseAttack)
            {
                yield return Timing.WaitForSeconds(aspd);
                if (IsStopAttack())
                    yield break;

                animator.SetTrigger(HASH_IS_ATK);
            }

            yield return Timing.WaitForOneFrame;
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
        else if (currentHp <= HP_PERCENT60)
        {
            nextState = Boss_HP_State.HP_60;

        }
        else if (currentHp <= HP_PERCENT90)
        {
            nextState = Boss_HP_State.HP_90;
        }

        // The count drops on every hit, shielded or not. Outside a shield the value does not
        // change state.
        currentShieldCount--;
        if (currentShieldCount > 0)
        {
            breakShieldUI.OnUpdateShieldValue(currentShieldCount);
        }

        //如果前一個狀態大於現在的狀態，就發動技能
        if (currentHpState > nextState)
        {
            currentHpState = nextState;

            // If HP heals back above a band and drops into it again, that band's shield is not
            // raised a second time.
            if (triggeredHpState.Contains(currentHpState))
            {
                Debug.Log($"已發動過的護盾不會再次發動: currentHpState={currentHpState}");
                return;
            }
            else
            {
                triggeredHpState.Add(currentHpState);
            }

            isShieldState = true;
            animator.Play(HASH_SKILL);

            //Enable breakShieldUI
            if (coroutineStartSpell.IsValid)
                Timing.KillCoroutines(coroutineStartSpell);
            coroutineStartSpell = Timing.RunCoroutine(StartSpell(currentHpState));

        }
        else if ((isShieldState) && (currentShieldCount <= 0))
        {
            isShieldState = false;
            animator.Play(HASH_INTERRUPT);

            //disable breakShieldUI
            breakShieldUI.DisableUI();
        }
    }

    private void ResetShield()
    {
        //disable breakShieldUI
        breakShieldUI.DisableUI();

        // The band is recomputed from HP after healing, so a heal that lifts HP over a threshold
        // restarts the shield with that higher band's count. Above 90% the band is HP_100, which
        // StartSpell does not handle and logs as an error.
        if (currentHp > HP_PERCENT90)
        {
            currentHpState = Boss_HP_State.HP_100;
        }
        else if (currentHp > HP_PERCENT60)
        {
            currentHpState = Boss_HP_State.HP_90;
        }
        else if (currentHp > HP_PERCENT30)
        {
            currentHpState = Boss_HP_State.HP_60;
        }
        else if (currentHp > 0)
        {
            currentHpState = Boss_HP_State.HP_30;
        }

        coroutineStartSpell = Timing.RunCoroutine(StartSpell(currentHpState));
    }

    private IEnumerator<float> StartSpell(Boss_HP_State hpState)
    {
        switch (hpState)
        {
            case Boss_HP_State.HP_90:
                currentShieldCount = shieldCount_0;
                break;
            case Boss_HP_State.HP_60:
                currentShieldCount = shieldCount_1;
                break;
            case Boss_HP_State.HP_30:
                currentShieldCount = shieldCount_2;
                break;
            // For HP_100 or HP_0 the count keeps its previous value.
            default:
                Debug.LogError("StartSpell: hpState=" + hpState);
                break;
        }

        breakShieldUI.ActiveUI(currentShieldCount);

        UIManager.instance.OpenUI<BossSkillEffectUI>("UI/ui_boss_skill_effect", (comp) =>
        {
            comp.Setup(LocalizationManager.instance.GetString(BOSS_STATE_MSG_SHIELD), null);
        });

        yield return Timing.WaitForSeconds(spellTime);

        //技能結束, 恢復血量與上次技能發動的血量
        if (isShieldState)
        {
            // Example: with a max of 1000 and HP at 950, healing 100 would give 1050, so HP is
            // capped at 1000.
            if (currentHp + revertHp > currentHp_MAX)
            {
                currentHp = currentHp_MAX;
            }
            else
            {
                currentHp += revertHp;
            }

            EventManager.instance.SendEvent(EventManager.EventID.UpdateMobHpSlider, true, this);

            ResetShield();
        }
    }

    protected override void OnBattleMobDieEvent(params object[] args)
    {
    }

    public override void OnDestroy()
    {
        Timing.KillCoroutines(coroutineStartSpell);
        Timing.KillCoroutines(coroutineStartAtk);
        if (breakShieldUI != null)
        {
            breakShieldUI.OnClickCloseBtn();
        }

        base.OnDestroy();
    }
}
