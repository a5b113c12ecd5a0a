/// <summary>
/// Per-mob template of stat modifiers, element, drops and HP bar settings, which
/// BattleMobData.Setup combines with level stats.
/// </summary>
public class MobData
{
	public int mobid;
	public string mobname;
	public string model;
	public int[] dropGroupId;
	public int[] dropGroupIdFirst;
	public float hpMod; // 怪物原始hp的倍數
	public float atkMod; // 怪物原始atk的倍數
	public float defMod; // 怪物原始defMod
	public float sdefMod; // 怪物原始sdefMod
	public float spMod; // 怪物原始sp的倍數
	public int spNumMod;

	public float aspd;
	public ZalvanoElement element;
	public MobHpBarType hpbar;
	public int hpbarNum;
}
