// Table: area
public class AreaData
{
	public int areaid;
	public int mapid;
	public string mapname;
	public string areaname;
	public AreaCategory category;
	public int minLv;
	public int maxLv;
	public int wave;
	public int mobgroup;
	public string dialog_category_before;
	public string dialog_category_after;
	public string background;
	public string bgmName;



	//處理可掃蕩的數量，超過此數量時，不再讓玩家掃蕩。
	public int currentWaveCount;
}



// Table: mob_group
public class MobGroupData
{
	public int id;
	public int mobgroup;
	public int mobid;
	/// <summary>
	/// Relative weight for the random pick among rows that share a mobgroup.
	/// </summary>
	public int weight;
}
