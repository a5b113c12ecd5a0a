/*
 * Holds the runtime battle state of one mob. Setup derives stats from a MobData template and level
 * stats, and damage lowers currentHp. Each frame Update sums the active debuffs and plays the
 * death clip once HP reaches zero. Global events set flags that decide when death is shown: a
 * block flag suspends the check, a skill or partner attack defers the clip until the character's
 * SkillCheckMobDie event, and a skill kill picks a second death clip. The animation event methods
 * forward mob animation events to the event manager and mute effects while the character dodges.
 */
using UnityEngine;
using System.Collections.Generic;

public class BattleMobData : MonoBehaviour
{
	public int mobid;
	public int level;
	public string mobname;
	public string model;
	public int[] dropGroupId;
	public int[] dropGroupIdFirst;
	public float aspd;
	public int hp;
	public float defMod; // 物理防禦
	public float sdefMod; // 魔法防禦
	public int exp;
	public int sp;
	public int sp_num;
	public int atk;

	public ZalvanoElement element;

	public int hpbarNum;

	public int currentHp;
	public Animator animator;
	public GameObject mob_offset;

	/// <summary>
	/// Sum of rune_value over currentDeBuffList, rebuilt each frame in Update. BattleFormula uses
	/// it as (1 + battleDeBuff).
	/// </summary>
	public float battleDeBuff;
	public List<SkillData> currentDeBuffList = new List<SkillData>();

	public MobHpBarType mobHpBarType;

	protected static readonly int HASH_IS_HIT = Animator.StringToHash("isHit");
	protected static readonly int HASH_IS_DIE = Animator.StringToHash("isDie");
	protected static readonly int HASH_MOB_DIE = Animator.StringToHash("die");
	protected static readonly int HASH_MOB_DIE_2 = Animator.StringToHash("anim_mob_die2");

	protected bool isSkillKill = false;
	/// <summary>
	/// Set when a skill or partner attack starts; while set, death waits for isShowMobDie. SkillEnd
	/// or PartnerAtkEnd clears it.
	/// </summary>
	bool isCheckMobDie = false;
	bool isShowMobDie = false;
	/// <summary>
	/// While true, Update does not check for death at all.
	/// </summary>
	bool isBlockCheckDie = false;
	bool isCharacterDodge = false;

	/// <summary>
	/// Makes the death clip play at most once and stops hit reactions after it.
	/// </summary>
	bool isDieAnimPlayed = false;

	public virtual void Setup(MobData mobData, MobStatsData mobStatsData) 
	{
		mobid = mobData.mobid;
		mobname = mobData.mobname;
		model = mobData.model;
		dropGroupId = mobData.dropGroupId;
		dropGroupIdFirst = mobData.dropGroupIdFirst;
		aspd = mobData.aspd;
		// Truncated: hp 1000 × hpMod 1.25 gives 1250.
		hp = (int)(mobStatsData.hp * mobData.hpMod);
		atk = (int)(mobStatsData.atk * mobData.atkMod);
		defMod = mobData.defMod;
		sdefMod = mobData.sdefMod;
		exp = mobStatsData.exp;
		// Adding 0.5 before the cast rounds halves up: 10 × 1.25 = 12.5 becomes 13.
		sp = (int)(mobStatsData.sp * mobData.spMod + 0.5f);
		sp_num = mobStatsData.sp_num * mobData.spNumMod;
		element = mobData.element;
		level = mobStatsData.level;

		currentHp = hp;
		mobHpBarType = mobData.hpbar;
		hpbarNum = mobData.hpbarNum;
	}

	public void AddSkillData(SkillData data)
	{
		
	}

	/// <summary>
	/// Subtracts without clamping, so currentHp can go below zero. Update treats any value at or
	/// below zero as dead.
	/// </summary>
	public virtual int CalculateDamage(int damage)
	{
		currentHp -= damage;
		return damage;
	}

	public virtual void SetEnable(bool enable)
	{
		this.enabled = enable;
		animator.enabled = enable;
	}

	/// <summary>
	/// Handlers are registered in Start and removed in OnDestroy, so they stay active while
	/// SetEnable has the mob disabled. Skill starts and partner attack starts share one handler.
	/// </summary>
	public virtual void Start()
	{
		EventManager.instance.RegisterEvent(EventManager.EventID.BattleMobHit, OnBattleMobHitEvent);
		EventManager.instance.RegisterEvent(EventManager.EventID.BattleMobDie, OnBattleMobDieEvent);

		EventManager.instance.RegisterEvent(EventManager.EventID.BattleMobBlockCheckDie, BattleMobBlockCheckDie);
		EventManager.instance.RegisterEvent(EventManager.EventID.BattleSkillStart, OnBattleSkillStart);
		EventManager.instance.RegisterEvent(EventManager.EventID.BattleCharAnimEvent, OnCharAnimEvent);
		EventManager.instance.RegisterEvent(EventManager.EventID.BattlePartnerAttackStart, OnBattleSkillStart);
		EventManager.instance.RegisterEvent(EventManager.EventID.BattleMobAnimEvent, OnPartnerAnimEvent);

		EventManager.instance.RegisterEvent(EventManager.EventID.CharacterDodgeAtk, OnCharacterDodge);

	}

