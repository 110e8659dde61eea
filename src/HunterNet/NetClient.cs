using System;

namespace HunterNet
{
    /// <summary>向服务器发请求并按票号等回复。</summary>
    internal sealed class NetClient
    {
        /// <summary>发出请求，返回票号；收到回复时调用 onReply</summary>
        internal long SendTracked(int op, string json, Action<NetReply> onReply)
        {
            throw new NotImplementedException();
        }

        /// <summary>放弃等待该票号的回复</summary>
        internal void CancelPending(long ticket, string reason)
        {
            throw new NotImplementedException();
        }
    }
}
