// Stand-in for the server's team relay: two signed-in accounts that each asked for the other form a
// team, and what one sends is pushed to the other as it came, with "from" added (a push is a line
// with ticket 0). In memory, for the life of the process.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public static class TeamRelayHandler
    {
        public const int Op = 90;
        public const int NoTeam = 409;
        public const int MateOffline = 410;

        static readonly Encoding Utf8 = new UTF8Encoding(false);
        static readonly ConcurrentDictionary<long, long> wants = new ConcurrentDictionary<long, long>();
        static readonly ConcurrentDictionary<long, Session> online = new ConcurrentDictionary<long, Session>();

        /// <summary>{"k":"join","mate":id} asks for a team with that account and answers {"formed":bool}; when the
        /// mate had already asked for this one, the mate is pushed {"k":"formed","from":this account}.
        /// Any other JSON object goes to the mate with "from" set.</summary>
        public static (int code, string data) Handle(Session s, string data)
        {
            var msg = JObject.Parse(data);
            msg["from"] = s.AccountId;
            if ((string)msg["k"] == "join")
            {
                long asked = (long)msg["mate"];
                wants[s.AccountId] = asked;
                online[s.AccountId] = s;
                bool formed = wants.TryGetValue(asked, out long back) && back == s.AccountId;
                if (formed) Push(asked, JsonConvert.SerializeObject(new { k = "formed", from = s.AccountId }));
                return (0, JsonConvert.SerializeObject(new { formed }));
            }
            if (!wants.TryGetValue(s.AccountId, out long mate) || !wants.TryGetValue(mate, out long mateWants) || mateWants != s.AccountId)
                return (NoTeam, "no team");
            return Push(mate, msg.ToString(Formatting.None)) ? (0, "") : (MateOffline, "mate offline");
        }

        // Written under the session's lock, as the replies are (Server.Serve).
        static bool Push(long account, string data)
        {
            if (!online.TryGetValue(account, out Session to)) return false;
            byte[] line = Utf8.GetBytes(JsonConvert.SerializeObject(new { ticket = 0, code = 0, data }) + "\n");
            try
            {
                lock (to) to.tcp.GetStream().Write(line, 0, line.Length);
                return true;
            }
            catch (Exception)
            {
                // the mate's connection is closed or dropped
                online.TryRemove(new KeyValuePair<long, Session>(account, to));
                return false;
            }
        }
    }
}
