// Stand-in for the game's server: starts it on 127.0.0.1:<port> (default 7777) and runs until killed.
using System;
using System.Threading;

internal static class Program
{
    private static void Main(string[] args)
    {
        var server = new GameServer.Server();
        server.Start(args.Length > 0 ? int.Parse(args[0]) : 7777);
        Console.WriteLine("[GameServer] listening on 127.0.0.1:" + server.Port);
        Thread.Sleep(Timeout.Infinite);
    }
}
