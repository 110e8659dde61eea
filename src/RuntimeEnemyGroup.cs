/// <summary>运行时搭建的敌群布局：每列至多 4 只（与我方 4 个上场位同高），各列以敌群原点为中心左右排开。</summary>
internal static class RuntimeEnemyGroup
{
    const int PerColumn = 4;
    const float ColumnGap = 1.2f;

    /// <summary>count 只敌人时左列的局部 x。</summary>
    internal static float LeftColumnLocalX(int count)
    {
        // Ceiling of count/4, at least 1. Example: count 5 gives 2 columns and a left x of -0.6.
        int columns = (System.Math.Max(1, count) + PerColumn - 1) / PerColumn;
        return -(columns - 1) * 0.5f * ColumnGap;
    }
}