	public virtual void OnDestroy()
	{
		EventManager.instance.UnRegisterEvent(EventManager.EventID.BattleMobHit, OnBattleMobHitEvent);
		EventManager.instance.UnRegisterEvent(EventManager.EventID.BattleMobDie, OnBattleMobDieEvent);

		EventManager.instance.UnRegisterEvent(EventManager.EventID.BattleMobBlockCheckDie, BattleMobBlockCheckDie);
		EventManager.instance.UnRegisterEvent(EventManager.EventID.BattleSkillStart, OnBattleSkillStart);
		EventManager.instance.UnRegisterEvent(EventManager.EventID.BattlePartnerAttackStart, OnBattleSkillStart);
		EventManager.instance.UnRegisterEvent(EventManager.EventID.BattleCharAnimEvent, OnCharAnimEvent);
		EventManager.instance.UnRegisterEvent(EventManager.EventID.BattleMobAnimEvent, OnPartnerAnimEvent);
		EventManager.instance.UnRegisterEvent(EventManager.EventID.CharacterDodgeAtk, OnCharacterDodge);
	}

	protected virtual void Update()
	{
		battleDeBuff = 0;
		// Removing at i and stepping i back keeps the next entry from being skipped. Expired
		// entries add nothing to the sum.
		for(int i = 0; i < currentDeBuffList.Count; i++)
		{
			SkillData skillData = currentDeBuffList[i];
			skillData.battleEffectTime -= Time.deltaTime;
			if(skillData.battleEffectTime <= 0)
			{
				currentDeBuffList.RemoveAt(i);
				i--;
				continue;
			}
			battleDeBuff += skillData.rune_value;
		}


		if(!isDieAnimPlayed && !isBlockCheckDie)
		{
			if(currentHp <= 0)
			{
				isDieAnimPlayed = true;

				// A skill kill takes priority and plays at once, even during a skill sequence.
				if(isSkillKill)
				{
					animator.Play(HASH_MOB_DIE_2, 0, 0f);
				}
				else if(isCheckMobDie)
				{
					// Until the event comes nothing is played, so the check runs again next frame.
					isDieAnimPlayed = isShowMobDie;
					if(isShowMobDie)
					{
						isShowMobDie = false;
						animator.Play(HASH_MOB_DIE, 0, 0f);
					}
				}
				else
				{
					animator.Play(HASH_MOB_DIE, 0, 0f);
				}
			}
		}
	}

	protected virtual void OnBattleMobHitEvent(params object[] args)
	{
		if(!isDieAnimPlayed)
		{
			animator.SetTrigger(HASH_IS_HIT);
		}
	}

	protected virtual void OnBattleMobDieEvent(params object[] args)
	{
		isSkillKill = (bool)args[0];
	}

	protected virtual void BattleMobBlockCheckDie(params object[] args)
	{
		isBlockCheckDie = (bool)args[0];
	}

	protected virtual void OnBattleSkillStart(params object[] args)
	{
		isCheckMobDie = true;
	}

	protected virtual void OnCharAnimEvent(params object[] args)
	{
		BattleAnimEvent arg = (BattleAnimEvent)args[0];
		if(arg == BattleAnimEvent.SkillCheckMobDie)
		{
			isShowMobDie = true;
		}
		else if(arg == BattleAnimEvent.SkillEnd)
		{
			isCheckMobDie = false;
			isShowMobDie = false;
		}
	}

	/// <summary>
	/// This handler also receives this mob's own MobShow and MobDie events and ignores them.
	/// </summary>
	protected virtual void OnPartnerAnimEvent(params object[] args)
	{
		BattleAnimEvent arg = (BattleAnimEvent)args[0];
		if(arg == BattleAnimEvent.PartnerAtkEnd)
		{
			isCheckMobDie = false;
			isShowMobDie = false;
		}
	}

	void OnCharacterDodge(params object[] args)
	{
		isCharacterDodge = (bool)args[0];
	}



	#region animation event

	public virtual void OnAnimMobShow()
	{
		EventManager.instance.SendEvent(EventManager.EventID.BattleMobAnimEvent, BattleAnimEvent.MobShow);
	}

	public void OnAnimMobDie()
	{
		EventManager.instance.SendEvent(EventManager.EventID.BattleMobAnimEvent, BattleAnimEvent.MobDie);
	}

	/// <summary>
	/// Camera shake, particle playback, particle spawning and time scale changes are skipped while
	/// the character dodges. Particle stops and sounds are not skipped, so effects already started
	/// still stop.
	/// </summary>
	public void OnAnimShakeCamera(ShakeCameraParam shakeCameraParam)
	{
		if(!isCharacterDodge)
			EventManager.instance.SendEvent(EventManager.EventID.BattleShakeCameraEvent, shakeCameraParam);
	}

	public void OnAnimPlayParticle(string particleName)
	{
		if(!isCharacterDodge)
			EventManager.instance.SendEvent(EventManager.EventID.PlayParticle, particleName);
	}

	public void OnAnimStopParticle(string particleName)
	{
		EventManager.instance.SendEvent(EventManager.EventID.StopParticle, particleName);
	}

	public void OnAnimInstantiateParticle(string particleName)
	{
		if(!isCharacterDodge)
			EventManager.instance.SendEvent(EventManager.EventID.InstantiateParticle, particleName);
	}

	public void OnAnimChangeTimeScale(string eventData)
	{
		if(!isCharacterDodge)
			EventManager.instance.SendEvent(EventManager.EventID.ChangeTimeScale, eventData);
	}

	public void OnAnimPlaySound(string soundName)
	{
		SoundManager.instance.PlaySound(soundName);
	}

	#endregion
}
