using UnityEngine;

/// <summary>
/// One indexSet row: a character or background entry with order, visibility, requirement fields,
/// images and bgm, built by IndexSetTable.Setup.
/// </summary>
public class IndexSetData
{
    public int id;
    public string name;
    public int order;
    public int visible;
    public IndexSetTable.IndexSetType type;
    public IndexSetTable.ReqType reqType;
    public int reqId;
    public int autoSwitchByAreaId;
    public string icon;
    public string image;
    public Vector2 imageOffset;
    public string bgm;
}
