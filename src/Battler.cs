using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>战斗单位（我方角色 / 敌人），挂在 Battler 预制体上。</summary>
public class Battler : MonoBehaviour
{
    public string id;
    public string battlerName;
    public BattlerTeam battlerTeam;
    /// <summary>敌方到达序（BuildEnemiesInfo 写回权威排位）。</summary>
    public int battleSeq;
    /// <summary>我方上场位下标（InitForPlayer 的 index）。</summary>
    public int slotIndex;
    /// <summary>我方角色；敌人为 null。</summary>
    public ActorStat actorStat;
    /// <summary>乘坐战车时的战车；步战为 null。</summary>
    public TankStat tankStat;
    public int enemyHp;
    public int enemyHpMax;
    public int legendLevel;
    public string legendAffixId;
    public bool isLegendLevelUp;

    /// <summary>竞技场里按角色规则结算。</summary>
    internal bool UsesActorBattleRules
    {
        get { throw new NotImplementedException(); }
    }

    internal void InitForEnemy(bool isRemote)
    {
        throw new NotImplementedException();
    }

    internal void InitForPlayer(ActorStat actorStat, int index)
    {
        throw new NotImplementedException();
    }

    internal string GetBattlerName()
    {
        return battlerName;
    }

    internal int GetHp()
    {
        throw new NotImplementedException();
    }

    internal int GetHpMax()
    {
        throw new NotImplementedException();
    }

    internal float GetHpRate()
    {
        return (float)GetHp() / GetHpMax();
    }

    /// <summary>当前传说等级下的敌人血上限。</summary>
    internal int GetEnemyHpMax()
    {
        throw new NotImplementedException();
    }

    /// <summary>Item1 = 剩余血量，Item2 &gt; 0 = 打在战车部件上。</summary>
    internal (int, int) TakeDamage(int damage, Battler atker)
    {
        throw new NotImplementedException();
    }

    internal void AddBuffWithIntensity(string buffId, int num, int intensity)
    {
        throw new NotImplementedException();
    }

    internal void RemoveBuff(string buffId)
    {
        throw new NotImplementedException();
    }

    /// <summary>没有该 Buff 时为 null。</summary>
    internal int? GetBuffNum(string buffId)
    {
        throw new NotImplementedException();
    }

    internal (List<BattleCommand>, int) GetBattleCommandPageAtk(int page, int pageSize)
    {
        throw new NotImplementedException();
    }

    internal void PlaySE(AudioClip clip)
    {
        throw new NotImplementedException();
    }
}
