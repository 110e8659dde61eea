// Stand-in for the server's battle settlement (the real drop rules and tables are the server's and are
// not rebuilt): op 60 answers a battle's drops from its defeated enemies by the plainest rule, one item
// for each defeated enemy that the small drop table below lists, no chance roll; every drop gets a fresh
// instanceId and dropToken. Op 78 (world boss settlement) answers settled.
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

        public static void Register(ConcurrentDictionary<int, Func<Session, string, (int code, string data)>> handlers)
        {
            handlers[DropOp] = SettleDrops;
            handlers[BossOp] = SettleBoss;
        }

        /// <summary>Request {"battleId":"..","enemies":[{"id":..},..]}; answers {"battleId":"..","drops":[{instanceId,dropToken,num,itemId},..]}.</summary>
        static (int code, string data) SettleDrops(Session s, string data)
        {
            var request = JObject.Parse(data);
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
            return (0, new JObject { ["battleId"] = request["battleId"], ["drops"] = drops }.ToString(Formatting.None));
        }

        static (int code, string data) SettleBoss(Session s, string data)
        {
            return (0, JsonConvert.SerializeObject(new { settled = true }));
        }
    }
}
