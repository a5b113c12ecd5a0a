using System;

/// <summary>
/// Zalvano equip data.
/// </summary>
public class ZalvanoEquipData {
    public long uid;
    public int id;
    public int level;
    public int exp;

    // The last uid given, so items made within one clock tick still get different uids.
    private static long lastUid;

    public ZalvanoEquipData()
    {
    }
    
    public ZalvanoEquipData(int id, int level)
    {
        // The uid is taken from the current tick count, or one past the last uid given when the
        // clock has not moved on since.
        uid = lastUid = Math.Max(DateTime.UtcNow.Ticks, lastUid + 1);
        this.id = id;
        this.level = level;
    }
}
