using System.Collections.Generic;

/// <summary>
/// 武器表
/// </summary>
public class WeaponData
{
    /// <summary>
    /// 武器Mstid
    /// </summary>
    public int id;
    /// <summary>
    /// 武器名稱
    /// </summary>
    public string name;
    /// <summary>
    /// 武器開放可強化等級
    /// </summary>
    public int limitLv;
    /// <summary>
    /// 武器可強化到等級上限
    /// </summary>
    public int maxlevel;
    /// <summary>
    /// 星數
    /// </summary>
    public int star;
    /// <summary>
    /// 武器類型
    /// </summary>
    public WeaponCategory category;
    /// <summary>
    /// 武器屬性
    /// </summary>
    public ZalvanoElement element;
    /// <summary>
    /// 武器攻撃倍率
    /// </summary>
    public float atkMod;
    /// <summary>
    /// 武器SP倍率
    /// </summary>
    public float spMod;
    /// <summary>
    /// 武器技能1名稱
    /// </summary>
    public string skill1name;
    /// <summary>
    /// 武器技能1敘述
    /// </summary>
    public string skill1des;
    /// <summary>
    /// 武器技能1Icon
    /// </summary>
    public string skill1icon;
    /// <summary>
    /// 武器技能1類型
    /// </summary>
    public WeaponSkillType skill1type;
    /// <summary>
    /// 武器技能1倍率
    /// </summary>
    public float skill1value;
    /// <summary>
    /// 武器技能2名稱
    /// </summary>
    public string skill2name;
    /// <summary>
    /// 武器技能2敘述
    /// </summary>
    public string skill2des;
    /// <summary>
    /// 武器技能2Icon
    /// </summary>
    public string skill2icon;
    /// <summary>
    /// 武器技能2類型
    /// </summary>
    public WeaponSkillType skill2type;
    /// <summary>
    /// 武器技能2倍率
    /// </summary>
    public float skill2value;
    /// <summary>
    /// 武器圖片路徑
    /// </summary>
    public string icon;
    /// <summary>
    /// 武器進化需要的武器Id
    /// </summary>
    public int limitWeaponId;
    /// <summary>
    /// 武器進化需要道具1Id
    /// </summary>
    public int limitItemId1;
    /// <summary>
    /// 武器進化需要道具1數量
    /// </summary>
    public int count1;
    /// <summary>
    /// 武器進化需要道具2Id
    /// </summary>
    public int limitItemId2;
    /// <summary>
    /// 武器進化需要道具2數量
    /// </summary>
    public int count2;
    /// <summary>
    /// 武器進化需要道具3Id
    /// </summary>
    public int limitItemId3;
    /// <summary>
    /// 武器進化需要道具3數量
    /// </summary>
    public int count3;

    /// <summary>
    /// 分解掉落道具組
    /// </summary>
    public List<int> undoDropGroupId;

    /// <summary>
    /// 武器固定加成攻擊力
    /// </summary>
    public int bonusAtk;
}
