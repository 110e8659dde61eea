/*
 * Records every event the battle sends to the hotfix layer by installing HotfixBridge.Handler,
 * then plays a tank battle to the end. The checks cover the phase and tip events, the partBroken
 * events for the chassis and main gun, and one damageFloat per hit or miss. The second test clears
 * the private static once-only warning flags of both senders by reflection, so each sender can
 * warn again and must warn exactly once. The skill description test checks the pojia text at
 * levels 1 and 2.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using HunterNet;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The battle's events for the hotfix layer.
public class HotfixEventsTests : BattleHarness
{
    [Fact]
    public void BattleSendsPhasePartTipAndOneFloatPerHitToTheHotfixLayer()
    {
        var events = new List<(string kind, string json)>();
        HotfixBridge.Handler = (kind, json) => events.Add((kind, json));
        // With only 20 armour, the dogs break through to the main gun and then to the hero, which
        // produces every float kind checked below.
        BoardTank(20);
        PlayToEnd(() => null);

        Assert.Contains(("battlePhase", "{\"phase\":\"order\",\"tag\":\"1\"}"), events);
        // The first event mentioning settle must be the win phase.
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
        // Hits are counted from the battle log lines and misses from the dodge lines, and together
        // they must equal the number of floats, so none is missing or doubled.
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
        // Despite many events being sent, each sender warns only once.
        Assert.Single(warnings, w => w.StartsWith("[BattleEvent] 发事件失败"));
        Assert.Single(warnings, w => w.StartsWith("[BattleFloat] 发飘字事件失败"));
    }
}

// A skill's description from its per-level numbers.
public class SkillDescriptionTests
{
    [Fact]
    public void PojiaDescriptionAtLevelsOneAndTwo()
    {
        DataUtil.TryGetSkillConfig("pojia", out SkillConfig config);
        var des = config.GetComponent<I_Description>();
        // The percentage grows from 50 at level 1 to 75 at level 2.
        Assert.Equal("使一名敌人的防御降低<color=#a0e646>50</color>%，直到战斗结束。", des.GetDescription(1));
        Assert.Equal("使一名敌人的防御降低<color=#a0e646>75</color>%，直到战斗结束。", des.GetDescription(2));
    }
}
