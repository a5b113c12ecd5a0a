/// <summary>
/// Plain record for one interval: area range, weight, count and star values.
/// </summary>
public class IntervalData
{
    public int id;
    public string name;
    public int minAreaId;
    public int maxAreaId;
    public int intervalWeight;
    public int count;
    public int[] star;
}
