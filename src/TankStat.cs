/*
 * Serializable save data for one tank; armor sp is clamped when a battle starts.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class TankStat
{
    public string id;
    public string dipanId;                                          // 底盘 id
    public int sp;
    public ItemInstance[] holes;                                    // [0] 为主炮槽
    public ItemInstance[] computer;
    public ItemInstance[] engine;
    public List<ItemInstance> items = new List<ItemInstance>();
    public List<ItemInstance> ammos = new List<ItemInstance>();

    /// <summary>载具独立的 bp 初始化：装甲 sp 收在 0 到底盘上限之间。</summary>
    internal void InitOnBattleStart(ActorStat actorStat)
    {
        // Example: chassis def 300 and saved sp 350 gives 300. A chassis id missing from the data
        // skips this upper clamp, but a negative sp still becomes 0 below.
        if (DataUtil.TryGetItemData(dipanId, out ItemData dipan) && sp > dipan.def) sp = dipan.def;
        if (sp < 0) sp = 0;
    }
}
