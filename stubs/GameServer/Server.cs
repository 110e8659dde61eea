// Stand-in for the game's server (not rebuilt here): listens on loopback, takes the sign-in and
// hands each request to the handler registered for its op. Wire: one JSON object per line,
// request {"ticket":5,"op":60,"data":"..."}, reply {"ticket":5,"code":0,"data":"..."}.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    /// <summary>One connected client; AccountId/ServerId are set by its sign-in.</summary>
    public sealed class Session
    {
        public long AccountId;
        public int ServerId;
        internal TcpClient tcp;
    }

    public sealed class Server
    {
        public const int SignInOp = 1;
        public const int BadSignIn = 400;
        public const int NotSignedIn = 401;
        public const int UnknownOp = 404;
        public const int HandlerFailed = 500;

        static readonly Encoding Utf8 = new UTF8Encoding(false);

        /// <summary>Request handlers by op: (session, data) -> (code, data).</summary>
        public readonly ConcurrentDictionary<int, Func<Session, string, (int code, string data)>> Handlers =
            new ConcurrentDictionary<int, Func<Session, string, (int code, string data)>>();

        readonly List<Session> sessions = new List<Session>();
        TcpListener listener;

        /// <summary>The bound port (useful after Start(0)).</summary>
        public int Port { get; private set; }

        public Server()
        {
            Handlers[SignInOp] = SignIn;
            Handlers[CloudSaveHandler.Op] = CloudSaveHandler.Handle;
            Handlers[TeamRelayHandler.Op] = TeamRelayHandler.Handle;
            BattleSettleHandler.Register(Handlers);
        }

        /// <summary>Listens on 127.0.0.1:port; 0 takes a free port.</summary>
        public void Start(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            new Thread(Accept) { IsBackground = true, Name = "GameServer" }.Start();
        }

        public void Stop()
        {
            listener.Stop();
            DropAll();
        }

        /// <summary>Closes every client connection (the listener stays up).</summary>
        public void DropAll()
        {
            lock (sessions)
                foreach (var s in sessions) s.tcp.Close();
        }

        void Accept()
        {
            try
            {
                while (true)
                {
                    var s = new Session { tcp = listener.AcceptTcpClient() };
                    lock (sessions) sessions.Add(s);
                    new Thread(() => Serve(s)) { IsBackground = true }.Start();
                }
            }
            catch (Exception)
            {
                // Stop() closed the listener
            }
        }

        void Serve(Session s)
        {
            try
            {
                var stream = s.tcp.GetStream();
                var reader = new StreamReader(stream, Utf8);
                var writer = new StreamWriter(stream, Utf8) { NewLine = "\n", AutoFlush = true };
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    var request = JObject.Parse(line);
                    int op = (int)request["op"];
                    var (code, data) = Dispatch(s, op, (string)request["data"]);
                    Console.WriteLine("[GameServer] " + s.AccountId + "/" + s.ServerId + " op " + op + " -> " + code);
                    lock (s) writer.WriteLine(JsonConvert.SerializeObject(new { ticket = (long)request["ticket"], code, data }));
                }
            }
            catch (Exception)
            {
                // closed, dropped or malformed line: the connection ends
            }
            lock (sessions) sessions.Remove(s);
            s.tcp.Close();
        }

        (int code, string data) Dispatch(Session s, int op, string data)
        {
            if (op != SignInOp && s.AccountId <= 0) return (NotSignedIn, "not signed in");
            if (!Handlers.TryGetValue(op, out var handler)) return (UnknownOp, "unknown op " + op);
            try
            {
                return handler(s, data);
            }
            catch (Exception ex)
            {
                return (HandlerFailed, ex.Message);
            }
        }

        // No password: any positive account and zone are accepted and answered back.
        static (int code, string data) SignIn(Session s, string data)
        {
            var who = JObject.Parse(data);
            long account = (long?)who["accountId"] ?? 0;
            int zone = (int?)who["serverId"] ?? 0;
            if (account <= 0 || zone <= 0) return (BadSignIn, "account and zone must be positive");
            s.AccountId = account;
            s.ServerId = zone;
            return (0, JsonConvert.SerializeObject(new { accountId = account, serverId = zone }));
        }
    }
}
