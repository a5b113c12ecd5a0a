/// <summary>
/// Per-level base stats, scaled by MobData modifiers in BattleMobData.Setup.
/// </summary>
public class MobStatsData
{
	public int level;
	public int hp;
	public int exp;
	public int sp;
	public int sp_num; // 賽尼亞數量
	public int atk;
}
