/*
 * Plain static fields, zero by default, overwritten on each successful sign-in.
 */
namespace HunterNet
{
    /// <summary>当前登录的账号与区服（登录成功时由 NetManager 写入）。</summary>
    internal static class NetSession
    {
        internal static long AccountId;
        internal static int ServerId;
    }
}
