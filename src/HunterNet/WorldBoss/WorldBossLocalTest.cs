using System;

namespace HunterNet.WorldBoss
{
    /// <summary>世界 Boss 本地测试：离线时存档另放一处。</summary>
    internal static class WorldBossLocalTest
    {
        internal static bool Active;
        internal static string DirectoryPath;

        internal static string SavePath(int saveIndex)
        {
            throw new NotImplementedException();
        }
    }
}
