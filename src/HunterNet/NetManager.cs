/*
 * Owns one NetClient and drives it from Update. Connect stores the account and zone and opens a
 * fresh link. Each successful connect sends a sign-in with those values, and each lost or failed
 * link schedules another Open RetryDelay seconds later. Connected becomes true only after a
 * sign-in reply with code 0, which also fills NetSession. A non-zero code closes the link and
 * stops retrying.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace HunterNet
{
    /// <summary>
    /// 与游戏服务器的连接：连上后登录；断线后自动重连并重新登录。
    /// 回复在 Update（主线程）里送达。
    /// </summary>
    internal sealed class NetManager : MonoBehaviour
    {
        /// <summary>登录请求的 op</summary>
        internal const int SignInOp = 1;
        /// <summary>断线后重连的间隔（秒）</summary>
        internal static float RetryDelay = 2f;

        /// <summary>联网后才创建</summary>
        internal static NetManager Instance;
        internal NetClient Client;
        /// <summary>已连上并登录</summary>
        internal bool Connected;
        internal bool IsReconnecting;

        private long account;
        private int zone;
        private float retryAt;

        private void Awake()
        {
            Instance = this;
            Client = new NetClient { OnLink = OnLink };
        }

        private void OnDestroy()
        {
            if (Instance == this) Instance = null;
            Client.Close();
        }

        /// <summary>连接 ServerConfig 的地址，并以该账号、区服登录</summary>
        internal void Connect(long accountId, int serverId)
        {
            account = accountId;
            zone = serverId;
            // Closing first fails the old link's pending requests and keeps its late entries away
            // from OnLink.
            Client.Close();
            Connected = false;
            IsReconnecting = false;
            Client.Open(ServerConfig.Host, ServerConfig.Port);
        }

        private void Update()
        {
            Client.Pump();
            // HasLink turns false only after a disconnect or Close, so a link that is still
            // connecting is never opened twice.
            if (IsReconnecting && !Client.HasLink && Time.realtimeSinceStartup >= retryAt)
                Client.Open(ServerConfig.Host, ServerConfig.Port);
        }

        private void OnLink(bool up)
        {
            if (!up)
            {
                // 断线或连不上：稍后重连
                if (!IsReconnecting) Debug.LogWarning("[Net] 与服务器断开，重连中");
                Connected = false;
                IsReconnecting = true;
                // Example: a drop at 100.0 s of real time makes Update reopen from 102.0 s on with
                // the default delay.
                retryAt = Time.realtimeSinceStartup + RetryDelay;
                return;
            }
            string json = JsonConvert.SerializeObject(new { accountId = account, serverId = zone });
            Client.SendTracked(SignInOp, json, reply =>
            {
                // 登录途中断线，由断线处理重连
                if (reply.code == NetClient.LinkLost) return;
                if (reply.code != 0)
                {
                    Debug.LogError("[Net] 登录失败：" + reply.data);
                    // Close clears the link before its disconnect entry arrives, so OnLink(false)
                    // does not fire and no retry follows.
                    Client.Close();
                    Connected = false;
                    IsReconnecting = false;
                    return;
                }
                var who = JObject.Parse(reply.data);
                NetSession.AccountId = (long)who["accountId"];
                NetSession.ServerId = (int)who["serverId"];
                Connected = true;
                IsReconnecting = false;
                Debug.Log("[Net] 已登录 " + NetSession.AccountId + " / " + NetSession.ServerId);
            });
        }
    }
}
