/// <summary>
/// 遺跡04的骷髏國王
/// </summary>
public class BattleBoss_04 : BattleMobData
{
	public int FixedHP = 10;
	public int FixedInjure = 1;
	
	public override void Setup(MobData mobData, MobStatsData mobStatsData)
	{
		base.Setup(mobData, mobStatsData);

		// After the base setup, both maximum and current HP are overwritten with FixedHP.
		hp = FixedHP;
		currentHp = FixedHP;
	}

    /// <summary>
    /// The incoming damage is ignored and each hit removes FixedInjure instead, so with the
    /// defaults of 10 and 1 the boss falls on the tenth hit.
    /// </summary>
    public override int CalculateDamage(int damage)
    {
		currentHp -= FixedInjure;

		return FixedInjure;
	}
}
