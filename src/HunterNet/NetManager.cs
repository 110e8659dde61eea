namespace HunterNet
{
    /// <summary>与游戏服务器的连接。</summary>
    internal sealed class NetManager
    {
        /// <summary>联网后才创建</summary>
        internal static NetManager Instance;
        internal NetClient Client;
        internal bool Connected;
        internal bool IsReconnecting;
    }
}
