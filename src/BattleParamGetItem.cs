/// <summary>本场的一种掉落。</summary>
internal class BattleParamGetItem
{
    internal int num;
    internal bool isLegend;
    internal int level;
    internal int legendLevel;

    /// <summary>
    /// BattleSnapshotFeature rebuilds entries from a saved count only, as non-legend and level 0.
    /// </summary>
    internal BattleParamGetItem(int num, bool isLegend, int level, int legendLevel)
    {
        this.num = num;
        this.isLegend = isLegend;
        this.level = level;
        this.legendLevel = legendLevel;
    }
}
