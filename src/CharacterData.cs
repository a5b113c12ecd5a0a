/// <summary>
/// Holds one character table row: a character's stats at a single level, as filled in by
/// CharacterTable.Setup.
/// </summary>
public class CharacterData
{
    public int id;
    public CharacterID characterID;
    public string name;
    public int level;
    public int atk;
    public int matk;
    public int cri;
    public int crid;
    public float aspd;
    public int CastSpd;
    public int mpreg;
    public int mp;
    public int hp;
    public int lvupsp;
}
