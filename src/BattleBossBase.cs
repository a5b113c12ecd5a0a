/*
 * Shared controller for bosses. On Start, and again whenever the boss is re-enabled, it launches
 * the StartAtk coroutine unless aspd is -1. It also subscribes to EventManager for character
 * death, continue, skill end and partner attack start and end. These handlers drive two flags that
 * the subclasses' attack loops read. isAttack ends the loop until a continue event restarts it,
 * and isPauseAttack holds the loop during the appearance animation, player skills and partner
 * attacks. Subclasses override StartAtk and use IsStopAttack as their exit check, while
 * OnAnimMobAtkMultiple, called from an animation event, is what actually sends the boss's damage.
 */
using MovementEffects;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// boss類繼承自BattleMobData, 並自行管理UI
/// 將普通怪跟boss的類型和主控拆開
/// </summary>
public class BattleBossBase : BattleMobData
{
	protected static readonly int HASH_IS_ATK = Animator.StringToHash("isAtk");

    protected CoroutineHandle coroutineStartAtk;
	public Vector3 realmUiOffset;

    protected bool isAttack = true;
	protected bool isPauseAttack = true;    // 一開始怪物都是出現動畫, 之後都是設置false       

	public override void Start()
    {
        base.Start();

        // With aspd at -1 no attack coroutine is started, here or in SetEnable and
        // OnBattleCharacterContinue.
        if (aspd != -1)
            coroutineStartAtk = Timing.RunCoroutine(StartAtk());

        EventManager.instance.RegisterEvent(EventManager.EventID.BattleCharacterDie, OnBattleCharacterDie);
        EventManager.instance.RegisterEvent(EventManager.EventID.BattleCharacterContinue, OnBattleCharacterContinue);
        EventManager.instance.RegisterEvent(EventManager.EventID.BattleSkillEnd, OnBattleSkillEnd);
        EventManager.instance.RegisterEvent(EventManager.EventID.BattlePartnerAttackStart, OnPartnerAttackStart);
		EventManager.instance.RegisterEvent(EventManager.EventID.BattlePartnerAttackEnd, OnPartnerAttackEnd);
	}

    public override void OnDestroy()
    {
        base.OnDestroy();

        isAttack = false;

        EventManager.instance.UnRegisterEvent(EventManager.EventID.BattleCharacterDie, OnBattleCharacterDie);
        EventManager.instance.UnRegisterEvent(EventManager.EventID.BattleCharacterContinue, OnBattleCharacterContinue);
        EventManager.instance.UnRegisterEvent(EventManager.EventID.BattleSkillEnd, OnBattleSkillEnd);
        EventManager.instance.UnRegisterEvent(EventManager.EventID.BattlePartnerAttackStart, OnPartnerAttackStart);
        EventManager.instance.UnRegisterEvent(EventManager.EventID.BattlePartnerAttackEnd, OnPartnerAttackEnd);
    }

	public override void SetEnable(bool enable)
	{
        base.SetEnable(enable);

        if (enable)
        {
			if (aspd != -1)
				coroutineStartAtk = Timing.RunCoroutine(StartAtk());
        }
        else
        {
			// Disabling kills the running loop and enabling starts a new one, so a hidden boss
			// keeps no attack timer running.
			Timing.KillCoroutines(coroutineStartAtk);
        }
	}

	protected virtual void OnBattleCharacterDie(params object[] args)
	{
		isAttack = false;
	}

	protected virtual void OnBattleCharacterContinue(params object[] args)
	{
		isAttack = true;
		// The old loop is killed before a new one starts, so repeated continue events never leave
		// two StartAtk loops running at once.
		Timing.KillCoroutines(coroutineStartAtk);

		if (aspd != -1)
			coroutineStartAtk = Timing.RunCoroutine(StartAtk());
	}

	/// <summary>
	/// 允許玩家施放技能
	/// </summary>
	protected override void OnBattleSkillStart(params object[] args)
	{
		base.OnBattleSkillStart(args);
        isPauseAttack = true;
    }

    protected virtual void OnBattleSkillEnd(params object[] args)
    {
		isPauseAttack = false;
	}

    protected virtual void OnPartnerAttackStart(params object[] args)
    {
		isPauseAttack = true;
    }

    protected virtual void OnPartnerAttackEnd(params object[] args)
    {
		isPauseAttack = false;
    }

    protected virtual	IEnumerator<float> StartAtk()
	{
        Debug.LogError("StartAtk: 每個boss攻擊方式不同, 複寫此method");
        yield return Timing.WaitForOneFrame;
    }

	/// <summary>
	/// 決定是否該中斷攻擊
	/// 中斷攻擊的時候要送事件關閉關閉技能演出
	/// </summary>
	public bool IsStopAttack()
	{
		// Returns true once attacking is switched off or HP has reached zero. As a side effect it
		// also sends CloseBossSkillEffectUI, so callers should only call it at the point where
		// they would leave their loop.
		if (!isAttack || currentHp <= 0)
		{
			// stop effect
			EventManager.instance.SendEvent(EventManager.EventID.CloseBossSkillEffectUI);
			return true;
		}

		return false;
	}

	#region Override

	public override void OnAnimMobShow()
	{
		base.OnAnimMobShow();
		isPauseAttack = false;
	}

    /// <summary>
    /// 動畫的Event參數, 將附加在各怪物的atk參數之後作攻擊力曲線調整
    /// </summary>
    /// <param name="factor"></param>
    public void OnAnimMobAtkMultiple(float factor)
    {
        // Example: atk 50, a roll of 1.05 and a factor of 2 give 105. Any result below 1 is raised
        // to 1, so a hit never sends zero damage.
        float randomFloatVal = Random.Range(0.9f, 1.1f);
        float atkVal = atk * randomFloatVal * factor;
        if (atkVal < 1)
            atkVal = 1;

        EventManager.instance.SendEvent(EventManager.EventID.BattleBossAtk, atkVal);
    }

    #endregion
}
