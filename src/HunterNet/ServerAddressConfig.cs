using System;
using System.Collections;

namespace HunterNet
{
    /// <summary>服务器地址表。</summary>
    internal static class ServerAddressConfig
    {
        /// <summary>更新资源前准备好地址（协程）</summary>
        internal static IEnumerator Prepare()
        {
            throw new NotImplementedException();
        }
    }
}
