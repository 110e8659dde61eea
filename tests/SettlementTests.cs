/*
 * Each test gets its own account, a temp persistentDataPath, a running server, and an online save
 * for that account. It also gets a disabled GameManager carrying a BattleSettlementRecovery, then
 * connects on zone 4. Pending reopens the journal file for that account and zone, so it only shows
 * what has reached disk. The first test wins real battles through the battle scene. It checks that
 * server drops are granted once, and that a request cut off by a server outage is finished by
 * recovery after a restart on the same port. The other tests call the recovery directly, covering
 * rollback when the checkpoint throws, a hotfix failure after the checkpoint, a journal that
 * cannot be written yet, and a boss entry that is kept until the server reports it settled.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using GameServer;
using HunterNet;
using HunterNet.WorldBoss;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// Online drop settlement with the server stand-in, its journal and the recovery on the game scene.
public class SettlementTests : IDisposable
{
    /// <summary>
    /// The counter is incremented once per test instance, so journal entries from one test never
    /// appear in another.
    /// </summary>
    static long lastAccount = 8100;   // the recovery keeps its journal per account and zone: one account a test
    readonly long account = ++lastAccount;
    const int zone = 4;
    readonly string root = Path.Combine(Path.GetTempPath(), "settle-" + Guid.NewGuid().ToString("N"));
    /// <summary>
    /// The original OpenJournal is kept here so Dispose can restore it after a test replaces it.
    /// </summary>
    readonly Func<long, int, BattleSettlementJournal> open = BattleSettlementRecovery.OpenJournal;
    readonly List<string> events = new List<string>();
    Server server = new Server();
    readonly BattleSettlementRecovery recovery;
    SavePlayer Save => SaveManager.GetSavePlayer();
    /// <summary>
    /// The journal is reopened from root on every read, so this reflects the file rather than the
    /// recovery's in-memory copy.
    /// </summary>
    List<string> Pending => BattleSettlementJournal.Open(account, zone, root).State.pending.ConvertAll(x => x.id);

    public SettlementTests()
    {
        EngineLoop.Reset();
        Application.persistentDataPath = root;
        Directory.CreateDirectory(root);
        server.Start(0);
        ServerConfig.Port = server.Port;
        // Every HotfixBridge notification kind is recorded for the event-count checks.
        HotfixBridge.Handler = (kind, json) => events.Add(kind);
        SaveManager.BindOnlineAccount(account);
        SaveManager.EnterOnlineCloud(new SavePlayer());
        var game = new GameObject("GameManager");
        game.AddComponent<GameManager>().enabled = false;   // no map: the recovery only asks whether a battle is on
        recovery = game.AddComponent<BattleSettlementRecovery>();
        var net = new GameObject("NetManager").AddComponent<NetManager>();
        net.Connect(account, zone);
        Assert.True(Wait(() => net.Connected));
    }

    public void Dispose()
    {
        BattleSettlementRecovery.OpenJournal = open;
        HotfixBridge.Handler = null;
        SaveManager.OnlineMode = false;
        SaveManager.BindOnlineAccount(0);
        NetSession.AccountId = NetSession.ServerId = 0;
        server.Stop();
        EngineLoop.Reset();
        Directory.Delete(root, true);
    }

    static bool Wait(Func<bool> condition) => EngineLoop.RunUntil(() => { Thread.Sleep(1); return condition(); }, 20000);

    void WinAntBattle()
    {
        // Loads the battle scene with the Ants group and presses A each frame while the command
        // menu or target panel is up, until the result has ended and the battle manager is gone.
        var joy = InputManager.GetInstance().myJoystickController;
        BattleParam.enemyGroupPrefab = Resources.Load<GameObject>("Prefab/EnemyGroup/Ants");
        BattleResult.MarkStart("online");
        SceneManager.LoadScene(SceneID.Battle, LoadSceneMode.Additive);
        Assert.True(Wait(() =>
        {
            var menu = BattleMenuPanel.GetInstance();
            if (menu != null && (menu.IsUIEnable(menu.gameObject) || menu.IsUIEnable(BattleTargetPanel.GetInstance().gameObject)))
                joy.aBtn.OnPointerClick();
            return BattleResult.Ended && BattleManager.GetInstance() == null;
        }));
        Assert.Contains("\"isWin\":true", BattleResult.PeekJson());
    }

    [Fact]
    public void WonBattleGetsServerDropsOnceAndRecoveryCompletesACutOffSettlement()
    {
        // A fixed seed keeps the battle's random rolls the same on every run.
        UnityEngine.Random.InitState(7);
        SceneManager.Register(SceneID.Battle, BattleScene.Build);
        var input = new GameObject("InputManager").AddComponent<InputManager>();
        var joy = input.myJoystickController = new GameObject("Joystick").AddComponent<MyJoystickController>();
        ButtonExtension Button(string name) => new GameObject(name).AddComponent<ButtonExtension>();
        (joy.arrowUpBtn, joy.arrowDownBtn, joy.arrowLeftBtn, joy.arrowRightBtn, joy.aBtn, joy.bBtn) =
            (Button("Up"), Button("Down"), Button("Left"), Button("Right"), Button("A"), Button("B"));
        new GameObject("AudioSEManager", typeof(AudioSource)).AddComponent<AudioSEManager>();
        // The query runs again on each call, so it always counts the current Save.items.
        Func<IEnumerable<ItemInstance>> guns = () => Save.items.Where(i => i.id == "shouqiang");

        WinAntBattle();
        var gun = Assert.Single(guns());
        // A drop granted by the server carries both an instanceId and a dropToken.
        Assert.False(string.IsNullOrEmpty(gun.instanceId) || string.IsNullOrEmpty(gun.dropToken));
        Assert.Contains("shouqiang,1", BattleResult.DropsText);
        Assert.Empty(Pending);
        // The granted gun is already in the online save file on disk, not only in memory.
        Assert.Contains(SaveManager.ReadOnlineSaveFile(Path.Combine(root, "DataOnline_" + account + ".save")).items,
            i => i.instanceId == gun.instanceId);

        // The server goes down before the next win: the request stays journaled, no gun comes locally.
        int port = server.Port;
        // The port is kept so that the restarted server is reached at the same ServerConfig.Port.
        server.Stop();
        WinAntBattle();
        Assert.Single(guns());
        // The cut-off request is the only journal entry, and no gun is added until the server
        // confirms it.
        Assert.Single(Pending);
        server = new Server();
        server.Start(port);
        Assert.True(Wait(() => Pending.Count == 0));
        // After 900 more frames there are still two guns and two battleDropReceived events, so the
        // finished entry is not granted again.
        EngineLoop.Run(900);   // further recovery rounds find nothing to do
        Assert.Equal(2, guns().Count());
        Assert.Equal(2, events.Count(e => e == "battleDropReceived"));
    }

    [Fact]
    public void FailingCheckpointRollsBackAndAReplyComingTwiceGrantsOnce()
    {
        BattleSettlementJournal journal = null;
        // This captures the journal that TrackDrop opens, so the test can pass it and its pending
        // entry to ApplyConfirmed.
        BattleSettlementRecovery.OpenJournal = (o, z) => journal = BattleSettlementJournal.Open(o, z);
        var potion = new ItemInstance { id = "huifuyao", num = 2 };
        Save.items.Add(potion);
        BattleSettlementRecovery.TrackDrop(new BattleClientSettleReq { battleId = "b1" });
        var pending = journal.State.pending[0];
        BattleDropDto Drop(string id, int num) => new BattleDropDto { itemId = id, num = num, instanceId = id + "-1", dropToken = "t" };
        // Three drops are applied: more of a potion already held, a new gun, and a cannon; the
        // asserts below show where each one lands.
        var result = new BattleClientSettleResult { battleId = "b1", drops = new[] { Drop("huifuyao", 1), Drop("shouqiang", 1), Drop("dapao", 1) } };

        // When the checkpoint throws IOException, the potion count, items, warehouse, eventDic and
        // tujianItems all roll back, and b1 stays pending.
        Assert.Throws<IOException>(() => BattleSettlementRecovery.ApplyConfirmed(journal, pending, Save, result, () => throw new IOException("disk full")));
        Assert.Same(potion, Assert.Single(Save.items));
        Assert.Equal(2, potion.num);
        Assert.Empty(Save.warehouseList);
        Assert.Empty(Save.eventDic);
        Assert.Empty(Save.tujianItems);
        Assert.Equal(new[] { "b1" }, Pending);

        // The hotfix layer fails after the checkpoint: the entry stays, and the same reply again only completes it.
        HotfixBridge.Handler = (kind, json) => throw new InvalidOperationException("hotfix busy");
        // This time the checkpoint succeeds but the hotfix handler throws, and the entry stays in
        // the journal.
        Assert.Throws<InvalidOperationException>(() => BattleSettlementRecovery.ApplyConfirmed(journal, pending, Save, result, () => WorldBossReceiptCheckpoint.Save(Save)));
        HotfixBridge.Handler = (kind, json) => events.Add(kind);
        // The same result is applied again, and this call records no hotfix event.
        BattleSettlementRecovery.ApplyConfirmed(journal, pending, Save, result, () => WorldBossReceiptCheckpoint.Save(Save));
        Assert.Empty(Pending);
        // The count 3 is 2 plus one drop, so the drops were granted once across the second and
        // third calls.
        Assert.Equal(3, potion.num);
        Assert.Equal("shouqiang-1", Save.items.Single(i => i.id == "shouqiang").instanceId);
        var cannon = Assert.Single(Save.warehouseList);
        Assert.Equal(("dapao", 8), (cannon.id, cannon.ammoNum));
        Assert.Equal(new[] { "dapao" }, Save.tujianItems);
        Assert.Empty(events);
    }

    [Fact]
    public void UnwritableJournalIsKeptInMemoryAndWrittenLater()
    {
        // Disabling the recovery component keeps its own rounds out of this test.
        recovery.enabled = false;
        string folder = Path.Combine(root, "BattleSettlements");
        File.WriteAllText(folder, "");   // a file where the folder should be
        BattleSettlementRecovery.TrackDrop(new BattleClientSettleReq { battleId = "b1" });
        File.Delete(folder);
        // While the path was blocked, b1 was only held in memory, so the journal on disk is still
        // empty after the file is removed.
        Assert.Empty(Pending);
        EngineLoop.Run(301);   // the disk is tried again after 5 s
        BattleSettlementRecovery.TrackDrop(new BattleClientSettleReq { battleId = "b2" });
        // Once the retry delay has passed, the journal on disk holds both entries in the order
        // they were tracked.
        Assert.Equal(new[] { "b1", "b2" }, Pending);
    }

    [Fact]
    public void BossEntryIsCompletedOnlyWhenSettled()
    {
        var sessions = new List<string>();
        // Op 78 records each request and answers settled false on the first call and true from the
        // second call on.
        server.Handlers[78] = (s, data) => { sessions.Add(data); return (0, "{\"settled\":" + (sessions.Count > 1 ? "true" : "false") + "}"); };
        BattleSettlementRecovery.TrackBoss("s1", 3, new[] { new WbAccountDamage { accountId = account, damage = 500 } });
        Assert.True(Wait(() => sessions.Count == 1));
        // Sixty frames after the unsettled reply, the entry is still pending, so that reply did
        // not complete it.
        EngineLoop.Run(60);
        Assert.Equal(new[] { "s1" }, Pending);
        Assert.True(Wait(() => Pending.Count == 0));
        // The entry completes on the second report and no further request is sent.
        Assert.Equal(2, sessions.Count);
    }
}
