/*
 * Builds offline save paths under a dedicated folder inside persistentDataPath.
 */
using System.IO;
using UnityEngine;

namespace HunterNet.WorldBoss
{
    /// <summary>世界 Boss 本地测试：离线时存档另放一处。</summary>
    internal static class WorldBossLocalTest
    {
        internal static bool Active;
        internal static string DirectoryPath { get { return Path.Combine(Application.persistentDataPath, "WorldBossLocalTest"); } }

        internal static string SavePath(int saveIndex)
        {
            // Example: saveIndex 2 gives WorldBossLocalTest/Data2.save inside persistentDataPath.
            return Path.Combine(DirectoryPath, "Data" + saveIndex + ".save");
        }
    }
}
