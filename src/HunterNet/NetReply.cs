namespace HunterNet
{
    /// <summary>服务器回复：code 0 = 成功，data 为 JSON。</summary>
    internal sealed class NetReply
    {
        public int code;
        public string data;
    }
}
