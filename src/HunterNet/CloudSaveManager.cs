using System;

namespace HunterNet
{
    /// <summary>云存档：推送当前存档，以及邮件领取的存档提交。</summary>
    internal static class CloudSaveManager
    {
        /// <summary>进行中的邮件领取操作，0 = 没有</summary>
        internal static long MailReceiptOperationStamp;
        internal static long MailReceiptDirtyRevision;

        internal static void MarkDirtyAndPushSoon()
        {
            throw new NotImplementedException();
        }

        internal static string TakeCommittedMailReceipt()
        {
            throw new NotImplementedException();
        }

        /// <summary>存档快照的哈希；在后台线程调用</summary>
        internal static string MailReceiptSnapshotHash(SavePlayer snapshot)
        {
            throw new NotImplementedException();
        }

        internal static void RememberCommittedMailSnapshot(string localHash, string serverHash, long stamp, SavePlayer original, long revision, int gamePastMinutes)
        {
            throw new NotImplementedException();
        }
    }
}
