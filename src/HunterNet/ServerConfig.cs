/*
 * Static connection settings, plus two helpers that map a resource URL to the preferred or the
 * alternate public host.
 */
using System;

namespace HunterNet
{
    /// <summary>服务器设置。</summary>
    internal static class ServerConfig
    {
        /// <summary>游戏服务器地址（这里为本机）</summary>
        internal static string Host = "127.0.0.1";
        internal static int Port = 7777;
        /// <summary>备用公网地址（主机名）；为空表示没有</summary>
        internal static string AlternatePublicHost;

        /// <summary>换成首选公网地址：资源根已按首选地址配置，原样返回</summary>
        internal static string PreferredPublicUrl(string url)
        {
            return url;
        }

        /// <summary>换成备用公网地址；没有时为 null</summary>
        internal static string AlternatePublicUrl(string url)
        {
            if (string.IsNullOrEmpty(AlternatePublicHost)) return null;
            // UriBuilder keeps the scheme, port, path and query and swaps only the host, returning
            // a new absolute URL string.
            return new UriBuilder(url) { Host = AlternatePublicHost }.Uri.AbsoluteUri;
        }
    }
}
