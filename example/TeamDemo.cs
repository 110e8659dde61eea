// The host's part for a team battle (--team <account> <mateAccount> [initiator]): signs in to the server
// stand-in (README: start it first), joins a team with the mate's process through the server's relay, and
// the initiator meets the enemies in the example's enemy area; both processes then fight that one battle,
// each pressing A for its own party's commands, and print the field they show and the result.
using System;
using System.IO;
using System.Linq;
using System.Threading;
using HunterNet;
using UnityEngine;

public static class TeamDemo
{
    public static void Run(long account, long mate, bool initiator)
    {
        // 每个账号一套存档目录：两个进程不共用战斗现场文件
        Application.persistentDataPath = Path.Combine(Application.persistentDataPath, "team-" + account);
        Application.dataPath = Path.Combine(Application.dataPath, "team-" + account);
        Host.StartNewGame();
        var net = new GameObject("NetManager").AddComponent<NetManager>();
        net.Connect(account, 1);
        if (!Frames(5000, () => net.Connected)) { Console.WriteLine("连不上服务器：先启动 dotnet run --project stubs/GameServer -- 7777"); return; }
        TeamBattleClient.Join(mate);
        if (!Frames(60000, () => TeamBattleClient.InTeam)) { Console.WriteLine("队友 " + mate + " 没来"); return; }
        Console.WriteLine("[TeamDemo] " + account + " 与 " + mate + " 成队" + (initiator ? "，本机遇敌开战" : "，等队友开战"));
        if (initiator) GameManager.GetInstance().OnStepForEnemy(GameObject.Find("EnemyArea").GetComponent<AreaConfig>());
        if (!Frames(60000, () => BattleManager.GetInstance() != null)) { Console.WriteLine("队友没有开战"); return; }
        var bm = BattleManager.GetInstance();
        Frames(60000, () => bm.battlers.Any(b => b.remoteOwner != 0) && bm.battlers.All(b => b.gameObject.activeSelf));
        Console.WriteLine(Field(bm));
        bool printed = false;
        Frames(600000, () =>
        {
            var menu = BattleMenuPanel.GetInstance();
            if (menu != null && (menu.IsUIEnable(menu.gameObject) || menu.IsUIEnable(BattleTargetPanel.GetInstance().gameObject)))
                InputManager.GetInstance().myJoystickController.aBtn.OnPointerClick();
            if (BattleResult.Ended && !printed && bm != null) { Console.WriteLine(Field(bm)); printed = true; }
            return BattleResult.Ended && BattleManager.GetInstance() == null;
        });
        Console.WriteLine("[TeamDemo] 结果：" + (BattleResult.IsWin ? "胜利" : BattleResult.IsAlive ? "逃跑" : "全灭") + " " + BattleResult.PeekJson());
        Frames(200, () => false); // 让"回到大地图"送到队友
    }

    // 本机看到的战场：双方队伍（带所属账号）与敌人
    static string Field(BattleManager bm)
    {
        string Unit(Battler b) => b.GetBattlerName() + (b.battlerTeam == BattlerTeam.Player ? "@" + TeamBattleClient.OwnerOf(b) : "")
            + " HP " + b.GetHp() + "/" + b.GetHpMax();
        return "[TeamDemo] 我方 [" + string.Join(", ", bm.battlers.Where(b => b.battlerTeam == BattlerTeam.Player).Select(Unit))
            + "] 敌方 [" + string.Join(", ", bm.battlers.Where(b => b.battlerTeam == BattlerTeam.Enemy).Select(Unit)) + "]";
    }

    /// <summary>Runs up to n frames (about a millisecond of real time each) until done() holds.</summary>
    static bool Frames(int n, Func<bool> done)
    {
        for (int i = 0; i < n; i++)
        {
            if (done()) return true;
            EngineLoop.Step();
            Thread.Sleep(1);
        }
        return done();
    }
}
