internal static class StarConfig
{
    // TODO 数值未定：战斗中突变时 legendLevel 的上限
    internal static int LegendMaxLevel;
}
