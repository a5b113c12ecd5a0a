/*
 * Static damage formulas. Attack and skill damage start from the character's attack times the
 * mob's defense, debuff and element multipliers. They then apply the configured random range and
 * any critical factors and multiply by the weapon and partner element buffs. The result is zero
 * when the character's HP is at or below zero, and is truncated to int. Partner damage returns a
 * float and skips the buffs and the HP check.
 */
using UnityEngine;

using System;

public class BattleFormula
{
	static public int CalculateAtkDamage(CharacterControllerBase characterController, BattleMobData mobData, bool isCri = false)
	{
		// Example: battleAtk 100, defMod 1, debuff 0.2, fire against wind gives 100 × 1 × 1.2 ×
		// 1.5 = 180 before the random factor.
		float result = characterController.battleAtk * mobData.defMod * (1 + mobData.battleDeBuff) * ElementInhibit(characterController.element, mobData.element);

		Vector2 range = ZalvanoDefineScriptableObject.instance.damageRandomRange;
		result *= UnityEngine.Random.Range(range.x, range.y);

		//暴擊
		if(isCri)
		{
			result = result * 1.5f * ZalvanoPlayerData.instance.fairySkillCriMultiplier; // 仙女技能暴擊額外倍率
		}


		result = IsPlayerAlive(characterController) ? result * characterController.battleWeaponElementBuff * characterController.battlePartnerElementBuff : 0;

		return (int)result;
	}

	/// <summary>
	/// To reach this version, pass isCri explicitly. A three-argument call resolves to the overload
	/// below, which C# prefers because it needs no default parameter.
	/// </summary>
	static public int CalculateSkillDamage(CharacterControllerBase characterController, SkillData skillData, BattleMobData mobData, bool isCri = false )
	{   
		float result = characterController.battleAtk * skillData.power * mobData.sdefMod * (1 + mobData.battleDeBuff) * ElementInhibit(characterController.element, mobData.element);

		Vector2 range = ZalvanoDefineScriptableObject.instance.damageRandomRange;
		result *= UnityEngine.Random.Range(range.x, range.y);

		//暴擊
		if(isCri)
		{
			result = result * 1.5f;
			// 烈爆爆擊時，最後傷害加乘+50%(rune_value)
			if(skillData.rune_effect_type == RuneEffectType.add_cri_damage)
			{
				// rune_value is a fraction of the critical result; for example, 0.5 turns 300 into
				// 450.
				result = result + (result * skillData.rune_value);
				Debug.LogWarning("爆擊時額外追加50%(rune_value)傷害: tmpDamage=" + result);
			}
		}

		result = IsPlayerAlive(characterController) ? result * characterController.battleWeaponElementBuff * characterController.battlePartnerElementBuff : 0;
		return (int)result;
	}

	// 試煉戰鬥的技能
	static public int CalculateSkillDamage(CharacterControllerBase characterController, SkillData skillData, BattleMobData mobData)
	{
		// Uses rune_value as the power, with neither the random range nor critical scaling.
		float result = characterController.battleAtk * skillData.rune_value * mobData.sdefMod * (1 + mobData.battleDeBuff) * ElementInhibit(characterController.element, mobData.element);
		result = IsPlayerAlive(characterController) ? result * characterController.battleWeaponElementBuff * characterController.battlePartnerElementBuff : 0;
		return (int)result;
	}

	static public float CalculatePartnerDamage(int partnerTotalAtk, ZalvanoElement partnerElement, ZalvanoElement mobElement)
	{
		// 傷害 = 賽尼亞攻擊(+夥伴效果攻擊) X 屬性抑制係數
		Vector2 range = ZalvanoDefineScriptableObject.instance.damageRandomRange;
		return partnerTotalAtk * ElementInhibit(partnerElement, mobElement) * UnityEngine.Random.Range(range.x, range.y);
	}

	/// <summary>
	/// Fire beats wind, wind beats ice and ice beats fire (1.5; the reverse pairing gives 0.5).
	/// Holy and dark each deal 1.5 to the other, with no 0.5 case. None on either side, or any
	/// other pairing, gives 1.
	/// </summary>
	public static float ElementInhibit(ZalvanoElement atkElement, ZalvanoElement mobElement)
	{
		if(atkElement == ZalvanoElement.none || mobElement == ZalvanoElement.none)
			return 1f;

		switch(atkElement)
		{
			case ZalvanoElement.fire:
				if(mobElement == ZalvanoElement.wind)
					return 1.5f;
				else if(mobElement == ZalvanoElement.ice)
					return 0.5f;
				break;
			case ZalvanoElement.ice:
				if(mobElement == ZalvanoElement.fire)
					return 1.5f;
				else if(mobElement == ZalvanoElement.wind)
					return 0.5f;
				break;
			case ZalvanoElement.wind:
				if(mobElement == ZalvanoElement.ice)
					return 1.5f;
				else if(mobElement == ZalvanoElement.fire)
					return 0.5f;
				break;
			case ZalvanoElement.holy:
				if(mobElement == ZalvanoElement.dark)
					return 1.5f;
				break;
			case ZalvanoElement.dark:
				if(mobElement == ZalvanoElement.holy)
					return 1.5f;
				break;
			default:
				break;
		}
		return 1f;
	}

	// 自動發動仙女攻擊的傷害
	static public int CalculateFairyAtkDamage(float battleAtk)
	{
		return (int)(battleAtk * ZalvanoDefineScriptableObject.instance.fairyAtkMultiplier);
	}

	static bool IsPlayerAlive(CharacterControllerBase characterController)
	{
		return characterController.battleHP <= 0 ? false : true;
	}
}
