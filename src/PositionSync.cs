using System;

internal static class PositionSync
{
    /// <summary>把当前大地图位置写进存档（locId/posX/posY）。</summary>
    internal static void Apply(SavePlayer sp)
    {
        throw new NotImplementedException();
    }
}
