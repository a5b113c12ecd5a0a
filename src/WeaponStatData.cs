/// <summary>
/// 武器属性表
/// </summary>
public class WeaponStatData
{
    /// <summary>
    /// 等級
    /// </summary>
    public int level;
    /// <summary>
    /// 攻擊力
    /// </summary>
    public int atk;
    /// <summary>
    /// sp
    /// </summary>
    public int sp;
}
