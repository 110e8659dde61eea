// The host's part for --hotfix: plays the absent hotfix layer by registering a handler that prints each event
// the battle sends it, puts the hero in a tank with the skill 破甲, meets the enemies of the enemy area and
// fights them. The battle menu shows the skill's description when its cursor moves onto the skill.
using System;
using HunterNet;
using UnityEngine;

public static class HotfixDemo
{
    public static void Run()
    {
        // 扮演热更层：打印收到的每个事件
        HotfixBridge.Handler = (kind, json) => Console.WriteLine("[热更层] " + kind + " " + json);
        Host.StartNewGame();
        var save = SaveManager.GetSavePlayer();
        var hero = save.actors[0];
        save.tanks.Add(new TankStat { id = "t1", dipanId = "dipan_niu", sp = 10,
            holes = new[] { new ItemInstance { id = "dapao", num = 1, ammoNum = 8 } } });
        hero.tankId = "t1";
        hero.skills.Add(new SkillInstance { id = "pojia", useTimesLeft = 1 });

        GameManager.GetInstance().OnStepForEnemy(GameObject.Find("EnemyArea").GetComponent<AreaConfig>());
        var joy = InputManager.GetInstance().myJoystickController;
        EngineLoop.RunUntil(() =>
        {
            var menu = BattleMenuPanel.GetInstance();
            if (menu == null) return !GameManager.GetInstance().BattleSceneBusy();
            if (menu.IsUIEnable(BattleTargetPanel.GetInstance().gameObject)) joy.aBtn.OnPointerClick();
            else if (menu.IsUIEnable(menu.gameObject))
            {
                // 先把光标移到破甲（菜单显示它的说明）用掉，之后都用第一条（攻击）
                int want = hero.skills[0].useTimesLeft > 0 ? menu.options.FindIndex(c => c.originType == BattleCommanType.HumanSkill) : 0;
                if (menu.cursor == want) joy.aBtn.OnPointerClick(); else joy.arrowDownBtn.OnPointerClick();
            }
            return false;
        }, 60000);
        Console.WriteLine(BattleResult.PeekJson());
    }
}
