// The host's part: starts a new game on the example map and presses the joystick, one command a line
// (standard input, or the file given as argument), printing what the game did after each.
using System;
using System.IO;
using UnityEngine;

internal static class Program
{
    private static void Main(string[] args)
    {
        if (args.Length > 0 && args[0] == "--hotfix") { HotfixDemo.Run(); return; }
        if (args.Length > 0 && args[0] == "--arena") { ArenaDemo.Run(); return; }
        if (args.Length > 0 && args[0] == "--online") { OnlineDemo.Run(args.Length > 1 ? int.Parse(args[1]) : 7777); return; }
        if (args.Length > 2 && args[0] == "--team") { TeamDemo.Run(long.Parse(args[1]), long.Parse(args[2]), args.Length > 3 && args[3] == "initiator"); return; }
        TextReader input = args.Length > 0 ? new StreamReader(args[0]) : Console.In;
        // Hot resources: the remote root is a setting (README: how to make a local one).
        HunterNet.HotfixUpdater.PatchRoot = Environment.GetEnvironmentVariable("HUNTER_PATCH_ROOT");
        HunterRes.AssetService.OnDownloadProgress += (cur, total) => Console.WriteLine("[Res] 下载进度 " + cur + "/" + total + " 字节");
        Host.StartNewGame();
        if (HotRes.HotReady && HotRes.ExistsInHot("Hero")) Console.WriteLine("热更预制：" + HotRes.LoadPrefab("Prefab", "Hero").name);
        Console.WriteLine(Host.Status());
        string line;
        while ((line = input.ReadLine()) != null)
        {
            if (line.Trim().Length == 0 || line.StartsWith("#")) continue;
            Console.WriteLine("> " + line);
            Host.Run(line);
            Console.WriteLine(Host.Status());
        }
        // The input has ended: the game is left, as Unity quits it.
        EngineLoop.SendApplicationMessage("OnApplicationQuit");
    }
}
