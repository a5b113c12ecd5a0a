/// <summary>
/// One skill table row plus two runtime fields, battleCd and battleEffectTime. SkillTable.Setup
/// seeds them from cd and rune_value, and the two methods here recompute them.
/// </summary>
public class SkillData
{
    public int id;
    public CharacterID character;
    public int skillid;
    public string skillname;
	public string skill_des;
	public string skill_icon;
	public string anim;
	public float power;
    public int cost;
    public float cd;
    public float gcd;
    public RuneType rune_type;
    public float rune_value;
    public string rune_name;
    public RuneEffectType rune_effect_type;
    public string rune_des;
	public string rune_icon;
    public int unlocklv;
    public int slot;
	public string bufficon;


    // runtime data
    public float battleEffectTime;
    public float battleCd;

    /// <summary>
    /// The reduction is a fraction of cd. For example, partnerSkillCd 0.2 gives cdPercent 0.8, so
    /// cd 10 becomes battleCd 8.
    /// </summary>
    public void SetPartnerSkillCD(float partnerSkillCd)
    {
        var cdPercent = 1 - partnerSkillCd;
        // A total reduction of 1 or more leaves no positive multiplier, so battleCd is clamped to
        // 0 and an error is logged.
        if(cdPercent > 0)
        {
            battleCd = cd * cdPercent;
        }
        else
        {
            battleCd = 0;
            UnityEngine.Debug.LogError("夥伴被動技能冷卻時間降低, 數值總和超過1; partnerSkillCd=" + partnerSkillCd);
        }
    }

    public void RevertSkillData()
    {
        // Restores the effect time to the table value. battleCd is left as it is.
        battleEffectTime = rune_value;
    }
}
