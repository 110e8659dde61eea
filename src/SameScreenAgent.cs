/*
 * Keeps, for each teammate account, the latest time that teammate reported returning to the map,
 * and answers whether that happened after a given moment.
 */
using System.Collections.Generic;

/// <summary>同屏队友在大地图上的状态（由队友的消息得知）。</summary>
internal static class SameScreenAgent
{
    // 队友账号 → 最近一次回到大地图的时刻（realtimeSinceStartup）
    static readonly Dictionary<long, float> returnedAt = new Dictionary<long, float>();

    /// <summary>队友说他已退出战斗回到大地图</summary>
    internal static void NoteReturned(long mateId, float now)
    {
        returnedAt[mateId] = now;
    }

    /// <summary>队友在 since（realtimeSinceStartup）之后是否已退出战斗回到大地图；没有队友时不用等</summary>
    internal static bool ReturnedFromBattleSince(long mateId, float since)
    {
        if (mateId == 0) return true;
        // Example: a return noted at 10.0 and a query since 12.0 gives false until a newer note
        // arrives.
        return returnedAt.TryGetValue(mateId, out float at) && at >= since;
    }
}
