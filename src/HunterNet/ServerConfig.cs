using System;

namespace HunterNet
{
    /// <summary>服务器设置。</summary>
    internal static class ServerConfig
    {
        /// <summary>换成首选公网地址</summary>
        internal static string PreferredPublicUrl(string url)
        {
            throw new NotImplementedException();
        }

        /// <summary>换成备用公网地址；没有时为 null</summary>
        internal static string AlternatePublicUrl(string url)
        {
            throw new NotImplementedException();
        }
    }
}
