/*
 * Writes the local checkpoint through SaveManager. Any exception it throws reaches the caller
 * unchanged.
 */
namespace HunterNet.WorldBoss
{
    /// <summary>领取掉落后的存档检查点：失败时抛异常，调用方据此回滚。</summary>
    internal static class WorldBossReceiptCheckpoint
    {
        /// <summary>同步写下当前存档；save 即当前存档（调用方已核对）</summary>
        internal static void Save(SavePlayer save)
        {
            SaveManager.SaveLocalCheckpoint();
        }
    }
}
