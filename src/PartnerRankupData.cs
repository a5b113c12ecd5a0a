/// <summary>
/// Plain record of one rank's card and attack values, with one field per star level from one to
/// five.
/// </summary>
public class PartnerRankupData
{
    public int rank;
    public int card_star1;
    public int card_star2;
    public int card_star3;
    public int card_star4;
    public int card_star5;
    public int atk_star1;
    public int atk_star2;
    public int atk_star3;
    public int atk_star4;
    public int atk_star5;
}
