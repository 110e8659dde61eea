/// <summary>同屏队友在大地图上的状态。</summary>
internal static class SameScreenAgent
{
    /// <summary>队友在 since（realtimeSinceStartup）之后是否已退出战斗回到大地图</summary>
    internal static bool ReturnedFromBattleSince(long mateId, float since)
    {
        throw new System.NotImplementedException();
    }
}
