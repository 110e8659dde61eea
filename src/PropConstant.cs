/// <summary>道具 id。</summary>
internal static class PropConstant
{
    /// <summary>
    /// Compared against SavePlayer.penwuId to tell which spray is active.
    /// </summary>
    internal static readonly string bidi = "bidi";                  // 避敌喷雾：遇敌减半
    internal static readonly string suodi = "suodi";                // 索敌喷雾：遇敌加倍
}
