/*
 * Tests the battle settlement journal inside a folder under the system temp path that is unique to
 * each test, and Dispose deletes it recursively. The journal is opened for account 1001 in zone 3,
 * intents are tracked by operation code, id and JSON, and then the journal is reopened from disk.
 * This checks that entries persist in tracking order and that completed entries drop out. Other
 * tests damage the primary file to force recovery from its .bak copy, and give the constructor a
 * hand-written validation state or a writer that throws.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

// The settlement journal on a temporary folder.
public class BattleSettlementJournalTests : IDisposable
{
    /// <summary>
    /// The "N" format gives the Guid's 32 hex digits with no hyphens, and xUnit builds a new
    /// instance for each test, so no two tests share a folder.
    /// </summary>
    readonly string root = Path.Combine(Path.GetTempPath(), "journal-" + Guid.NewGuid().ToString("N"));
    /// <summary>
    /// The file name puts zone 3 before account 1001, matching Open(1001, 3, root) and the account
    /// and zone fields used below.
    /// </summary>
    string Primary => Path.Combine(root, "BattleSettlements", "3_1001.json");

    public void Dispose() { if (Directory.Exists(root)) Directory.Delete(root, true); }

    [Fact]
    public void TrackedSettlementSurvivesReopenUntilCompleted()
    {
        var journal = BattleSettlementJournal.Open(1001, 3, root);
        var drop = journal.Track(60, "b1", new BattleClientSettleReq { battleId = "b1" });
        journal.TrackJson(78, "s1", "{\"sessionId\":\"s1\"}");
        // Tracking the same operation and id again hands back the intent already stored instead of
        // adding a second one.
        Assert.Same(drop, journal.Track(60, "b1", new BattleClientSettleReq { battleId = "b1" }));

        // A second Open reads the file back, so the pending ids must come out in tracking order:
        // b1, then s1.
        var reopened = BattleSettlementJournal.Open(1001, 3, root);
        Assert.Equal(new[] { "b1", "s1" }, reopened.State.pending.ConvertAll(x => x.id));
        // Completing an entry rewrites the file, which is why a third Open sees only s1.
        reopened.Complete(reopened.State.pending[0]);
        Assert.Equal("s1", Assert.Single(BattleSettlementJournal.Open(1001, 3, root).State.pending).id);
        // Reusing a pending operation and id with different JSON is refused rather than merged.
        Assert.Throws<InvalidOperationException>(() => reopened.TrackJson(78, "s1", "{\"sessionId\":\"s1\",\"x\":1}"));
    }

    [Fact]
    public void DamagedFileIsRecoveredFromItsBackup()
    {
        var journal = BattleSettlementJournal.Open(1001, 3, root);
        journal.TrackJson(60, "b1", "{\"battleId\":\"b1\"}");
        journal.TrackJson(60, "b2", "{\"battleId\":\"b2\"}");   // the first state is now the .bak
        // The truncated JSON makes the primary file unreadable.
        File.WriteAllText(Primary, "{\"account\":");
        var warnings = new List<string>();
        Application.LogCallback watch = (text, stack, type) => { if (type == LogType.Warning) warnings.Add(text); };
        Application.logMessageReceived += watch;
        try
        {
            // Recovery loads the .bak, which holds the state after b1 only, so b2 is lost; the
            // damaged file is kept beside it as .recovered and exactly one warning is logged.
            var recovered = BattleSettlementJournal.Open(1001, 3, root);
            Assert.Equal("b1", Assert.Single(recovered.State.pending).id);
            Assert.True(File.Exists(Primary + ".recovered"));
            Assert.Single(warnings);
            recovered.TrackJson(60, "b3", "{\"battleId\":\"b3\"}");
            // After recovery the journal writes normally again: b1 plus b3 gives 2 entries.
            Assert.Equal(2, BattleSettlementJournal.Open(1001, 3, root).State.pending.Count);
        }
        finally { Application.logMessageReceived -= watch; }
    }

    [Fact]
    public void AnotherAccountsOrMismatchedEntriesAreRefused()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Primary));
        // The file on disk belongs to account 2002, so opening it for 1001 yields an empty pending
        // list instead of adopting those entries.
        File.WriteAllText(Primary, "{\"account\":2002,\"zone\":3,\"pending\":[{\"op\":60,\"id\":\"b1\",\"json\":\"{\\\"battleId\\\":\\\"b1\\\"}\"}]}");
        Assert.Empty(BattleSettlementJournal.Open(1001, 3, root).State.pending);

        var state = new BattleSettlementState { account = 1001, zone = 3 };
        // The id is b1 but battleId in the JSON is a number, which the constructor refuses.
        state.pending.Add(new BattleSettlementIntent { op = 60, id = "b1", json = "{\"battleId\":1}" });
        Assert.Throws<InvalidDataException>(() => new BattleSettlementJournal(1001, 3, state, s => { }));
        // Operation 5 with no JSON is refused as well.
        state.pending[0] = new BattleSettlementIntent { op = 5, id = "s1" };
        Assert.Throws<InvalidDataException>(() => new BattleSettlementJournal(1001, 3, state, s => { }));
        // Account 0 is refused even when no state is passed.
        Assert.Throws<InvalidDataException>(() => new BattleSettlementJournal(0, 3, null, s => { }));
    }

    [Fact]
    public void FailedWriteLeavesThePendingListAsItWas()
    {
        bool fail = false;
        // The last constructor argument is the writer for each new state; throwing from it stands
        // in for a full disk, and a null state starts with an empty list.
        var journal = new BattleSettlementJournal(1001, 3, null, s => { if (fail) throw new IOException("disk full"); });
        var a = journal.TrackJson(60, "b1", "{\"battleId\":\"b1\"}");
        journal.TrackJson(60, "b2", "{\"battleId\":\"b2\"}");
        fail = true;
        // Both a failed track and a failed complete let the IOException through, and the list
        // keeps b1 and b2 with neither b3 added nor b1 removed.
        Assert.Throws<IOException>(() => journal.TrackJson(60, "b3", "{\"battleId\":\"b3\"}"));
        Assert.Throws<IOException>(() => journal.Complete(a));
        Assert.Equal(new[] { "b1", "b2" }, journal.State.pending.ConvertAll(x => x.id));
    }
}
