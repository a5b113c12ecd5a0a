/// <summary>
/// One partner_collect row, stored by PartnerCollectTable under its id.
/// </summary>
public class PartnerCollectData
{
    public int id;
    public string name;
    public int rank;
    public int value;
    public int rewardViolet;
}
