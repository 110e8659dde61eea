/*
 * Runs a line-based JSON request/reply channel over TCP. Open starts a background thread that
 * connects and queues every received line as an Incoming entry. SendTracked writes requests from
 * the main thread and files each callback under a new ticket. Pump runs each frame on the main
 * thread, matches replies to those callbacks and drops anything from a link other than the current
 * one. Close and every disconnect queue LinkLost replies for all pending tickets, so each callback
 * runs at most once.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace HunterNet
{
    /// <summary>
    /// 向服务器发请求并按票号等回复。TCP 上每行一个 JSON：
    /// 请求 {"ticket":5,"op":60,"data":"..."}，回复 {"ticket":5,"code":0,"data":"..."}。
    /// 读线程只把收到的东西排队，回调都在主线程 Pump 时执行。
    /// </summary>
    internal sealed class NetClient
    {
        /// <summary>未连接或断线时给待回复请求的错误码（请求方自行决定是否重发）</summary>
        internal const int LinkLost = -1;

        private static readonly Encoding Utf8 = new UTF8Encoding(false);

        /// <summary>
        /// One connection attempt. open turns true only when Pump handles the connect entry, so
        /// SendTracked reports LinkLost until then.
        /// </summary>
        private sealed class Link
        {
            internal readonly TcpClient tcp = new TcpClient();
            internal StreamWriter writer;
            internal bool open;
        }

        // state: 0 回复，1 连上，2 断开，3 推送
        private struct Incoming
        {
            /// <summary>
            /// The connection that produced the entry. It is null for failures that SendTracked and
            /// FailPending queue locally, and Pump never filters those out.
            /// </summary>
            internal Link link;
            internal int state;
            internal long ticket;
            internal int code;
            internal string data;
        }

        private readonly ConcurrentQueue<Incoming> inbox = new ConcurrentQueue<Incoming>();
        /// <summary>
        /// Used only from the main thread. An entry stays until Pump delivers its reply or
        /// CancelPending removes it.
        /// </summary>
        private readonly Dictionary<long, Action<NetReply>> pending = new Dictionary<long, Action<NetReply>>();
        /// <summary>
        /// Pre-incremented, so the first ticket is 1 and none is ever 0, the value that marks a
        /// push.
        /// </summary>
        private long lastTicket;
        private Link link;

        /// <summary>连上（true）或断开、连不上（false）时在主线程调用</summary>
        internal Action<bool> OnLink;
        /// <summary>服务器主动推送（票号 0）时以其 data 在主线程调用</summary>
        internal Action<string> OnPush;

        /// <summary>正在连接或已连上</summary>
        internal bool HasLink => link != null;

        /// <summary>在后台线程连接并读回复</summary>
        internal void Open(string host, int port)
        {
            var l = link = new Link();
            new Thread(() => Run(l, host, port)) { IsBackground = true, Name = "NetClient" }.Start();
        }

        /// <summary>关闭连接；待回复的请求按断线失败，该连接之后收到的不再送达</summary>
        internal void Close()
        {
            var l = link;
            if (l == null) return;
            // Clearing link first means this link's own disconnect entry later fails the match in
            // Pump, so OnLink is not raised for a deliberate close.
            link = null;
            l.tcp.Close();
            FailPending();
        }

        /// <summary>发出请求，返回票号；收到回复时调用 onReply</summary>
        internal long SendTracked(int op, string json, Action<NetReply> onReply)
        {
            long ticket = ++lastTicket;
            pending[ticket] = onReply;
            var l = link;
            if (l == null || !l.open)
            {
                // The failure goes through the queue rather than a direct call, so onReply runs
                // later inside Pump and never before SendTracked returns.
                inbox.Enqueue(new Incoming { ticket = ticket, code = LinkLost, data = "not connected" });
                return ticket;
            }
            try
            {
                l.writer.WriteLine(JsonConvert.SerializeObject(new { ticket, op, data = json }));
            }
            catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException)
            {
                // 读线程随即报断线，此请求与其他待回复的一起失败
                l.tcp.Close();
            }
            return ticket;
        }

        /// <summary>放弃等待该票号的回复</summary>
        internal void CancelPending(long ticket, string reason)
        {
            if (pending.Remove(ticket)) Debug.Log("[Net] 放弃请求 " + ticket + "：" + reason);
        }

        /// <summary>主线程每帧调用：送出回复与连接事件（本帧回调里新排入的留到下一帧）</summary>
        internal void Pump()
        {
            // n is fixed at the start. With 3 entries queued, a callback that queues 2 more leaves
            // those 2 for the next frame.
            for (int n = inbox.Count; n > 0 && inbox.TryDequeue(out var m); n--)
            {
                if (m.state == 0)
                {
                    // 已关闭连接上的回复、已取消或已按断线失败的票号不再回调
                    if (m.link != null && m.link != link ||
                        !pending.TryGetValue(m.ticket, out var onReply)) continue;
                    pending.Remove(m.ticket);
                    onReply(new NetReply { code = m.code, data = m.data });
                }
                else if (m.state == 3)
                {
                    if (m.link == link) OnPush?.Invoke(m.data);
                }
                else if (m.link == link)
                {
                    if (m.state == 1)
                        link.open = true;
                    else
                    {
                        // Clearing link before FailPending marks the disconnect as handled. The
                        // LinkLost entries carry no link, so they pass the link check on the next
                        // Pump.
                        link = null;
                        FailPending();
                    }
                    OnLink?.Invoke(m.state == 1);
                }
            }
        }

        // 排在队尾，下一次 Pump 里逐个回调
        private void FailPending()
        {
            // The keys are copied because entries are removed later in Pump. A ticket failed twice
            // is delivered once, because the second entry finds nothing in pending.
            foreach (var ticket in pending.Keys.ToList())
                inbox.Enqueue(new Incoming { ticket = ticket, code = LinkLost, data = "link lost" });
        }

        private void Run(Link l, string host, int port)
        {
            try
            {
                l.tcp.Connect(host, port);
                var stream = l.tcp.GetStream();
                l.writer = new StreamWriter(stream, Utf8) { NewLine = "\n", AutoFlush = true };
                inbox.Enqueue(new Incoming { link = l, state = 1 });
                var reader = new StreamReader(stream, Utf8);
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    var reply = JObject.Parse(line);
                    // Any parse or cast failure here lands in the catch below and ends the
                    // connection.
                    long ticket = (long)reply["ticket"];
                    inbox.Enqueue(new Incoming { link = l, state = ticket == 0 ? 3 : 0, ticket = ticket,
                        code = (int)reply["code"], data = (string)reply["data"] });
                }
            }
            catch (Exception)
            {
                // 连不上、读失败或收到坏数据，都按断线处理
            }
            // Reached after both end of stream and any exception, so each Run queues exactly one
            // disconnect entry.
            l.tcp.Close();
            inbox.Enqueue(new Incoming { link = l, state = 2 });
        }
    }
}
