// The host's part for --arena: plays the absent arena menu. The party (the hero with a pistol) meets an opponent team
// (a gunner, and a driver in a thunder tank); the match starts through the preview's own start, the automated check
// confirms both sides' commands each round, and it runs to its end, printing the damage numbers and the result.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class ArenaDemo
{
    public static void Run()
    {
        ExampleScene.Register();
        SaveManager.New(0);
        var hero = SaveManager.GetSavePlayer().actors[0];
        hero.level = 10;
        hero.hp = 240;
        hero.equiped = new[] { new ItemInstance { id = "shouqiang", num = 1 } };
        var numbers = new List<string>();
        string result = null;
        Application.logMessageReceived += (text, stack, type) =>
        {
            if (text.StartsWith("[Arena] 伤害数字 ")) numbers.Add(text.Substring(13));
            else if (text.StartsWith("[Arena] 对战结束 ")) result = text.Substring(13);
        };

        BattleRules.PvpOppTeamJson = "{\"actors\":[{\"id\":\"sub1\",\"level\":2,\"hp\":80,\"equiped\":[{\"id\":\"shouqiang\",\"num\":1}]},"
            + "{\"id\":\"sub2\",\"level\":1,\"hp\":60,\"tankId\":\"t9\"}],"
            + "\"tanks\":[{\"id\":\"t9\",\"dipanId\":\"tank_ltcj\",\"sp\":20,\"holes\":[{\"id\":\"dapao\",\"num\":1,\"ammoNum\":2}]}]}";
        HunterArenaPreview.AutomateCommandsForCheck = true;
        HunterArenaPreview.StartMatch();
        EngineLoop.RunUntil(() => !HunterArenaPreview.InMatch && BattleManager.GetInstance() == null);

        Console.WriteLine("伤害数字：" + string.Join(" | ", numbers));
        Console.WriteLine("结果：" + result);
    }
}
