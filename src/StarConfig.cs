/// <summary>
/// A static holder for one mutable battle setting, read at runtime.
/// </summary>
internal static class StarConfig
{
    /// <summary>战斗中突变时 legendLevel（敌人星级）的上限：与品质星级同为 ConstantSet.QUALITY_MAX_STAR。</summary>
    internal static int LegendMaxLevel = ConstantSet.QUALITY_MAX_STAR;
}
