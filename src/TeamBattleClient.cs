using System.Collections.Generic;
using HunterNet;

/// <summary>组队战斗：把本机的动作/伤害/治疗广播给队友，并回答"这个单位归谁"。</summary>
internal static class TeamBattleClient
{
    /// <summary>组队战斗中大地图移动被锁住</summary>
    internal static bool WorldMoveLocked;
    /// <summary>同屏队友的账号，0 = 没有</summary>
    internal static long RemoteMateId;
    /// <summary>本场战斗由队友同步驱动</summary>
    internal static bool RemoteSyncMode;
    /// <summary>正处在组队战斗中；没组队时广播什么都不做，所有单位都归本机</summary>
    internal static bool InTeam;

    internal static void BroadcastAct(Battler who, string kind, string id, List<Battler> targets, int originTimes = 0, int holeIndex = 0, string actionObj = "")
    {
        if (!InTeam) return;
        throw new System.NotImplementedException();
    }

    internal static void BeginDeferredPlayerAct(Battler who, string kind, string id, int originTimes, int holeIndex, string actionObj, BattleCommand command)
    {
        if (!InTeam) return;
        throw new System.NotImplementedException();
    }

    internal static void BroadcastCost(Battler who, string kind, string id, int left)
    {
        if (!InTeam) return;
        throw new System.NotImplementedException();
    }

    internal static void BroadcastTurnStart(int turnNum)
    {
        if (!InTeam) return;
        throw new System.NotImplementedException();
    }

    internal static void BroadcastDamage(Battler defer, Battler atker, int damage, int hpAfter, bool isMiss, bool isCrit = false, bool isSuperCritical = false)
    {
        if (!InTeam) return;
        throw new System.NotImplementedException();
    }

    internal static void BroadcastHeal(Battler target, int hpAfter, int applied)
    {
        if (!InTeam) return;
        throw new System.NotImplementedException();
    }

    internal static bool ConsumeAbortAtTurn()
    {
        if (!InTeam) return false;
        throw new System.NotImplementedException();
    }

    internal static bool IsRemoteControlled(Battler battler)
    {
        if (!InTeam) return false;
        throw new System.NotImplementedException();
    }

    internal static bool IsMateOffline(long owner)
    {
        if (!InTeam) return false;
        throw new System.NotImplementedException();
    }

    /// <summary>单位所属账号</summary>
    internal static long OwnerOf(Battler battler)
    {
        if (!InTeam) return NetSession.AccountId;
        throw new System.NotImplementedException();
    }

    /// <summary>日志/伤害统计用的单位名</summary>
    internal static string WhoOf(Battler battler)
    {
        return battler == null ? "" : battler.battlerName;
    }
}
