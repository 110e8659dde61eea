using System;

/// <summary>敌人掉落表的一项：道具 id 与掉率。</summary>
[Serializable]
public class EnemyDropEntry
{
    public string id;
    public float rate;
}
