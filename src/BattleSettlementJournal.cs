/*
 * Keeps a lasting list of pending settlement requests for one account and zone. Open reads the
 * JSON file under persistentDataPath or a given root. Once a ".recovered" file exists it prefers
 * that one, and it falls back to ".bak" copies when a file will not load. The constructor checks
 * whatever state was read. TrackJson adds an intent keyed by op and id, Complete removes one, and
 * both save the list and undo the change in memory if saving throws. Each write goes to a ".tmp"
 * file that then replaces the target.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

[Serializable]
internal sealed class BattleSettlementIntent
{
    /// <summary>
    /// Only ServerBattleDropClient.SettleOp and 78 are treated specially; both require json.
    /// </summary>
    public int op;
    /// <summary>
    /// Must equal the battleId in json for SettleOp, or the sessionId in json for any other op.
    /// </summary>
    public string id;
    public string json;
}

[Serializable]
internal sealed class BattleSettlementState
{
    public long account;
    public int zone;
    public List<BattleSettlementIntent> pending = new List<BattleSettlementIntent>();
}

internal sealed class BattleSettlementJournal
{
    internal readonly BattleSettlementState State;
    private readonly Action<BattleSettlementState> persist;
    internal BattleSettlementJournal(long owner, int zone, BattleSettlementState state,
        Action<BattleSettlementState> save)
    {
        // A null state becomes an empty journal for owner and zone, which passes every check below
        // when both are positive.
        State = state ?? new BattleSettlementState
        {
            account = owner,
            zone = zone
        };
        // Rejects a state for another account or zone, a null pending list, and any intent that
        // lacks an id, or lacks json for SettleOp or 78.
        if (owner <= 0 || zone <= 0 || State.account != owner ||
            State.zone != zone || State.pending == null ||
            State.pending.Any(x => x == null || string.IsNullOrEmpty(x.id) ||
                ((x.op == ServerBattleDropClient.SettleOp || x.op == 78) && string.IsNullOrEmpty(x.json))))
            throw new InvalidDataException("战斗结算记录与账号不符");
        // Each op/id pair may appear once, and each intent's json must hold its id as a string;
        // for example op 78 with id "s1" needs {"sessionId":"s1"}. Null json is rejected because
        // value is then null. Malformed json throws a JsonException, which read turns into null.
        if (State.pending.GroupBy(x => new { x.op, x.id }).Any(group => group.Count() > 1) ||
            State.pending.Any(item =>
            {
                var value = item.json == null ? null : JObject.Parse(item.json)[item.op == ServerBattleDropClient.SettleOp
                    ? "battleId" : "sessionId"];
                return value?.Type != JTokenType.String ||
                    (string)value != item.id;
            }))
            throw new InvalidDataException("战斗结算编号不符");
        persist = save;
    }

    internal static BattleSettlementJournal Open(long owner, int zone, string root = null)
    {
        var directory = Path.Combine(root ?? UnityEngine.Application.persistentDataPath,
            "BattleSettlements");
        var primary = Path.Combine(directory, zone + "_" + owner + ".json");
        var recovered = primary + ".recovered";
        // While a recovered file or its backup exists, the primary file is used only as a last
        // fallback.
        var useRecovered = File.Exists(recovered) || File.Exists(recovered + ".bak");

        BattleSettlementJournal read(string path)
        {
            if (!File.Exists(path)) return null;
            try
            {
                var state = JsonConvert.DeserializeObject<BattleSettlementState>(
                    File.ReadAllText(path));
                // JSON "null" deserializes to null; treating it as bad data lets the backup
                // fallback run.
                if (state == null) throw new InvalidDataException("战斗结算记录无法读取");
                return new BattleSettlementJournal(owner, zone, state, value =>
                    write(path, value));
            }
            catch (Exception ex) when (ex is InvalidDataException ||
                ex is JsonException || ex is FileNotFoundException ||
                ex is DirectoryNotFoundException)
            {
                return null;
            }
        }

        void write(string path, BattleSettlementState state, bool keepBackup = true)
        {
            Directory.CreateDirectory(directory);
            var temp = path + ".tmp";
            // UTF-8 无 BOM，保证解析稳定。
            File.WriteAllText(temp, JsonConvert.SerializeObject(state));
            // The file being replaced is kept as ".bak" unless keepBackup is false; with no target
            // yet, the temp file is simply moved.
            if (File.Exists(path)) File.Replace(temp, path, keepBackup ? path + ".bak" : null);
            else File.Move(temp, path);
        }

        var selected = read(useRecovered ? recovered : primary);
        if (selected != null) return selected;

        // No files at all means a first run: start empty and write to the primary path on the
        // first change.
        if (!useRecovered && !File.Exists(primary) && !File.Exists(primary + ".bak"))
            return new BattleSettlementJournal(owner,zone,null,state=> write(primary,state));
        // Tries the chosen file's ".bak" first; in recovered mode it then tries primary and
        // primary.bak.
        var fallback = read((useRecovered ? recovered : primary) + ".bak") ??
            (useRecovered ? read(primary) ?? read(primary + ".bak") : null);
        // A recovered file that failed to load is copied to a uniquely named ".damaged-" file
        // before being overwritten.
        if (File.Exists(recovered))
            File.Copy(recovered,recovered + ".damaged-" + Guid.NewGuid().ToString("N"));
        // With no readable candidate the journal starts empty; it saves to the recovered path from
        // now on, so the next Open selects that file.
        var fresh = new BattleSettlementJournal(owner,zone,fallback?.State,
            state=> write(recovered,state));
        // 坏文件先另存一份，再写入可恢复的新记录。
        write(recovered,fresh.State,false);
        UnityEngine.Debug.LogWarning("[BattleSettlement] 已启用新的结算记录，保留原文件供恢复");
        return fresh;
    }

    internal BattleSettlementIntent Track(int op, string id, object request)
        => TrackJson(op, id, JsonConvert.SerializeObject(request));

    internal BattleSettlementIntent TrackJson(int op, string id, string json)
    {
        // Tracking the same op and id again with identical json returns the stored intent without
        // writing; different json throws, so only the first request is ever resent.
        var existing = State.pending.FirstOrDefault(x => x.op == op && x.id == id);
        if (existing != null)
        {
            if (existing.json != json)
                throw new InvalidOperationException("本场结算参数已变化，请保留原记录");
            return existing;
        }
        var item = new BattleSettlementIntent { op = op, id = id, json = json };
        State.pending.Add(item);
        // On a save failure the intent is removed again and the exception rethrown, keeping memory
        // in step with disk.
        try { persist(State); }
        catch
        {
            State.pending.Remove(item);
            throw;
        }
        return item;
    }

    internal void Complete(BattleSettlementIntent item)
    {
        var index = State.pending.IndexOf(item);
        // An intent that is not in the list, for example one already completed, is ignored.
        if (index < 0) return;
        State.pending.RemoveAt(index);
        try { persist(State); }
        catch
        {
            // Puts the intent back at its old position when saving fails.
            State.pending.Insert(index, item);
            throw;
        }
    }
}
