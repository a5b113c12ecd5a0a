/// <summary>
/// An owned partner in the save: its card id and rank.
/// </summary>
public class ZalvanoPartnerData {
    public int id;
    public int rank;

    public ZalvanoPartnerData()
    {
    }

    public ZalvanoPartnerData(int id, int rank)
    {
        this.id = id;
        this.rank = rank;
    }
}
