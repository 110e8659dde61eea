/*
 * Sets up an online session for account 7001 on server 2 with a disabled GameManager whose player
 * stands at (3,-2) in "town", and enters a cloud save whose lead actor has level 120. A custom
 * SynchronizationContext is installed, so callbacks the save posts back only run when Wait pumps
 * them. The single test connects to a server and checks three things in order. First, repeated
 * Save calls coalesce their background writes. Second, SaveLocalCheckpoint writes at once and
 * outlives an older in-flight write. Third, a mail-receipt batch defers its writes, then commits a
 * hash matching the file and pushes save and mail to the server. Dispose restores the earlier
 * context and clears the static save and session state.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.Threading;
using GameServer;
using HunterNet;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

// The online save (background write, checkpoint, mail-receipt batch) and its cloud push to the server stand-in.
public class SaveOnlineTests : IDisposable
{
    // Unity's main-thread context: what the save posts back runs when the test pumps it.
    sealed class MainThread : SynchronizationContext
    {
        /// <summary>
        /// Posted callbacks wait in this queue instead of running elsewhere, so the test's pumping
        /// decides when they run and in what order.
        /// </summary>
        readonly BlockingCollection<Action> posted = new BlockingCollection<Action>();
        public override void Post(SendOrPostCallback d, object state) { posted.Add(() => d(state)); }
        /// <summary>
        /// The queue drains in FIFO order, and anything posted while draining also runs in the same
        /// pass because TryTake keeps reading.
        /// </summary>
        public void RunPending() { while (posted.TryTake(out var a)) a(); }
    }

    readonly string root = Path.Combine(Path.GetTempPath(), "online-" + Guid.NewGuid().ToString("N"));
    /// <summary>
    /// The context captured here is the test runner's own, and Dispose puts it back.
    /// </summary>
    readonly SynchronizationContext before = SynchronizationContext.Current;
    readonly MainThread main = new MainThread();
    const long account = 7001;
    string SaveFile => Path.Combine(root, "DataOnline_" + account + ".save");
    SavePlayer Current => SaveManager.GetSavePlayer();

    public SaveOnlineTests()
    {
        EngineLoop.Reset();
        Application.persistentDataPath = root;
        Directory.CreateDirectory(root);
        SynchronizationContext.SetSynchronizationContext(main);
        NetSession.AccountId = account;
        NetSession.ServerId = 2;
        var gm = new GameObject("GameManager").AddComponent<GameManager>();
        gm.enabled = false;   // no map here: the save only reads the player's position
        gm.player = new GameObject("player");
        gm.player.transform.position = new Vector3(3, -2, 0);
        gm.activeGameSceneId = "town";
        // The account is bound before the cloud save is entered; the test later expects
        // SaveBelongsToCurrentAccount to be true.
        SaveManager.BindOnlineAccount(account);
        var cloud = new SavePlayer();
        // After entering, the test expects the lead's level to read as
        // ConstantSet.MAX_ACTOR_LEVEL, not as this raw 120.
        cloud.actors[0].level = 120;
        SaveManager.EnterOnlineCloud(cloud);
    }

    public void Dispose()
    {
        SaveManager.OnlineMode = false;
        SaveManager.BindOnlineAccount(0);
        CloudSaveManager.Committed = null;
        NetSession.AccountId = NetSession.ServerId = 0;
        SynchronizationContext.SetSynchronizationContext(before);
        EngineLoop.Reset();
        Directory.Delete(root, true);
    }

    [Fact]
    public void OnlineSaveWritesInBackgroundCheckpointsCommitsMailAndPushes()
    {
        var server = new Server();
        server.Start(0);
        try
        {
            ServerConfig.Port = server.Port;
            var net = new GameObject("NetManager").AddComponent<NetManager>();
            net.Connect(account, 2);
            Assert.True(Wait(() => net.Connected));
            Assert.Equal((ConstantSet.MAX_ACTOR_LEVEL, true), (Current.actors[0].level, SaveManager.SaveBelongsToCurrentAccount()));
            // The count is taken here so that only the three saves below are measured.
            int writes = SaveManager.LocalPhysicalWrites;
            for (int minutes = 1; minutes <= 3; minutes++)
            {
                Current.gamePastMinutes = minutes;
                SaveManager.Save();
            }
            // Pending() returning null means no background write is in flight, so the file on disk
            // is final for those saves.
            Assert.True(Wait(() => Pending() == null));
            Assert.InRange(SaveManager.LocalPhysicalWrites - writes, 2, 3);   // the first state, then only the latest one (3 if the first finished inline)
            var read = SaveManager.ReadOnlineSaveFile(SaveFile);
            // posX and posY come from the player transform (3,-2), locId comes from
            // activeGameSceneId, and minutes is the last value written, 3.
            Assert.Equal((3, "town", 3f, -2f), (read.gamePastMinutes, read.locId, read.posX, read.posY));

            Current.gamePastMinutes = 5;
            SaveManager.Save();
            Current.gamePastMinutes = 6;
            // The checkpoint writes minutes 6 at once, so it is read back before waiting. The
            // background write started for 5 must not replace it afterwards, which the second read
            // checks.
            SaveManager.SaveLocalCheckpoint();
            Assert.Equal(6, SaveManager.ReadOnlineSaveFile(SaveFile).gamePastMinutes);
            Assert.True(Wait(() => Pending() == null));   // the older background write is dropped
            Assert.Equal(6, SaveManager.ReadOnlineSaveFile(SaveFile).gamePastMinutes);

            // The hotfix layer's part: a mail receipt whose grant saves inside the batch.
            CloudSaveManager.BeginMailReceipt("R1");
            // While the batch scope is open, Save does not touch the disk; the physical write
            // count only moves once TryCompleteMailReceiptLocalBatch runs.
            var scope = SaveManager.BeginMailReceiptLocalBatch();
            Current.items.Add(new ItemInstance { id = "mail_item", num = 1 });
            writes = SaveManager.LocalPhysicalWrites;
            SaveManager.Save();
            Assert.Equal(writes, SaveManager.LocalPhysicalWrites);   // deferred to the batch's end
            bool done = false;
            // Completion comes back through posted callbacks, so done is only seen once Wait pumps
            // them; the error callback fails the test.
            Assert.True(SaveManager.TryCompleteMailReceiptLocalBatch(scope, () => done = true, e => Assert.Fail(e)));
            Assert.True(Wait(() => done));
            var committed = CloudSaveManager.Committed;
            // Once complete, the committed record carries receipt "R1" and the operation stamp
            // reads 0.
            Assert.Equal(("R1", 0L), (committed.receipt, CloudSaveManager.MailReceiptOperationStamp));
            // The committed hash is the uppercase hex SHA-256 of the save file's bytes, which ties
            // the receipt to exactly the file that was written.
            Assert.Equal(Convert.ToHexString(SHA256.HashData(File.ReadAllBytes(SaveFile))), committed.hash);

            JObject pushed = null;
            // Committed returning to null marks the push as done. The wait also needs the server's
            // latest stored save for account 7001 on server 2 to carry a non-empty mail part.
            Assert.True(Wait(() => CloudSaveManager.Committed == null && CloudSaveHandler.Latest(account, 2) != null &&
                (pushed = JObject.Parse(CloudSaveHandler.Latest(account, 2)))["mail"].HasValues));
            // The pushed "save" field is a base64 BinaryFormatter blob of a SavePlayer, which must
            // hold minutes 6, "town" and the mail item.
            var save = (SavePlayer)new BinaryFormatter().Deserialize(new MemoryStream(Convert.FromBase64String((string)pushed["save"])));
            Assert.Equal((6, "town"), (save.gamePastMinutes, save.locId));
            Assert.Contains(save.items, i => i.id == "mail_item");
            Assert.Equal("R1", (string)pushed["mail"]["receipt"]);
        }
        finally { server.Stop(); }
    }

    // The save's background write in flight, if any.
    static object Pending() { return typeof(SaveManager).GetField("onlineLocalWrite", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null); }

    // Frames (and what the save posted back) until the condition holds, about 10 s at most.
    bool Wait(Func<bool> condition)
    {
        // Running the posted callbacks on every frame before testing the condition lets work the
        // save handed back finish inside the wait.
        return EngineLoop.RunUntil(() => { main.RunPending(); Thread.Sleep(1); return condition(); }, 10000);
    }
}
