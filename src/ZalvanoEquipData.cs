using System;

/// <summary>
/// Zalvano equip data.
/// </summary>
public class ZalvanoEquipData {
    public long uid;
    public int id;
    public int level;
    public int exp;

    public ZalvanoEquipData()
    {
    }
    
    public ZalvanoEquipData(int id, int level)
    {
        // The uid is taken from the current tick count. Two items created within the same tick
        // would share a uid.
        uid = DateTime.UtcNow.Ticks;
        this.id = id;
        this.level = level;
    }
}
