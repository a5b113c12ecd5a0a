/// <summary>
/// Plain record for one drop-group entry: type, item, count, category and value.
/// </summary>
public class DropgroupData
{
    public int id;
    public int dropGroupId;
    public DropgroupType type;
    public int itemId;
    public int count;
    public DropgroupCategory category;
    public int value;
}
