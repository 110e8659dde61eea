/*
 * Plays whole battles through BattleHarness, choosing menu entries by label with Start, Play and
 * PlayToEnd, as a player would. Results are checked in three places: the result JSON from
 * BattleResult.PeekJson, the save player, and the battle message list. Tests that change shared
 * static tuning, prefab or item component fields put them back in finally blocks, because those
 * objects outlive a single test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The battle from its scene to the result, driven through the joystick like a player.
public class BattleTests : BattleHarness
{
    public BattleTests()
    {
        // xUnit builds a new instance for every test, so each battle in this class starts with
        // this location id.
        BattleParam.locId = "test";
    }

    [Fact]
    public void WonBattleGivesExpGoldAndDropsToResultAndSave()
    {
        // This is the first Battler in the loaded Dogs group prefab; raising its legendLevel makes
        // the dog a level-1 legend.
        var dog = Resources.Load<GameObject>("Prefab/EnemyGroup/Dogs").transform.GetChild(0).GetComponent<Battler>();
        dog.legendLevel = 1;
        Hero.equiped = new[] { new ItemInstance { id = "shouqiang", num = 1 } };
        BattleTuning.EnemyDropRateScale = 2f;     // 掉率 ×2 封顶 1：必掉
        BattleTuning.LegendDropRateScale = 1f;
        // With mutation off, the legend keeps its stats for the whole fight, so the rewards stay
        // predictable.
        BattleTuning.EnemyBattleMutate = false;
        try
        {
            Start("Dogs");
            BattleManager.GetInstance().playerEmptyAction.GetComponent<Action_Attack>().hitRate = 0f;   // 敌人空手全落空
            PlayToEnd(() => null);
        }
        finally
        {
            // These restore the shared tuning to 1, 0.25 and mutation on, which the other tests
            // expect.
            BattleTuning.EnemyDropRateScale = 1f;
            BattleTuning.LegendDropRateScale = 0.25f;
            BattleTuning.EnemyBattleMutate = true;
        }
        // 传说野狗按 (1+1) 倍计经验金钱，传说掉落按它的星级记；它的普通掉落也记为传说
        Assert.True(BattleParam.getItems["huifuyao"].isLegend);
        var legend = BattleParam.getItems.Single(kv => kv.Key != "huifuyao");
        Assert.True(legend.Value.isLegend);
        Assert.Equal(1, legend.Value.legendLevel);
        string json = BattleResult.PeekJson();
        Assert.Contains("\"isWin\":true", json);
        // The same 30 exp and 24 gold must also reach Hero.exp and save.gold, and 30 exp is enough
        // to lift the hero to level 2.
        Assert.Contains("\"exp\":30,\"gold\":24", json);
        // Two potions were dropped and are stored as one stack of 2 in the bag.
        Assert.Contains("huifuyao,2", json);
        Assert.Contains(legend.Key + ",1", json);
        var save = SaveManager.GetSavePlayer();
        Assert.Equal(24, save.gold);
        Assert.Equal(30, Hero.exp);
        Assert.Equal(2, Hero.level);
        Assert.Equal(2, save.items.Single(i => i.id == "huifuyao").num);
        // The legend item may land in the bag or in the warehouse, so both lists are searched.
        Assert.Contains(save.items.Concat(save.warehouseList), i => i.id == legend.Key && i.num == 1);
        Assert.Contains("野狗出现了！", msgs);
        Assert.Contains("main1升到了 2 级！", msgs);
    }

    [Fact]
    public void LostBattleGivesNothing()
    {
        // With 1 hp the hero falls to the first hit.
        Hero.hp = 1;
        Start("Dogs");
        PlayToEnd(() => null);
        Assert.Contains("\"isWin\":false,\"isAlive\":false,\"exp\":", BattleResult.PeekJson());
        Assert.Equal(0, Hero.hp);
        Assert.Equal(0, Hero.exp);
        Assert.Equal(0, SaveManager.GetSavePlayer().gold);
        Assert.Empty(SaveManager.GetSavePlayer().items);
        Assert.Contains("main1倒下了！", msgs);
        Assert.Equal("全灭了……", msgs.Last());
    }

    [Fact]
    public void EscapeIsRefusedWhenBannedAndOtherwiseEndsTheBattle()
    {
        // With escape banned, the attempt is refused and the battle must reach turn 2 still
        // running.
        BattleParam.banEscape = true;
        Start("Dogs");
        Play(() => "逃跑", () => msgs.Contains("但main1被怪物包围了！"));
        Play(() => null, () => BattleManager.GetInstance().turnNum == 2);
        Assert.False(BattleResult.Ended);
        // Lifting the ban mid-battle lets the next escape end the fight, leaving the hero alive
        // with no exp.
        BattleParam.banEscape = false;
        PlayToEnd(() => "逃跑");
        Assert.Contains("\"isWin\":false,\"isAlive\":true", BattleResult.PeekJson());
        Assert.Equal(0, Hero.exp);
        Assert.Equal("main1逃跑了...", msgs.Last());
    }

    [Fact]
    public void MissCritShieldBreakAndAffixHeal()
    {
        var hero = Hero;
        hero.hp = 30;
        // The gun carries the healing affix at star 5, which produces the hero's heal message.
        hero.equiped = new[] { new ItemInstance { id = "shouqiang", num = 1, affixId = BuffID.affix_yiliao, affixStar = 5 } };
        hero.skills.Add(new SkillInstance { id = "pojia", useTimesLeft = 1 });
        var gun = DataUtil.itemDataDic["shouqiang"].GetComponent<Action_Attack>();
        // A crit rate of 1 makes every gun hit critical; the finally block puts back 0.1.
        gun.critRate = 1f;
        try
        {
            Start("Ants");
            BattleManager.GetInstance().playerEmptyAction.GetComponent<Action_Attack>().hitRate = 0f;   // 敌人空手全落空
            // The skill's label shows its remaining uses, so using it once spends its single use.
            Play(() => "破甲（剩1）", () => msgs.Contains("兵蚁A的防御减弱了！"));
            // A non-null buff count shows the armour-break buff sits on the ant.
            Assert.NotNull(BattleManager.GetInstance().battlers.Single(b => b.id == "e_ant").GetBuffNum(Action_Pojia.BuffId));
            Play(() => "攻击·手枪", () => msgs.Contains("间不容发！"));
        }
        finally
        {
            gun.critRate = 0.1f;
        }
        Assert.Contains("main1躲开了攻击！", msgs);
        var heal = msgs.Single(m => m.StartsWith("main1 恢复了 "));
        Assert.True(msgs.IndexOf(heal) < msgs.IndexOf("间不容发！"));   // 吸血先于伤害入账
        Assert.True(hero.hp > 30);
        Assert.Equal(0, hero.skills[0].useTimesLeft);
    }

    [Fact]
    public void BrokenAndEmptyTankWeaponsAreRefusedAndArmourTakesTheHits()
    {
        // The main gun is broken while still holding 3 rounds, and the tank below carries 2
        // shells, so every weapon route gets refused.
        var cannon = new ItemInstance { id = "dapao", num = 1, ammoNum = 3, tankSituation = TankEquipSituation.Broken };
        var save = SaveManager.GetSavePlayer();
        save.tanks.Add(new TankStat { id = "t1", dipanId = "dipan_niu", sp = 500, holes = new[] { cannon },
            ammos = new List<ItemInstance> { new ItemInstance { id = "paodan", num = 2 } } });
        Hero.tankId = "t1";
        Start("Dogs");
        // Shells are refused because the main gun is broken, and the cannon itself is refused
        // next.
        Play(() => "穿甲弹×2", () => msgs.Contains("主炮破坏，不能使用炮弹！"));
        Play(() => "大炮（坏）", () => msgs.Contains("大炮被破坏，无法使用！"));
        // Repairing the cannon but emptying it checks the separate no-ammo refusal.
        cannon.tankSituation = TankEquipSituation.OK;
        cannon.ammoNum = 0;
        Play(() => "大炮（弹0）", () => msgs.Contains("大炮没有弹药，无法使用！"));
        Assert.True(save.tanks[0].sp < 120);   // 装甲先按底盘上限 120 收拢，敌人的攻击打在装甲上
        // The hero keeps all 60 hp because the armour takes every enemy hit.
        Assert.Equal(60, Hero.hp);
        // Refused shell uses spend nothing.
        Assert.Equal(2, save.tanks[0].ammos[0].num);
    }

    [Fact]
    public void MenuOffersOnlyUsableItemsNotYetAskedForThisRound()
    {
        var save = SaveManager.GetSavePlayer();
        // A second party member, sub3, gets its own menu, which is logged after the hero's.
        save.actors.Add(new ActorStat { id = "sub3", level = 1, hp = 60 });
        save.items.Add(new ItemInstance { id = "shouqiang", num = 1 });
        save.items.Add(new ItemInstance { id = "huifuyao", num = 1 });
        // 主角挑了唯一的回复药，队友的菜单里就没有它了；手枪是装备，不当道具
        Play(() => "回复药×1", () => log.Exists(l => l.text.StartsWith("[BattleMenu] sub3：")));
        // The gun is equipment and is not listed; the potion appears once for the hero but is gone
        // from sub3's menu.
        Assert.Contains(log, l => l.text == "[BattleMenu] main1：攻击 | 回复药×1 | 防御 | 掩护 | 逃跑");
        Assert.Contains(log, l => l.text == "[BattleMenu] sub3：攻击 | 防御 | 掩护 | 逃跑");
    }

    [Fact]
    public void HurtLegendEnemyMutatesAtRoundEnd()
    {
        var ant = Resources.Load<GameObject>("Prefab/EnemyGroup/Ants").transform.GetChild(0).GetComponent<Battler>();
        ant.legendLevel = 1;
        // A threshold ratio of 0.99 means almost any damage puts the legend below it, so it
        // mutates at the end of the first round; the finally block restores 0.5.
        BattleTuning.MutateHpThresholdRatio = 0.99f;
        try
        {
            Start("Ants");
            Play(() => null, () => msgs.Contains("传说级敌人变异了"));
        }
        finally
        {
            BattleTuning.MutateHpThresholdRatio = 0.5f;
        }
        var enemy = BattleManager.GetInstance().battlers.Single(b => b.id == "e_ant");
        // A mutation either levels the legend up or gives it the bumie affix, and in both cases it
        // refills hp to the maximum and applies the affix buff.
        Assert.True(enemy.isLegendLevelUp || enemy.legendAffixId == BuffID.legend_bumie);
        Assert.True(enemy.legendLevel >= 1);
        Assert.Equal(enemy.GetEnemyHpMax(), enemy.enemyHp);
        Assert.NotNull(enemy.GetBuffNum(enemy.legendAffixId));
    }

    [Fact]
    public void InterruptedBattleResumesFromItsLastRound()
    {
        Start("Dogs");
        // Stops at turn 2 once the menu is enabled again, the moment a player would next choose.
        Play(() => null, () => BattleManager.GetInstance().turnNum == 2 && BattleMenuPanel.GetInstance().IsUIEnable(BattleMenuPanel.GetInstance().gameObject));
        var before = BattleManager.GetInstance().battlers.ToDictionary(BattleUnitId.KeyOf, b => b.GetHp());
        // By now the first enemy is hurt or one of the three battlers is gone.
        Assert.True(before["e0"] < 20 || before.Count < 3);
        // 打断（进程没了）：重开后存档里的血还是开战前的
        EngineLoop.Reset();
        Boot();
        // After the reboot the hero's save hp reads 60 again, as it was before the fight.
        Hero.hp = 60;
        msgs.Clear();
        // Loading the battle scene again resumes from the snapshot, at turn 2 with every battler's
        // hp as it was.
        SceneManager.LoadScene(SceneID.Battle, LoadSceneMode.Additive);
        Play(() => null, () => msgs.Contains("战斗继续！"));
        var manager = BattleManager.GetInstance();
        Assert.Equal(2, manager.turnNum);
        Assert.Equal(before, manager.battlers.ToDictionary(BattleUnitId.KeyOf, b => b.GetHp()));
        PlayToEnd(() => null);
        // Finishing the battle deletes the snapshot file, so no later load resumes it.
        Assert.False(File.Exists(Path.Combine(Application.persistentDataPath, "BattleSnapshot.json")));
    }
}
