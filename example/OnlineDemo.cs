// The host's part for the online mode (--online [port]): signs in to the server stand-in (README: start it
// first), enters the online save, meets the ants in the enemy area and fights them to a win by pressing A.
// The server settles the battle's equipment drops into the save; when the settlement was cut off (server
// stopped during the battle), the game's recovery completes it once the server is back. Frames run in real
// time here, so the server can be stopped and restarted by hand.
using System;
using System.IO;
using System.Linq;
using System.Threading;
using HunterNet;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class OnlineDemo
{
    const long Account = 1001;
    const int Zone = 1;

    public static void Run(int port)
    {
        ServerConfig.Port = port;
        // 扮演热更层：只打印收到的事件
        HotfixBridge.Handler = (kind, json) => Console.WriteLine("[热更层] " + kind + " " + json);
        ExampleScene.Register();
        SaveManager.BindOnlineAccount(Account);
        string file = Path.Combine(Application.persistentDataPath, "DataOnline_" + Account + ".save");
        SaveManager.EnterOnlineCloud(SaveManager.ReadOnlineSaveFile(file) ?? new SavePlayer { saveVersion = ConstantSet.SAVE_VERSION_LIMIT });
        Console.WriteLine("联网存档 " + file);
        SceneManager.LoadScene(SceneID.Game);
        Frames(60, () => GameManager.GetInstance()?.player != null);
        var net = new GameObject("NetManager").AddComponent<NetManager>();
        net.Connect(Account, Zone);
        if (!Frames(600, () => net.Connected))
        {
            Console.WriteLine("连不上 127.0.0.1:" + port + "，先启动服务器：dotnet run --project stubs/GameServer -- " + port);
            return;
        }
        Console.WriteLine(Bag("开始时"));
        // 上次中断的结算，由 BattleSettlementRecovery 在开战前补上
        if (Pending() > 0) Frames(600, () => Pending() == 0);

        var save = SaveManager.GetSavePlayer();
        save.UpdateEventStat("e_dogs", 1);   // 告示已读：野狗不再出现，只遇兵蚁
        foreach (var actor in save.actors) actor.hp = Battler.ActorHpMax(actor.level);   // 如在旅馆歇过：满血上阵
        GameManager.GetInstance().OnStepForEnemy(GameObject.Find("EnemyArea").GetComponent<AreaConfig>());
        for (int i = 0; i < 300 && GameManager.GetInstance().BattleSceneBusy(); i++)
        {
            Host.Run("a");
            Frames(20, () => false);
        }
        Console.WriteLine(BattleResult.PeekJson());
        Console.WriteLine(Bag("战斗后"));
        if (Pending() > 0)
        {
            Console.WriteLine("结算未完成，待服务器恢复后补结算（最多等 120 秒）");
            Frames(7200, () => Pending() == 0);
        }
        Frames(360, () => false);   // 再过一轮补结算：不会重复发放
        Console.WriteLine(Bag("结束时"));
        // 到此输入结束，退出游戏：存档落盘，推云（op 20）在节流之后
        EngineLoop.SendApplicationMessage("OnApplicationQuit");
        Frames((int)((CloudSaveManager.PushInterval + 1) / EngineLoop.FrameTime), () => false);
        UnityEngine.Object.Destroy(net.gameObject);
        EngineLoop.Step();
    }

    /// <summary>Runs up to n frames in real time until done() holds.</summary>
    static bool Frames(int n, Func<bool> done)
    {
        for (int i = 0; i < n; i++)
        {
            if (done()) return true;
            EngineLoop.Step();
            Thread.Sleep((int)(EngineLoop.FrameTime * 1000));
        }
        return done();
    }

    static int Pending()
    {
        return BattleSettlementJournal.Open(Account, Zone).State.pending.Count;
    }

    static string Bag(string when)
    {
        var save = SaveManager.GetSavePlayer();
        string Show(ItemInstance i) => i.id + "×" + i.num + (i.instanceId == null ? "" : "(" + i.instanceId.Substring(0, 8) + ")");
        return when + "：金钱 " + save.gold + " 背包 [" + string.Join(", ", save.items.Select(Show)) + "] 仓库 [" + string.Join(", ", save.warehouseList.Select(Show))
            + "] 待结算 " + Pending();
    }
}
