/// <summary>
/// One partner card row parsed by PartnerTable: stats, element, two skills (each with a type, a
/// value and the rank at which it is gained), plus display and ordering fields.
/// </summary>
public class PartnerData
{
    public int cardid;
    public string name;
    public string model;
    public string icon;
    public int star;
    public ZalvanoElement element;
    public float atkmod;
    public float atkpen;
    public string skill1name;
    public string skill1des;
    public string skill1icon;
    public PartnerSkillType skill1type;
    public float skill1value;
    public int skill1getrank;
    public string skill2name;
    public string skill2des;
    public string skill2icon;
    public PartnerSkillType skill2type;
    public float skill2value;
    public int skill2getrank;
    public int visible;
    public int order;
    public string sourceDes;
    public string tachie;

    /// <summary>
    /// PartnerTable.Setup fills neither battleRank nor sortOrder, so both start at zero.
    /// </summary>
    public int battleRank;
    public int sortOrder;
}
