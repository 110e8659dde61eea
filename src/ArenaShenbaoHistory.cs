/*
 * Counts, per unit key, how many shenbao items each unit has used on itself in the current match,
 * by checking turn-by-turn inventory balances against self-use events. Reset seeds the starting
 * count from a roster JSON. Record must receive turns in order, and any gap, unreadable count or
 * mismatch marks the history unknown until the next Reset; Uses then returns null.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

internal sealed class ArenaShenbaoHistory
{
    private readonly Dictionary<string, int> uses = new Dictionary<string,
        int>(StringComparer.Ordinal);
    private string matchId;
    private int confirmedTurn;
    private int? remainingItems;
    private bool historyKnown;

    internal void Reset(string id, string startingRoster)
    {
        matchId = id;
        confirmedTurn = 0;
        remainingItems = ReadCount(startingRoster, true);
        historyKnown = remainingItems.HasValue;
        uses.Clear();
    }

    internal void Record(string id, string startingRoster, int turn,
        BattleEvent[] events)
    {
        if (!string.Equals(matchId, id, StringComparison.Ordinal))
            Reset(id, startingRoster);
        // Repeated or older turns are ignored, and a skipped turn leaves the history unknown.
        if (turn <= confirmedTurn)
            return;
        if (turn != confirmedTurn + 1)
            historyKnown = false;
        confirmedTurn = turn;
        BattleEvent[] entries = events ?? Array.Empty<BattleEvent>();
        // The last inventory buff of the turn carries the balance as JSON in actionId.
        BattleEvent balance = entries.LastOrDefault(e => e.kind
            == BattleEventKind.Buff && e.note == "arena-inventory");
        int? remaining = ReadCount(balance.actionId, false);
        if (historyKnown && remainingItems.HasValue && remaining.HasValue)
        {
            string[] deltas = entries.Where(IsSelfUse).Select(e => e.fromUnit).ToArray();
            // The counts must match exactly. For example, 3 before, 1 after and two self-use
            // events credits both events' units; each event adds one, capped at 5 per key.
            if (remainingItems.Value - remaining.Value == deltas.Length)
            {
                foreach (string key in deltas)
                {
                    uses.TryGetValue(key, out int oldUses);
                    uses[key] = Math.Min(5, oldUses + 1);
                }
            }
            else
                historyKnown = false;
        }
        else
            historyKnown = false;
        // The balance is stored even when the check fails, so the next turn compares against it.
        remainingItems = remaining;
    }

    internal int? Uses(string key)
    {
        return !historyKnown || string.IsNullOrEmpty(key) ? (int?)null
            : uses.TryGetValue(key, out int used) ? used : 0;
    }

    private static bool IsSelfUse(BattleEvent entry)
    {
        return entry.kind == BattleEventKind.Act
            && entry.actionKind == (int)BattleCommanType.HumanItem
            && entry.actionId == "shenbao"
            && !string.IsNullOrEmpty(entry.fromUnit)
            && entry.fromUnit[0] == 'p'
            && entry.fromUnit == entry.toUnit;
    }

    /// <summary>
    /// roster selects arenaInventory.shenbao instead of the root shenbao. A missing field counts as
    /// 0 and a negative integer as 0, while a non-integer, unparsable or overflowing value gives
    /// null.
    /// </summary>
    private static int? ReadCount(string json, bool roster)
    {
        if (string.IsNullOrEmpty(json))
            return null;
        try
        {
            JObject root = JObject.Parse(json);
            JObject inventory = roster
                ? root["arenaInventory"] as JObject
                : root;
            if (inventory == null)
                return null;
            JToken value = inventory["shenbao"];
            return value == null ? 0
                : value.Type == JTokenType.Integer
                    ? Math.Max(0, value.Value<int>())
                    : (int?)null;
        }
        catch (JsonException) { return null; }
        catch (OverflowException) { return null; }
    }
}
