/*
 * Each test starts a fresh server on a port it picks itself, points ServerConfig at that port, and
 * drives a NetManager by stepping EngineLoop frames, because connection state and reply callbacks
 * only show up as frames run. Handler 50 echoes the session's account id with the request body, so
 * one reply proves both that sign-in bound the account and that the payload arrived intact. The
 * constructor clears the static session ids and the loop first, since both are shared between test
 * instances.
 */
using System;
using System.Threading;
using GameServer;
using HunterNet;
using UnityEngine;
using Xunit;

// The net client against the server stand-in on a free loopback port; replies come through the frame loop.
public class NetTests : IDisposable
{
    readonly Server server = new Server();
    readonly NetManager net;

    public NetTests()
    {
        // The frame loop and NetSession's ids are static, so a previous test's sign-in could
        // otherwise satisfy this test's asserts.
        EngineLoop.Reset();
        NetSession.AccountId = 0;
        NetSession.ServerId = 0;
        // Port 0 lets the server choose the port, so server.Port is only valid after Start and is
        // read on the next line.
        server.Start(0);
        ServerConfig.Port = server.Port;
        // Op 50 replies with code 0 and "accountId:body". For example, account 1001 sending
        // {"a":1} gets back "1001:{\"a\":1}".
        server.Handlers[50] = (session, data) => (0, session.AccountId + ":" + data);
        net = new GameObject("NetManager").AddComponent<NetManager>();
    }

    public void Dispose()
    {
        EngineLoop.Reset();
        server.Stop();
    }

    // Steps frames until the condition holds, about 5 s of real time at most.
    static bool Wait(Func<bool> condition)
    {
        // The sleep inside the predicate gives the socket threads real time between frames;
        // callers assert that the result is true.
        return EngineLoop.RunUntil(() => { Thread.Sleep(1); return condition(); }, 5000);
    }

    NetReply Send(int op, string json)
    {
        NetReply reply = null;
        // The callback only fires during a frame, so the reply is polled through Wait rather than
        // returned directly.
        net.Client.SendTracked(op, json, r => reply = r);
        Assert.True(Wait(() => reply != null));
        return reply;
    }

    [Fact]
    public void SignInSetsTheSession()
    {
        net.Connect(1001, 3);
        Assert.True(Wait(() => net.Connected));
        Assert.Equal(1001, NetSession.AccountId);
        Assert.Equal(3, NetSession.ServerId);
        Assert.False(net.IsReconnecting);
    }

    [Fact]
    public void RequestGetsItsReplyOnce()
    {
        net.Connect(1001, 3);
        Assert.True(Wait(() => net.Connected));
        int calls = 0;
        NetReply reply = null;
        net.Client.SendTracked(50, "{\"a\":1}", r => { calls++; reply = r; });
        Assert.True(Wait(() => reply != null));
        // Twenty extra frames after the first reply give a second delivery the chance to appear
        // before the call count is checked.
        EngineLoop.Run(20);
        Assert.Equal(1, calls);
        Assert.Equal(0, reply.code);
        Assert.Equal("1001:{\"a\":1}", reply.data);
        // No handler is registered for op 999, so only a nonzero code is expected.
        Assert.NotEqual(0, Send(999, "{}").code);
    }

    [Fact]
    public void CancelledRequestGetsNoReply()
    {
        net.Connect(1001, 3);
        Assert.True(Wait(() => net.Connected));
        bool cancelledReplied = false;
        long ticket = net.Client.SendTracked(50, "x", r => cancelledReplied = true);
        // CancelPending takes the ticket that SendTracked returned.
        net.Client.CancelPending(ticket, "test");
        Assert.Equal(0, Send(50, "y").code);   // sent after it, so its reply has come too
        EngineLoop.Run(20);
        Assert.False(cancelledReplied);
    }

    [Fact]
    public void DroppedLinkFailsPendingAndReconnects()
    {
        var gate = new ManualResetEventSlim();
        server.Handlers[51] = (session, data) => { gate.Wait(); return (0, data); };
        net.Connect(1001, 3);
        Assert.True(Wait(() => net.Connected));
        NetReply pending = null;
        net.Client.SendTracked(51, "held", r => pending = r);
        // Handler 51 blocks on the gate, so after a few frames the request is at the server and
        // still unanswered when the link drops.
        EngineLoop.Run(5);
        server.DropAll();
        Assert.True(Wait(() => net.IsReconnecting));
        Assert.False(net.Connected);
        Assert.True(Wait(() => pending != null));
        // The dropped request is failed locally with NetClient.LinkLost instead of being left
        // waiting.
        Assert.Equal(NetClient.LinkLost, pending.code);
        // Releasing the gate lets the blocked server handler thread finish.
        gate.Set();

        Assert.True(Wait(() => net.Connected));
        Assert.False(net.IsReconnecting);
        // The echo prefix shows that the reconnected session is signed in as 1001 again.
        Assert.Equal("1001:after", Send(50, "after").data);
    }
}
