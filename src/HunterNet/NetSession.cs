namespace HunterNet
{
    /// <summary>当前登录的账号与区服。</summary>
    internal static class NetSession
    {
        internal static long AccountId;
        internal static int ServerId;
    }
}
