namespace HunterNet
{
    /// <summary>热更补丁。</summary>
    internal static class HotfixUpdater
    {
        /// <summary>补丁与资源的远端根（设置项：文件 URL 或路径）</summary>
        internal static string PatchRoot;
    }
}
