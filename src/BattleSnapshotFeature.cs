using System;

/// <summary>战斗现场快照（续战）。</summary>
internal static class BattleSnapshotFeature
{
    /// <summary>有一份待贴回的现场。</summary>
    internal static bool HasPending;
    /// <summary>待贴回现场的回合号。</summary>
    internal static int PendingTurn;

    /// <summary>把待贴回的现场贴到 manager 上，成功为 true。</summary>
    internal static bool TryApplyPending(BattleManager manager)
    {
        throw new NotImplementedException();
    }

    /// <summary>在大回合起点登记现场。</summary>
    internal static void NoteTurnStart(BattleManager manager)
    {
        throw new NotImplementedException();
    }
}
