// Stand-in for the server's battle settlement (the real drop rules and tables are the server's and are
// not rebuilt): op 60 answers a battle's drops from its defeated enemies by the plainest rule, one item
// for each defeated enemy that the small drop table below lists, no chance roll; every drop gets a fresh
// instanceId and dropToken. A battle is settled once: a battleId already settled for the same account and
// zone is answered with the same drops as the first time (in memory, for the life of the process).
// Op 78 (world boss settlement) answers settled.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public static class BattleSettleHandler
    {
        public const int DropOp = 60;
        public const int BossOp = 78;

        /// <summary>The stand-in's drop table: enemy id -> the equipment it drops.</summary>
        public static readonly Dictionary<string, string> Drops = new Dictionary<string, string> { { "e_ant", "shouqiang" } };

        static readonly ConcurrentDictionary<(long, int, string), string> settled = new ConcurrentDictionary<(long, int, string), string>();

        public static void Register(ConcurrentDictionary<int, Func<Session, string, (int code, string data)>> handlers)
        {
            handlers[DropOp] = SettleDrops;
            handlers[BossOp] = SettleBoss;
        }

        /// <summary>Request {"battleId":"..","enemies":[{"id":..},..]}; answers {"battleId":"..","drops":[{instanceId,dropToken,num,itemId},..]}.</summary>
        static (int code, string data) SettleDrops(Session s, string data)
        {
            var request = JObject.Parse(data);
            var battle = (s.AccountId, s.ServerId, (string)request["battleId"]);
            if (settled.TryGetValue(battle, out string first)) return (0, first);
            var drops = new JArray();
            foreach (var enemy in request["enemies"])
                if (Drops.TryGetValue((string)enemy["id"] ?? "", out string item))
                    drops.Add(new JObject
                    {
                        ["instanceId"] = Guid.NewGuid().ToString("N"),
                        ["dropToken"] = Guid.NewGuid().ToString("N"),
                        ["num"] = 1,
                        ["itemId"] = item
                    });
            return (0, settled.GetOrAdd(battle, new JObject { ["battleId"] = request["battleId"], ["drops"] = drops }.ToString(Formatting.None)));
        }

        static (int code, string data) SettleBoss(Session s, string data)
        {
            return (0, JsonConvert.SerializeObject(new { settled = true }));
        }
    }
}
