/*
 * Normalizes HotfixUpdater.PatchRoot in place. The coroutine finishes on its first step.
 */
using System;
using System.Collections;
using System.IO;

namespace HunterNet
{
    /// <summary>服务器地址表。</summary>
    internal static class ServerAddressConfig
    {
        /// <summary>更新资源前准备好地址（协程）：资源根（设置项，文件 URL 或路径）规整成绝对 URL、去掉末尾的 /，
        /// 资源服务在其后拼 /<包名>/<平台>，ServerConfig 在其上换首选/备用公网地址</summary>
        internal static IEnumerator Prepare()
        {
            string root = HotfixUpdater.PatchRoot;
            if (!string.IsNullOrEmpty(root))
            {
                // A value without a scheme is a path; it is made absolute and turned into a file
                // URI.
                if (!root.Contains("://")) root = new Uri(Path.GetFullPath(root)).AbsoluteUri;
                HotfixUpdater.PatchRoot = root.TrimEnd('/');
            }
            yield break;
        }
    }
}
