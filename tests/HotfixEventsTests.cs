using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using HunterNet;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>A battle driven through the joystick, as in BattleTests, with the log kept.</summary>
public abstract class BattleHarness : IDisposable
{
    protected readonly List<(string text, LogType type)> log = new List<(string, LogType)>();
    MyJoystickController joy;

    protected BattleHarness()
    {
        EngineLoop.Reset();
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "hotfix-tests-" + Guid.NewGuid().ToString("N"));
        Application.logMessageReceived += OnLog;
        UnityEngine.Random.InitState(7);
        SaveManager.New(0);
        BattleParam.banEscape = false;
        SceneManager.Register(SceneID.Battle, BattleScene.Build);
        var input = new GameObject("InputManager").AddComponent<InputManager>();
        joy = new GameObject("Joystick").AddComponent<MyJoystickController>();
        joy.arrowUpBtn = new GameObject("Up").AddComponent<ButtonExtension>();
        joy.arrowDownBtn = new GameObject("Down").AddComponent<ButtonExtension>();
        joy.arrowLeftBtn = new GameObject("Left").AddComponent<ButtonExtension>();
        joy.arrowRightBtn = new GameObject("Right").AddComponent<ButtonExtension>();
        joy.aBtn = new GameObject("A").AddComponent<ButtonExtension>();
        joy.bBtn = new GameObject("B").AddComponent<ButtonExtension>();
        input.myJoystickController = joy;
        new GameObject("AudioSEManager", typeof(AudioSource), typeof(AudioSEManager));
    }

    public void Dispose()
    {
        Application.logMessageReceived -= OnLog;
        HotfixBridge.Handler = null;
        BattleRules.ClearFriendly();
        EngineLoop.Reset();
        try { Directory.Delete(Application.persistentDataPath, true); } catch (IOException) { }
    }

    void OnLog(string text, string stack, LogType type) { log.Add((text, type)); }

    protected static ActorStat Hero { get { return SaveManager.GetSavePlayer().actors[0]; } }

    /// <summary>The hero rides tank t1 (野牛) with 大炮 in its main slot.</summary>
    protected static ItemInstance BoardTank(int sp)
    {
        var cannon = new ItemInstance { id = "dapao", num = 1, ammoNum = 8 };
        SaveManager.GetSavePlayer().tanks.Add(new TankStat { id = "t1", dipanId = "dipan_niu", sp = sp, holes = new[] { cannon } });
        Hero.tankId = "t1";
        return cannon;
    }

    /// <summary>Meets the dogs and plays until done(): picks the option choose() names (null = the first), targets with A.</summary>
    protected void Play(Func<string> choose, Func<bool> done)
    {
        if (BattleManager.GetInstance() == null)
        {
            BattleParam.enemyGroupPrefab = Resources.Load<GameObject>("Prefab/EnemyGroup/Dogs");
            BattleResult.MarkStart("test");
            SceneManager.LoadScene(SceneID.Battle, LoadSceneMode.Additive);
        }
        Assert.True(EngineLoop.RunUntil(() =>
        {
            var menu = BattleMenuPanel.GetInstance();
            if (done() || menu == null) return done();
            if (menu.IsUIEnable(BattleTargetPanel.GetInstance().gameObject)) joy.aBtn.OnPointerClick();
            else if (menu.IsUIEnable(menu.gameObject))
            {
                string want = choose();
                int index = want == null ? 0 : menu.options.FindIndex(c => BattleMenuPanel.Label(c) == want);
                if (menu.cursor == index) joy.aBtn.OnPointerClick(); else joy.arrowDownBtn.OnPointerClick();
            }
            return false;
        }, 60000));
    }

    protected void PlayToEnd(Func<string> choose)
    {
        Play(choose, () => BattleResult.Ended && BattleManager.GetInstance() == null);
    }
}

// J12: the battle's events for the hotfix layer.
public class HotfixEventsTests : BattleHarness
{
    [Fact]
    public void BattleSendsPhasePartTipAndOneFloatPerHitToTheHotfixLayer()
    {
        var events = new List<(string kind, string json)>();
        HotfixBridge.Handler = (kind, json) => events.Add((kind, json));
        BoardTank(20);
        PlayToEnd(() => null);

        Assert.Contains(("battlePhase", "{\"phase\":\"order\",\"tag\":\"1\"}"), events);
        Assert.Equal(("battlePhase", "{\"phase\":\"settle\",\"tag\":\"win\"}"), events.First(e => e.json.Contains("settle")));
        Assert.Contains(("battleTip", "{\"text\":\"战斗胜利！\",\"color\":\"\",\"dur\":1.6}"), events);
        // 底盘的耐久是装甲；打穿后主炮坏
        var parts = events.Where(e => e.kind == "partBroken").Select(e => e.json).ToList();
        Assert.StartsWith("{\"tankId\":\"t1\",\"tankName\":\"野牛\",\"partId\":\"dipan_niu\",\"partName\":\"底盘\",\"isDipan\":true,\"situation\":\"OK\",\"broken\":false,\"hp\":", parts[0]);
        Assert.Contains("{\"tankId\":\"t1\",\"tankName\":\"野牛\",\"partId\":\"dapao\",\"partName\":\"大炮\",\"isDipan\":false,\"situation\":\"Broken\",\"broken\":true,"
            + "\"hp\":0,\"hpMin\":0,\"text\":\"<color=#dc0000>损坏</color>\"}", parts);
        // 每一击（命中或落空）恰好飘一次：受击表现时 Present，入账时的 Commit 不再补
        var floats = events.Where(e => e.kind == "damageFloat").Select(e => e.json).ToList();
        int hits = log.Count(l => l.text.StartsWith("[Battle] ") && l.text.Contains(" 受到 "));
        int misses = log.Count(l => l.text.EndsWith("躲开了攻击！"));
        Assert.Equal(hits + misses, floats.Count);
        foreach (int kind in new[] { 0, 1, 3 })   // 装甲、打穿装甲、敌人
            Assert.Contains(floats, f => f.StartsWith("{\"dmg\":") && f.Contains("\"kind\":" + kind + ","));
    }

    [Fact]
    public void WithoutTheHotfixLayerTheBattleRunsOnAndEachSenderWarnsOnce()
    {
        foreach (var t in new[] { typeof(BattleEventHooks), typeof(BattleFloatEvent) })
            t.GetField("_noHotfixLogged", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
        BoardTank(10);
        PlayToEnd(() => null);
        Assert.True(BattleResult.IsWin);
        var warnings = log.Where(l => l.type == LogType.Warning).Select(l => l.text).ToList();
        Assert.Single(warnings, w => w.StartsWith("[BattleEvent] 发事件失败"));
        Assert.Single(warnings, w => w.StartsWith("[BattleFloat] 发飘字事件失败"));
    }
}

// J20: a skill's description from its per-level numbers.
public class SkillDescriptionTests
{
    [Fact]
    public void PojiaDescriptionAtLevelsOneAndTwo()
    {
        DataUtil.TryGetSkillConfig("pojia", out SkillConfig config);
        var des = config.GetComponent<I_Description>();
        Assert.Equal("使一名敌人的防御降低<color=#a0e646>50</color>%，直到战斗结束。", des.GetDescription(1));
        Assert.Equal("使一名敌人的防御降低<color=#a0e646>75</color>%，直到战斗结束。", des.GetDescription(2));
    }
}
