/*
 * Checks that ArenaShenbaoHistory counts each player unit's self-uses of the shenbao item turn by
 * turn, matching them against the inventory balance each turn reports. Uses returns a count capped
 * at five, or null once the history is unknown. The history becomes unknown when the balance
 * disagrees with the self-uses seen, when a turn has no balance event, when a new match starts
 * past turn one, or when the starting count is not a whole number. Use and Left build the act and
 * balance events that Record takes.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class ArenaShenbaoHistoryTests
{
    const string Roster = "{\"arenaInventory\":{\"shenbao\":3}}";

    /// <summary>
    /// A shenbao act event (actionKind 4); leaving `to` out makes it a self-use, with toUnit equal
    /// to fromUnit.
    /// </summary>
    static BattleEvent Use(string from, string to = null) => new BattleEvent
    {
        kind = BattleEventKind.Act, actionKind = 4, actionId = "shenbao", fromUnit = from, toUnit = to ?? from
    };

    /// <summary>
    /// The balance event: a Buff tagged "arena-inventory" whose actionId holds the remaining count
    /// as JSON.
    /// </summary>
    static BattleEvent Left(int n) => new BattleEvent
    {
        kind = BattleEventKind.Buff, note = "arena-inventory", actionId = "{\"shenbao\":" + n + "}"
    };

    [Fact]
    public void CountsSelfUsesLoggedByTheBattle()
    {
        // A player battler in slot 1 is logged as "p1", the id Uses is asked about below.
        var hero = new GameObject("hero").AddComponent<Battler>();
        hero.battlerTeam = BattlerTeam.Player;
        hero.slotIndex = 1;
        BattleEventLog.Clear();
        BattleEventLog.Enabled = true;
        BattleEventLog.AddAct(new BattleCommand { user = hero, targets = new List<Battler> { hero }, originType = BattleCommanType.HumanItem, originId = "shenbao" });
        BattleEventLog.Add(Left(2));
        var history = new ArenaShenbaoHistory();
        // Starting from the roster's 3, one self-use and 2 left agree, so p1 has 1 use and p0 has
        // a known 0.
        history.Record("m1", Roster, 1, BattleEventLog.Snapshot().ToArray());
        BattleEventLog.Clear();
        Assert.Equal(1, history.Uses("p1"));
        Assert.Equal(0, history.Uses("p0"));
    }

    [Fact]
    public void OnlyPlayerSelfUsesCountAndEachUnitStopsAtFive()
    {
        var history = new ArenaShenbaoHistory();
        history.Reset("m1", "{\"arenaInventory\":{\"shenbao\":9}}");
        // Only self-uses are expected to move the balance: the enemy's use and p0's use on p1
        // leave 9, so p0 stays known at 0.
        history.Record("m1", null, 1, new[] { Use("e0"), Use("p0", "p1"), Left(9) });
        Assert.Equal(0, history.Uses("p0"));
        history.Record("m1", null, 2, new[] { Use("p0"), Use("p0"), Use("p0"), Left(6) });
        history.Record("m1", null, 3, new[] { Use("p0"), Use("p0"), Use("p0"), Left(3) });
        // Six self-uses over turns 2 and 3 (9→6→3) are reported as 5, the cap.
        Assert.Equal(5, history.Uses("p0"));
        // An empty unit id gives null, not 0.
        Assert.Null(history.Uses(""));
    }

    [Fact]
    public void HistoryBecomesUnknownUntilReset()
    {
        var history = new ArenaShenbaoHistory();
        history.Reset("m1", Roster);
        history.Record("m1", null, 1, new[] { Use("p0"), Left(1) });      // two gone, one use seen
        Assert.Null(history.Uses("p0"));

        history.Reset("m1", Roster);
        history.Record("m1", null, 1, new[] { Use("p0") });               // no balance event
        Assert.Null(history.Uses("p0"));

        history.Record("m2", Roster, 2, new[] { Use("p0"), Left(2) });    // new match resets; turn 2 skips 1
        Assert.Null(history.Uses("p0"));

        history.Record("m3", Roster, 1, new[] { Use("p0"), Left(2) });
        // The first turn-1 record (3→2, one use) stands, and the second record for turn 1 is
        // dropped.
        history.Record("m3", Roster, 1, new[] { Use("p0"), Left(1) });    // repeated turn ignored
        Assert.Equal(1, history.Uses("p0"));

        // A fractional starting count makes the history unknown straight after Reset.
        history.Reset("m4", "{\"arenaInventory\":{\"shenbao\":1.5}}");
        Assert.Null(history.Uses("p0"));
    }
}
