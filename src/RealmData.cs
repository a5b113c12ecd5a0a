/// <summary>
/// Plain record for one realm; types, ids and itemNames are parallel reward arrays indexed by slot.
/// </summary>
public class RealmData
{
    public int id;
    public string realmName;
    public string bossName;
    public string bossPrefab;
    public int star;
    public int starWeight;
    public int level;
    public double time;
    public int areaId;
    public int sp;
    public DropgroupType[] types;
    public int[] ids;
    public string[] itemNames;
}
