/*
 * The game signs in as 1001 on server 1, and the test's mate is a raw NetClient signed in as 2001
 * whose pushes are parsed as JSON. The constructor connects the game, calls Join(2001), opens and
 * signs in the mate, and sends "join" until the game reports InTeam. Relay messages are objects
 * with a "k" kind sent on TeamRelayHandler.Op. The asserts read what the game pushes to the mate
 * (roster, pick, cmd, back). The tests cover the mate's pick and roster being applied to the local
 * battle, the mate's turn, damage and end messages, and the AI taking over the mate's actor once
 * its link closes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using GameServer;
using HunterNet;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The game (account 1001) in a team through the server stand-in's relay; the test plays the mate's
// client (account 2001) with a raw NetClient speaking the relay protocol.
public class TeamBattleTests : BattleHarness
{
    readonly Server server = new Server();
    readonly NetClient mate = new NetClient();
    readonly List<JObject> pushes = new List<JObject>();

    public TeamBattleTests()
    {
        server.Start(0);
        ServerConfig.Port = server.Port;
        var net = new GameObject("NetManager").AddComponent<NetManager>();
        net.Connect(1001, 1);
        Assert.True(Wait(() => net.Connected));
        TeamBattleClient.Join(2001);
        bool up = false;
        // OnLink reports link state changes, and up turns true once the mate's link is open.
        mate.OnLink = u => up = u;
        mate.OnPush = d => pushes.Add(JObject.Parse(d));
        mate.Open("127.0.0.1", server.Port);
        Assert.True(Wait(() => up));
        // The mate signs in with its own account and server before any relay message; that reply
        // is ignored.
        mate.SendTracked(Server.SignInOp, "{\"accountId\":2001,\"serverId\":1}", r => { });
        MateSends(new { k = "join", mate = 1001 });
        Assert.True(Wait(() => TeamBattleClient.InTeam));
    }

    public override void Dispose()
    {
        TeamBattleClient.Leave();
        mate.Close();
        base.Dispose();
        server.Stop();
    }

    bool Wait(Func<bool> condition)
    {
        // The mate's link, push and reply callbacks are delivered by Pump, so it runs on every
        // frame of a wait.
        return EngineLoop.RunUntil(() => { Thread.Sleep(1); mate.Pump(); return condition(); }, 20000);
    }

    void MateSends(object msg)
    {
        // Each relay send expects code 0, which is checked when the reply is pumped.
        mate.SendTracked(TeamRelayHandler.Op, JsonConvert.SerializeObject(msg), r => Assert.Equal(0, r.code));
    }

    static object Party(string id, int hp)
    {
        // Builds one slot-0 entry with a level-3 actor of the given id and hp and no tank, in the
        // shape the roster message carries.
        return new[] { new { slot = 0, actor = new ActorStat { id = id, level = 3, hp = hp }, tank = (TankStat)null } };
    }

    /// <summary>
    /// Enemies are read from the battle manager on every use, because a roster can rebuild them.
    /// </summary>
    static List<Battler> Enemies => BattleManager.GetInstance().battlers.Where(b => b.battlerTeam == BattlerTeam.Enemy).ToList();

    [Fact]
    public void MatePickAndRosterAreAppliedInPlaceOrBuilt()
    {
        MateSends(new { k = "pick", group = "Dogs", count = 1 });
        Assert.True(Wait(() => pushes.Any(p => (string)p["k"] == "roster")));
        Assert.True(TeamBattleClient.RemoteSyncMode && TeamBattleClient.WorldMoveLocked);
        var mine = pushes.First(p => (string)p["k"] == "roster");
        // The game's own roster goes out with an empty enemy string and a party led by main1.
        Assert.Equal("", (string)mine["enemies"]);
        Assert.Equal("main1", (string)mine["party"][0]["actor"]["id"]);
        var dog = Enemies.Single();   // 两只的敌群按定案只数裁成一只

        // Enemy entries are "id@legendLevel@hp@name" joined by "|", so "e_dog@1@50@..." sets
        // legendLevel 1 and hp 50 of 50.
        MateSends(new { k = "roster", enemies = "e_dog@1@50@野狗王", party = Party("mate1", 80) });
        Assert.True(Wait(() => dog.battlerName == "野狗王"));
        // When the roster matches the single local enemy, that enemy is updated in place and stays
        // the same object.
        Assert.Same(dog, Enemies.Single());
        Assert.Equal((1, 50, 50), (dog.legendLevel, dog.enemyHpMax, dog.enemyHp));
        var bm = BattleManager.GetInstance();
        var remote = bm.battlers.Single(b => b.id == "mate1");
        Assert.Equal(2001, TeamBattleClient.OwnerOf(remote));
        Assert.True(TeamBattleClient.IsRemoteControlled(remote));
        Assert.False(TeamBattleClient.IsRemoteControlled(bm.battlers.Single(b => b.id == "main1")));
        // The mate's battler is placed at the remote-player position for index 0 of 1.
        Assert.Equal((Vector3)bm.GetRemotePlayerInitPos(0, 1), remote.transform.position);

        // 名单对不上 ⇒ 照主机名单重建，逐个入场
        MateSends(new { k = "roster", enemies = "e_ant@0@30@兵蚁甲|e_dog@0@20@野狗乙", party = Party("mate1", 80) });
        Assert.True(Wait(() => Enemies.Count == 2 && Enemies.All(e => e.gameObject.activeSelf)));
        Assert.Equal(new[] { "兵蚁甲", "野狗乙" }, Enemies.Select(e => e.battlerName));
        // The rebuilt enemies get the keys e0 and e1 in list order, and the second sits at the
        // remote-enemy position for index 1 of 2.
        Assert.Equal(new[] { "e0", "e1" }, Enemies.Select(BattleUnitId.KeyOf));
        var pos = bm.GetRemoteEnemyInitPos(1, 2);
        Assert.Equal(new Vector3(pos.x, pos.y, 0), Enemies[1].transform.localPosition);
        Assert.Contains("兵蚁出现了！", msgs);
        // Rebuilding the enemies leaves exactly one mate battler.
        Assert.Single(bm.battlers, b => b.id == "mate1");
    }

    [Fact]
    public void MateDamageTurnAndEndAreAppliedHere()
    {
        var hero = SaveManager.GetSavePlayer().actors[0];
        MateSends(new { k = "pick", group = "Dogs", count = -1 });
        MateSends(new { k = "roster", enemies = "e_dog@0@20@野狗A|e_dog@0@20@野狗B", party = Party("mate1", 80) });
        Assert.True(Wait(() => BattleManager.GetInstance()?.battlers.Any(b => b.id == "mate1") == true));
        Assert.Equal(2, Enemies.Count);   // 未定案：敌群全部

        MateSends(new { k = "turn", n = 1 });
        // Party keys are account plus "p" plus slot, as in "1001p0". This act gives turn 1 to the
        // game's own lead, which opens the command menu.
        MateSends(new { k = "act", n = 1, who = "1001p0", kind = "yourTurn", id = "" });
        var menu = BattleMenuPanel.GetInstance();
        Assert.True(Wait(() => menu.IsUIEnable(menu.gameObject)));
        // The first A picks the first command, and the second A confirms the first target.
        joy.aBtn.OnPointerClick();
        Assert.True(Wait(() => menu.IsUIEnable(BattleTargetPanel.GetInstance().gameObject)));
        joy.aBtn.OnPointerClick();
        Assert.True(Wait(() => pushes.Any(p => (string)p["k"] == "cmd")));
        var cmd = pushes.Single(p => (string)p["k"] == "cmd");
        // The pushed command is turn 1, a weapon attack by 1001p0 on e0.
        Assert.Equal(("1001p0", 1, "HumanWeapon", "e0"), ((string)cmd["who"], (int)cmd["n"], (string)cmd["type"], (string)cmd["targets"][0]));

        int hp = hero.hp;
        // Damage messages set hp directly: the hero ends at hp - 7, while e0 and e1 reach 0 and
        // leave Enemies.
        MateSends(new { k = "dmg", who = "1001p0", atk = "e0", dmg = 7, hp = hp - 7, miss = false, crit = false });
        MateSends(new { k = "dmg", who = "e0", atk = "2001p0", dmg = 20, hp = 0, miss = false, crit = false });
        MateSends(new { k = "dmg", who = "e1", atk = "1001p0", dmg = 20, hp = 0, miss = false, crit = true });
        Assert.True(Wait(() => Enemies.Count == 0));
        Assert.Equal(hp - 7, hero.hp);
        Assert.Contains("野狗A被打倒了！", msgs);
        Assert.Contains("间不容发！", msgs);

        // A non-escape end finishes as a win here, with exp gained, "back" pushed and both team
        // locks released.
        MateSends(new { k = "end", escape = false });
        Assert.True(Wait(() => pushes.Any(p => (string)p["k"] == "back")));
        Assert.Contains("\"isWin\":true", BattleResult.PeekJson());
        Assert.True(BattleResult.Exp > 0);
        Assert.False(TeamBattleClient.WorldMoveLocked || TeamBattleClient.RemoteSyncMode);
        float since = Time.realtimeSinceStartup;
        // ReturnedFromBattleSince for 2001 only turns true after the mate's own "back" arrives.
        Assert.False(SameScreenAgent.ReturnedFromBattleSince(2001, since));
        MateSends(new { k = "back" });
        Assert.True(Wait(() => SameScreenAgent.ReturnedFromBattleSince(2001, since)));
    }

    [Fact]
    public void MateGoneOfflineIsTakenOverByTheAi()
    {
        // Here the game starts the battle itself, so it pushes a pick for the whole Ants group
        // (count -1) along with its roster.
        BattleParam.enemyGroupPrefab = Resources.Load<GameObject>("Prefab/EnemyGroup/Ants");
        BattleResult.MarkStart("test");
        SceneManager.LoadScene(SceneID.Battle, LoadSceneMode.Additive);
        Assert.True(Wait(() => pushes.Any(p => (string)p["k"] == "roster")));
        var mine = pushes.Single(p => (string)p["k"] == "roster");
        Assert.Equal("e_ant@0@30@兵蚁A", (string)mine["enemies"]);
        var pick = pushes.Single(p => (string)p["k"] == "pick");
        Assert.Equal(("Ants", -1), ((string)pick["group"], (int)pick["count"]));
        MateSends(new { k = "roster", enemies = "", party = Party("mate1", 80) });
        Assert.True(Wait(() => BattleManager.GetInstance().battlers.Any(b => b.id == "mate1")));
        // After the mate's link closes and a short pause, the battle runs to its end with A
        // pressed on the game's menus. The test then expects 2001 to be marked offline and an
        // attack message from mate1.
        mate.Close();
        Thread.Sleep(100);
        Assert.True(Wait(() =>
        {
            var menu = BattleMenuPanel.GetInstance();
            if (menu != null && (menu.IsUIEnable(menu.gameObject) || menu.IsUIEnable(BattleTargetPanel.GetInstance().gameObject)))
                joy.aBtn.OnPointerClick();
            return BattleResult.Ended && BattleManager.GetInstance() == null;
        }));
        Assert.True(TeamBattleClient.IsMateOffline(2001));
        Assert.Contains("mate1的攻击！", msgs);
    }
}
