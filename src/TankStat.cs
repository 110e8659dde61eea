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

    /// <summary>载具独立的 bp 初始化。</summary>
    internal void InitOnBattleStart(ActorStat actorStat)
    {
        throw new NotImplementedException();
    }
}
