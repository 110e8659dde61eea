// Stand-in for the server's cloud save storage: keeps the latest pushed save per account and zone
// (in memory, for the life of the process).
using System.Collections.Concurrent;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public static class CloudSaveHandler
    {
        public const int Op = 20;

        static readonly ConcurrentDictionary<(long, int), string> latest = new ConcurrentDictionary<(long, int), string>();

        /// <summary>Request {"revision":n,"save":"&lt;base64 save&gt;","mail":{...} or null}; answers {"revision":n}.</summary>
        public static (int code, string data) Handle(Session s, string data)
        {
            var push = JObject.Parse(data);
            if (string.IsNullOrEmpty((string)push["save"])) return (Server.HandlerFailed, "no save");
            latest[(s.AccountId, s.ServerId)] = data;
            return (0, JsonConvert.SerializeObject(new { revision = (long)push["revision"] }));
        }

        /// <summary>The latest push of that account and zone as it came, or null.</summary>
        public static string Latest(long account, int zone)
        {
            return latest.TryGetValue((account, zone), out var data) ? data : null;
        }
    }
}
