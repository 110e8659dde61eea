/*
 * Checks the battle's record-keeping in statics: BattleEventLog's events and digest,
 * BattleResult's JSON and server override, and BattleRules' clearing. RecordBattle fills the log
 * and result with a known two-event battle that several tests reuse. Unit makes bare battlers
 * whose ids in the log come from their team plus slotIndex or battleSeq.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using Xunit;

// The game keeps battle state in statics and one engine loop: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The battle's records (event log, result, rules).
public class BattleRecordTests
{
    /// <summary>
    /// Players take their index as slotIndex and are logged as "p&lt;index&gt;". Enemies take it as
    /// battleSeq and are logged as "e&lt;index&gt;".
    /// </summary>
    static Battler Unit(BattlerTeam team, int index)
    {
        var b = new GameObject("unit").AddComponent<Battler>();
        b.battlerTeam = team;
        b.battlerName = "unit" + index;
        if (team == BattlerTeam.Player) b.slotIndex = index; else b.battleSeq = index;
        return b;
    }

    static void RecordBattle()
    {
        BattleEventLog.Clear();
        BattleEventLog.Enabled = true;
        BattleResult.MarkStart("field");
        BattleParam.exp = 30;
        BattleParam.gold = 12;
        BattleParam.getItems = new Dictionary<string, BattleParamGetItem> { { "potion", new BattleParamGetItem(2, false, 1, 0) } };
        var hero = Unit(BattlerTeam.Player, 0);
        var foe = Unit(BattlerTeam.Enemy, 3);
        // A shenbao use by p0 on e3, logged as the first of the two events.
        BattleEventLog.AddAct(new BattleCommand { user = hero, targets = new List<Battler> { foe }, originType = BattleCommanType.HumanItem, originId = "shenbao" });
        BattleEventLog.AddHeal(hero, 90, 10, "potion");
        // Fills the result from the parameters set above: a win with 30 exp, 12 gold and two
        // potions.
        BattleResult.Fill(true, true);
    }

    [Fact]
    public void BattleIsRecordedAndItsResultHandedOutOnce()
    {
        RecordBattle();
        List<BattleEvent> events = BattleEventLog.Snapshot();
        Assert.Equal(2, events.Count);
        Assert.Equal("p0", events[0].fromUnit);
        Assert.Equal("e3", events[0].toUnit);
        Assert.Equal(4, events[0].actionKind);
        Assert.Equal("shenbao", events[0].actionId);
        Assert.Equal(BattleEventKind.Heal, events[1].kind);
        string digest = BattleEventLog.Digest();
        // Each event ends with a newline, so two events split into three pieces.
        Assert.Equal(2, digest.Split('\n').Length - 1);

        Assert.Equal("{\"ended\":true,\"tag\":\"field\",\"isWin\":true,\"isAlive\":true,\"exp\":30,\"gold\":12,\"drops\":\"potion,2\"}", BattleResult.ConsumeJson());
        // ConsumeJson hands out the result once. The second call sees an unstarted, empty result.
        Assert.Contains("\"ended\":false,\"tag\":\"\"", BattleResult.ConsumeJson());

        RecordBattle();
        // New battler objects recording the same battle give the same digest.
        Assert.Equal(digest, BattleEventLog.Digest());
    }

    [Fact]
    public void DigestDoesNotDependOnTheCulture()
    {
        var culture = CultureInfo.CurrentCulture;
        try
        {
            RecordBattle();
            string invariant = BattleEventLog.Digest();
            // A -1 field is written into the digest. Formatting it with the current culture would
            // change it under sv-SE.
            Assert.Contains("|-1|", invariant);
            CultureInfo.CurrentCulture = new CultureInfo("sv-SE");
            Assert.Equal(invariant, BattleEventLog.Digest());
        }
        finally { CultureInfo.CurrentCulture = culture; }
    }

    [Fact]
    public void LogStopsAtItsCapAndWhileDisabled()
    {
        BattleEventLog.Clear();
        BattleEventLog.Enabled = false;
        BattleEventLog.Add(new BattleEvent { note = "off" });
        Assert.Equal(0, BattleEventLog.Count);
        Assert.Equal("", BattleEventLog.Digest());
        BattleEventLog.Enabled = true;
        for (int i = 0; i < 4001; i++) BattleEventLog.Add(new BattleEvent { value = i });
        // The cap keeps the first 4000 events: entry 3999 still holds 3999, and the 4001st add is
        // dropped.
        Assert.Equal(4000, BattleEventLog.Count);
        Assert.Equal(3999, BattleEventLog.Snapshot()[3999].value);
        BattleEventLog.Clear();
    }

    [Fact]
    public void ServerSettlementOverridesTheLocalResultUntilTheNextStart()
    {
        BattleResult.MarkStart("boss");
        BattleParam.exp = 50;
        BattleParam.gold = 5;
        BattleParam.getItems = new Dictionary<string, BattleParamGetItem>();
        // The server's -3 exp is reported as 0, and its 40 gold replaces the local 5.
        BattleResult.OverrideFromServer(-3, 40, "");
        BattleResult.Fill(true, true);
        Assert.Equal(0, BattleResult.Exp);
        Assert.Equal(40, BattleResult.Gold);
        BattleResult.MarkStart("boss");
        BattleResult.OverrideFromServer(5, 4, "shouqiang,1");
        BattleParam.getItems["huifuyao"] = new BattleParamGetItem(1, false, 1, 0);
        BattleResult.Fill(true, true);
        // The server's drop text wins over a drop added locally after the override.
        Assert.Equal("shouqiang,1", BattleResult.DropsText);

        BattleResult.MarkStart("say \"hi\"");
        BattleResult.Fill(false, false);
        // A new MarkStart clears the override, so the local 50 exp counts again.
        Assert.Equal(50, BattleResult.Exp);
        // Quotes in the tag are escaped in the JSON.
        Assert.Contains("\"tag\":\"say \\\"hi\\\"\"", BattleResult.PeekJson());
    }

    [Fact]
    public void ClearKeepsTheFriendlyDuelAndClearFriendlyEndsIt()
    {
        BattleRules.NoDrop = true;
        BattleRules.Friendly = true;
        BattleRules.PvpOppTeamJson = "{}";
        BattleRules.Tag = "duel";
        Assert.Equal("noDrop=1\u0001noConsume=0\u0001friendly=1\u0001tag=duel", BattleRules.Describe());
        BattleRules.Clear();
        // Clear keeps the friendly duel and its opponent team. Only ClearFriendly removes both.
        Assert.True(BattleRules.Any);
        Assert.Equal("{}", BattleRules.PvpOppTeamJson);
        BattleRules.ClearFriendly();
        Assert.False(BattleRules.Any);
        Assert.Null(BattleRules.PvpOppTeamJson);
    }
}
