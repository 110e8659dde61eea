/*
 * Plays local arena matches through HunterArenaPreview, driving them with EngineLoop and checking
 * the Unity log. Setup gives each test a fresh save in a temporary folder, seed 5, an armed
 * level-10 hero and a default opponent sitting in a tank with no cannon ammo. Dispose clears the
 * preview's static flags and ends any match still running, so the next test starts clean. The
 * helpers wait for a given round's command menu, find units by id, and build item and attack
 * commands to confirm directly on the BattleManager.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The local arena, started through the preview's own start (the arena menu is absent).
public class ArenaTests : IDisposable
{
    // 对手坐在大炮没弹药的战车里：乘车不能用手上的武器，也就没有能用的进攻
    const string TankedOpponent = "{\"actors\":[{\"id\":\"sub1\",\"level\":1,\"hp\":40,\"tankId\":\"t9\"}],"
        + "\"tanks\":[{\"id\":\"t9\",\"dipanId\":\"dipan_niu\",\"sp\":10,\"holes\":[{\"id\":\"dapao\",\"num\":1,\"ammoNum\":0}]}]}";
    /// <summary>
    /// Every log message's text, collected by OnLog. Assertions search it for "[Arena]", "[Battle]"
    /// and "[BattleMsg]" lines.
    /// </summary>
    readonly List<string> log = new List<string>();

    public ArenaTests()
    {
        // Subscribed before Setup so that messages logged during setup are captured, and removed
        // again in Dispose.
        Application.logMessageReceived += OnLog;
        Setup();
    }

    void Setup()
    {
        EngineLoop.Reset();
        // A new folder for each Setup, so saves never carry over between tests or between runs.
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "arena-tests-" + Guid.NewGuid().ToString("N"));
        // The fixed seed makes a whole automated match repeatable, which the probe digest
        // comparison relies on.
        UnityEngine.Random.InitState(5);
        SaveManager.New(0);
        SceneManager.Register(SceneID.Battle, BattleScene.Build);
        Hero.level = 10;
        Hero.hp = 240;
        Hero.equiped = new[] { new ItemInstance { id = "shouqiang", num = 1, affixId = BuffID.affix_yiliao, affixStar = 5 } };
        // The tanked opponent is the default. The first test swaps in an empty team and then
        // restores it.
        BattleRules.PvpOppTeamJson = TankedOpponent;
    }

    public void Dispose()
    {
        Application.logMessageReceived -= OnLog;
        HunterArenaPreview.AutomateCommandsForCheck = false;
        HunterArenaPreview.UsesEngineProbe = false;
        // A match left running by a failed assertion is ended here, because the preview and
        // manager state are static.
        if (HunterArenaPreview.InMatch && BattleManager.GetInstance() != null) HunterArenaPreview.End(BattleManager.GetInstance(), 0, 0);
        EngineLoop.Reset();
        // A folder that cannot be deleted is left behind rather than failing the test.
        try { Directory.Delete(Application.persistentDataPath, true); } catch (IOException) { }
    }

    void OnLog(string text, string stack, LogType type) { log.Add(text); }

    static ActorStat Hero { get { return SaveManager.GetSavePlayer().actors[0]; } }

    static void RunToEnd()
    {
        // A match counts as finished only once the preview has left the match and the manager is
        // gone. Assert.True fails if RunUntil gives up.
        Assert.True(EngineLoop.RunUntil(() => !HunterArenaPreview.InMatch && BattleManager.GetInstance() == null, 100000));
    }

    /// <summary>Runs until the party's command menu is open in the given round.</summary>
    static BattleManager MenuAt(int turn)
    {
        // Holds until the manager exists, its turnNum equals `turn`, and the menu panel itself is
        // enabled, i.e. a party member is choosing.
        Assert.True(EngineLoop.RunUntil(() => BattleManager.GetInstance() != null && BattleManager.GetInstance().turnNum == turn
            && BattleMenuPanel.GetInstance().IsUIEnable(BattleMenuPanel.GetInstance().gameObject), 20000));
        return BattleManager.GetInstance();
    }

    static Battler Unit(BattleManager manager, string id) { return manager.battlers.Find(b => b.id == id); }

    static BattleCommand UseItem(Battler user, string id, Battler target)
    {
        var item = SaveManager.GetSavePlayer().items.Find(i => i.id == id);
        // The item instance is taken from the save's inventory, so the command refers to the same
        // stock that reservations and use act on.
        var command = BattleCommand.NewForItem(user, BattleCommanType.HumanItem, item, DataUtil.itemDataDic[id], 0);
        command.targets = new List<Battler> { target };
        return command;
    }

    static BattleCommand Attack(Battler user, Battler target)
    {
        // The first command on the user's first attack page, retargeted at `target`.
        var command = user.GetBattleCommandPageAtk(0, 99).Item1[0];
        command.targets = new List<Battler> { target };
        return command;
    }

    [Fact]
    public void AutomatedCheckWinsAgainstAnOpponentThatCanOnlyDefend()
    {
        // With no opponents no command window opens, and the match ends in a 0:0 draw.
        BattleRules.PvpOppTeamJson = "{\"actors\":[]}";       // 对手没人：不开出招窗，0:0 收场
        HunterArenaPreview.StartMatch();
        RunToEnd();
        Assert.Contains("[Arena] 对战结束 0:0 平局", log);

        BattleRules.PvpOppTeamJson = TankedOpponent;
        // Automated commands let the hero's side act. The opponent can only defend, so the result
        // is a 1:0 win with no "sub1A用" message.
        HunterArenaPreview.AutomateCommandsForCheck = true;
        HunterArenaPreview.StartMatch();
        RunToEnd();
        Assert.Contains("[Arena] 对战结束 1:0 胜利", log);
        Assert.Contains("sub1A在防御", log.Select(l => l.Replace("[BattleMsg] ", "")));
        Assert.DoesNotContain(log, l => l.StartsWith("[BattleMsg] sub1A用"));
        // 每一击都飘出和伤害一样的数字（ArenaDamageFloat，热更层没加载）
        var hits = log.Where(l => l.StartsWith("[Battle] sub1A 受到 ")).Select(l => l.Split(' ')[3]).ToList();
        Assert.Equal(hits, log.Where(l => l.StartsWith("[Arena] 伤害数字 sub1A ") && !l.EndsWith("MISS")).Select(l => l.Split(' ')[3]));
        Assert.DoesNotContain(log, l => l.Contains("对不上"));
        Assert.Equal(0, Hero.exp);
        // The arena grants no experience and leaves the skip-save, no-drop and opponent-ready
        // flags cleared once it ends.
        Assert.False(HunterArenaPreview.SkipSave || BattleRules.NoDrop || BattleRules.PvpOppReady);
    }

    [Fact]
    public void ItemsAskedForByEarlierCommandsAreReserved()
    {
        // A second party member means the menu opens again after the hero's command is confirmed.
        SaveManager.GetSavePlayer().actors.Add(new ActorStat { id = "sub3", level = 1, hp = 60 });
        SaveManager.GetSavePlayer().items.Add(new ItemInstance { id = "huifuyao", num = 2 });
        HunterArenaPreview.StartMatch();
        var manager = MenuAt(1);
        var potion = SaveManager.GetSavePlayer().items[0];
        var hero = Unit(manager, "main1");
        manager.OnCommandConfirmed(hero, UseItem(hero, "huifuyao", hero));
        // The confirmed command reserves one of the two potions for the next member's menu, while
        // the stored count stays 2 until the item is actually used.
        Assert.Equal(1, manager.AvailableArenaItemCount(potion));   // 下一名队员的菜单里只剩一瓶可用
        Assert.Equal(2, potion.num);
    }

    [Fact]
    public void ShenbaoSelfUseIsRefusedOnceTheHistoryIsUnknown()
    {
        SaveManager.GetSavePlayer().actors.Add(new ActorStat { id = "sub3", level = 1, hp = 60 });
        SaveManager.GetSavePlayer().items.Add(new ItemInstance { id = "shenbao", num = 3 });
        HunterArenaPreview.StartMatch();
        var manager = MenuAt(1);
        Battler hero = Unit(manager, "main1"), mate = Unit(manager, "sub3");
        // 第 1 回合：主角对自己用（可用），队友对主角用 → 余数对不上自用次数，记录变成不明
        manager.OnCommandConfirmed(hero, UseItem(hero, "shenbao", hero));
        manager.OnCommandConfirmed(mate, UseItem(mate, "shenbao", hero));
        manager = MenuAt(2);
        // The mate's use on the hero in round 1 left the balance out of step with self-uses, so
        // the history is unknown (null).
        Assert.Null(HunterArenaPreview.ShenbaoUses(hero));
        manager.OnCommandConfirmed(hero, UseItem(hero, "shenbao", hero));
        manager.OnCommandConfirmed(mate, BattleCommand.NewForFangyu(mate));
        MenuAt(3);
        // Exactly one message per unit: the hero's round-2 self-use was refused.
        Assert.Single(log, "[BattleMsg] main1使用了神暴！");
        Assert.Single(log, "[BattleMsg] sub3使用了神暴！");
        // 3 shenbao minus the two round-1 uses leaves 1.
        Assert.Equal(1, SaveManager.GetSavePlayer().items.Single(i => i.id == "shenbao").num);
    }

    [Fact]
    public void ProbeRecordsEveryEventAndTwoRunsDigestTheSame()
    {
        var digests = new List<string>();
        for (int run = 0; run < 2; run++)
        {
            // Setup reseeds and uses a new folder, so both runs start from the same state and must
            // give the same digest.
            Setup();
            HunterArenaPreview.UsesEngineProbe = true;
            HunterArenaPreview.AutomateCommandsForCheck = true;
            HunterArenaPreview.StartMatch();
            RunToEnd();
            digests.Add(BattleEventLog.Digest());
        }
        Assert.Equal(digests[0], digests[1]);
        foreach (var kind in new[] { "Act|", "Damage|", "Miss|", "Heal|", "Buff|" })
            Assert.Contains("\n" + kind, "\n" + digests[0]);
    }

    [Fact]
    public void ReplayedCommandAppliesNoDamage()
    {
        HunterArenaPreview.StartMatch();
        var manager = MenuAt(1);
        var hero = Unit(manager, "main1");
        var foe = Unit(manager, "sub1");
        manager.OnCommandConfirmed(hero, Attack(hero, foe));
        manager = MenuAt(2);
        // The hero's round-1 attack as the event log recorded it, replayed below.
        BattleEvent act = BattleEventLog.Snapshot().First(e => e.kind == BattleEventKind.Act && e.fromUnit == "p0");
        int hp = foe.GetHp(), sp = foe.tankStat.sp, events = BattleEventLog.Count;
        var impacts = new List<Battler>();
        BattleFloatEvent.ReplayImpact = impacts.Add;
        bool done = false;
        // The replay must hit only the foe, leave its hp, tank sp and the event count unchanged,
        // and call `done` when it finishes.
        manager.ReplayArenaAct(act, () => done = true);
        Assert.True(EngineLoop.RunUntil(() => done, 2000));
        Assert.Equal(new[] { foe }, impacts);
        Assert.Equal((hp, sp, events), (foe.GetHp(), foe.tankStat.sp, BattleEventLog.Count));
        // The attack message appears twice: once from round 1 and once from the replay.
        Assert.Equal(2, log.Count(l => l == "[BattleMsg] main1用手枪攻击！"));
        // 复播收尾后，下一回合的攻击照常结算（命中或落空）
        int mark = log.Count;
        manager.OnCommandConfirmed(hero, Attack(hero, foe));
        MenuAt(3);
        Assert.Contains(log.Skip(mark), l => l.StartsWith("[Battle] sub1A 受到 ") || l == "[BattleMsg] sub1A躲开了攻击！");
    }
}
