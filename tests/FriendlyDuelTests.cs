/*
 * With BattleRules.Friendly set, battles play out normally, and settling them puts hp, skill uses,
 * tank armour, cannon ammo and consumed items back and clears the flag. The second test runs one
 * ordinary battle start and one arena match with the same checks. The potion and shell objects
 * must come back as the very same instances.
 */
using System;
using System.Linq;
using Xunit;

// A friendly duel is rolled back when it settles.
public class FriendlyDuelTests : BattleHarness
{
    [Fact]
    public void FriendlyDuelLeavesHpSkillUsesArmourAndAmmoAsBefore()
    {
        // BoardTank seats the hero in a tank with 5 armour and returns its main cannon, which
        // starts with 8 rounds.
        var cannon = BoardTank(5);
        var tank = SaveManager.GetSavePlayer().tanks[0];
        var skill = new SkillInstance { id = "pojia", useTimesLeft = 1 };
        Hero.skills.Add(skill);
        BattleRules.Friendly = true;
        // 先开炮，再用破甲（菜单显示它的说明），之后空手打：狗打穿装甲、打坏主炮，再伤到人
        Play(() => cannon.ammoNum == 8 ? "大炮（弹8）" : skill.useTimesLeft > 0 ? "破甲（剩1）" : null, () => Hero.hp < 60 && skill.useTimesLeft == 0);
        // Mid-battle the losses are real: one round is spent and the armour is at 0.
        Assert.Equal(7, cannon.ammoNum);
        Assert.Equal(0, tank.sp);
        Assert.Contains(log, l => l.text == "[BattleMenu] 使一名敌人的防御降低<color=#a0e646>50</color>%，直到战斗结束。");
        PlayToEnd(() => null);

        Assert.True(BattleResult.Ended);
        Assert.Equal(60, Hero.hp);
        Assert.Equal(1, skill.useTimesLeft);
        Assert.Equal(5, tank.sp);
        Assert.Equal(8, cannon.ammoNum);
        // Settling clears the friendly flag, so it has to be set again for each battle.
        Assert.False(BattleRules.Friendly);
    }

    [Fact]
    public void UsedUpPotionAndShellAreBackAfterAFriendlyBattleAndArenaMatch()
    {
        BoardTank(120);
        var shell = new ItemInstance { id = "paodan", num = 1 };
        var potion = new ItemInstance { id = "huifuyao", num = 1 };
        var save = SaveManager.GetSavePlayer();
        save.tanks[0].ammos.Add(shell);
        save.items.Add(potion);
        Hero.hp = 30;
        // 友好对战、友好竞技各一场：用光最后一瓶药、最后一发炮弹，出来还是原物原数，血量照旧
        foreach (Action start in new Action[] { () => Start("Dogs"), HunterArenaPreview.StartMatch })
        {
            // Set again on every loop pass because the previous settlement cleared it.
            BattleRules.Friendly = true;
            // The opponent team the arena match reads; it has a single level-1 member with 40 hp.
            BattleRules.PvpOppTeamJson = "{\"actors\":[{\"id\":\"sub1\",\"level\":1,\"hp\":40}]}";
            start();
            // Plays until the battle manager is gone, which means the battle has fully ended.
            Play(() => potion.num > 0 ? "回复药×1" : shell.num > 0 ? "穿甲弹×1" : null, () => BattleManager.GetInstance() == null);
            Assert.Contains("main1使用了回复药！", msgs);
            Assert.Equal((30, 1, 1), (Hero.hp, shell.num, potion.num));
            // The save must hold the very same shell and potion objects, not copies.
            Assert.Same(shell, save.tanks[0].ammos.Single());
            Assert.Same(potion, save.items.Single());
            msgs.Clear();
        }
    }
}
