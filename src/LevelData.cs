/// <summary>
/// Plain data row for one level: name, level, phase, background, mob group and dialog category.
/// </summary>
public class LevelData
{
    public int           id;
    public string        name;
    public int           level;
    public int           phase;
    public string        background;
    public int           mobgroup;
    public string        dialog_category;
}
