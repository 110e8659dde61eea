/*
 * Pushes the local save to the server, throttled. MarkDirtyAndPushSoon bumps the revision, sets
 * dirty and schedules at most one coroutine per NetManager. That coroutine waits PushInterval real
 * seconds and for a connection, then Push sends the BinaryFormatter bytes of the save as base64
 * together with any committed mail for that same save. A failed reply sets dirty again and
 * reschedules; a success clears Committed if nothing replaced it. Mail claims get a stamp from
 * BeginMailReceipt, and RememberCommittedMailSnapshot records the claim and triggers a push.
 */
using System;
using System.Collections;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using Newtonsoft.Json;
using UnityEngine;

namespace HunterNet
{
    /// <summary>云存档：推送当前存档，以及邮件领取的存档提交。</summary>
    internal static class CloudSaveManager
    {
        /// <summary>推云存档的 op（服务端按账号、区服留最新一份）</summary>
        internal const int CloudSaveOp = 20;
        /// <summary>推云节流：标脏后最多等这么久（秒），期间的多次标脏合成一次推送</summary>
        internal static float PushInterval = 3f;

        /// <summary>进行中的邮件领取操作，0 = 没有</summary>
        internal static long MailReceiptOperationStamp;
        /// <summary>存档标脏的次数；邮件提交记下当时的值</summary>
        internal static long MailReceiptDirtyRevision;

        /// <summary>本地已落盘、尚未随云存档推给服务端的邮件领取</summary>
        internal sealed class CommittedMail
        {
            public string receipt;          // 服务端的领取回执
            public string hash;             // 落盘快照的哈希
            public long stamp;
            public long revision;
            public int gamePastMinutes;
            internal SavePlayer save;       // 领取时的存档（不推送）
        }
        internal static CommittedMail Committed;

        private static long lastStamp;
        private static string mailReceipt;
        private static bool dirty;
        private static NetManager scheduledOn;

        /// <summary>热更层开始一次邮件领取，receipt 为服务端给的领取回执；返回操作戳</summary>
        internal static long BeginMailReceipt(string receipt)
        {
            mailReceipt = receipt;
            // lastStamp starts at 0 and is incremented before use, so stamps run 1, 2, 3 and 0
            // still means no operation.
            return MailReceiptOperationStamp = ++lastStamp;
        }

        internal static void MarkDirtyAndPushSoon()
        {
            ++MailReceiptDirtyRevision;
            dirty = true;
            PushSoon();
        }

        private static void PushSoon()
        {
            var net = NetManager.Instance;
            // One pending push per NetManager instance; marks made while one is waiting are sent
            // by it.
            if (net == null || scheduledOn == net) return; // 未联网时只标脏，下次标脏再推
            scheduledOn = net;
            net.StartCoroutine(PushLater(net));
        }

        private static IEnumerator PushLater(NetManager net)
        {
            yield return new WaitForSecondsRealtime(PushInterval);
            yield return new WaitUntil(() => net.Connected); // 断线期间的改动，重连后补推
            // Cleared before Push, so a mark made during the request schedules a new push.
            scheduledOn = null;
            Push(net);
        }

        private static void Push(NetManager net)
        {
            SavePlayer save = SaveManager.GetSavePlayer();
            // Returns without clearing dirty, so a later mark retries the push.
            if (!dirty || !SaveManager.OnlineMode || save == null || !SaveManager.SaveBelongsToCurrentAccount()) return;
            dirty = false;
            // Compared by reference: the mail goes out only with the exact save object it was
            // claimed on.
            var mail = Committed != null && Committed.save == save ? Committed : null;
            string json = JsonConvert.SerializeObject(new
            {
                revision = MailReceiptDirtyRevision,
                save = Convert.ToBase64String(Serialize(save)),
                mail
            });
            net.Client.SendTracked(CloudSaveOp, json, reply =>
            {
                if (reply.code != 0)
                {
                    Debug.LogWarning("[CloudSave] 推送失败，稍后重推：" + reply.data);
                    dirty = true;
                    PushSoon();
                    return;
                }
                // Clears only if Committed is still this object, so a newer commit made during the
                // request is kept.
                if (mail != null && Committed == mail) Committed = null;
            });
        }

        /// <summary>取走本次领取的服务端回执（没有时为 null）</summary>
        internal static string TakeCommittedMailReceipt()
        {
            string receipt = mailReceipt;
            // Take-once: a second call returns null until a new receipt begins.
            mailReceipt = null;
            return receipt;
        }

        /// <summary>存档快照的哈希；在后台线程调用</summary>
        internal static string MailReceiptSnapshotHash(SavePlayer snapshot)
        {
            // SHA-256 of the binary serialisation, as uppercase hex.
            return Convert.ToHexString(SHA256.HashData(Serialize(snapshot)));
        }

        /// <summary>领取已随快照落盘：记下回执，随下次云存档推送</summary>
        internal static void RememberCommittedMailSnapshot(string localHash, string serverReceipt, long stamp, SavePlayer original, long revision, int gamePastMinutes)
        {
            // A null receipt records nothing and does not trigger a push.
            if (serverReceipt == null) return;
            Committed = new CommittedMail
            {
                receipt = serverReceipt, hash = localHash, stamp = stamp, revision = revision,
                gamePastMinutes = gamePastMinutes, save = original
            };
            // Clears the operation stamp only for that same operation; a newer operation keeps its
            // stamp.
            if (MailReceiptOperationStamp == stamp) MailReceiptOperationStamp = 0;
            MarkDirtyAndPushSoon();
        }

        private static byte[] Serialize(SavePlayer save)
        {
            using (var stream = new MemoryStream())
            {
                // BinaryFormatter requires the save and everything it references to be marked
                // Serializable.
                new BinaryFormatter().Serialize(stream, save);
                return stream.ToArray();
            }
        }
    }
}
