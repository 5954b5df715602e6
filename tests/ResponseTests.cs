using Lidgren.Network;
using Norrorel.NetMessage;
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

// One class, so the tests share the static request table in sequence.
public class ResponseTests : INetListener
{
    private class TestResponse : ResponseBase
    {
        public bool succeeded;

        public TestResponse(NetConnection conn, params object[] types) : base(conn)
        {
            retVal = types;
            succeedAction = () => succeeded = true;
        }

        public object[] Values
        {
            get { return retVal; }
        }
    }

    private readonly NetPeer server = Start(14240);
    private readonly NetPeer client = Start(14241);
    private readonly NetConnection clientSide;
    private readonly NetConnection serverSide;
    private readonly List<string> heard = new List<string>();

    public ResponseTests()
    {
        clientSide = client.Connect("localhost", 14240);
        serverSide = server.ReadMessage().SenderConnection;
    }

    void INetListener.OnConnected()
    {
        heard.Add("connected");
    }

    void INetListener.OnDisconnected(string reason)
    {
        heard.Add("disconnected: " + reason);
    }

    private static NetPeer Start(int port)
    {
        NetPeer peer = new NetPeer(new NetPeerConfiguration("test") { Port = port });
        peer.Start();
        return peer;
    }

    private void Reply(int reqID, OPRErrorCode code, params object[] values)
    {
        NetOutgoingMessage msg = server.CreateMessage();
        msg.Write(reqID);
        msg.Write((sbyte)code);
        foreach (object value in values)
        {
            NetSerializers.Serialize(value, msg);
        }
        server.SendMessage(msg, serverSide, NetDeliveryMethod.ReliableOrdered);
        NetMessageDispatcher.Dispatch(client, this);
    }

    private static void WaitBriefly(ResponseBase resp)
    {
        resp.WaitUntilDone(0.05f);
        while (!resp.IsDone)
        {
            MonoBehaviour.RunFrame();
        }
    }

    [Fact]
    public void OkReplyFillsValuesInOrderWithRegisteredTypes()
    {
        NetSerializers.Register(typeof(Version), msg => new Version(msg.ReadString()), (obj, msg) => msg.Write(obj.ToString()));
        object[] values = { 7, "seven", true, 1.5f, new Version(1, 2) };
        TestResponse resp = new TestResponse(clientSide, typeof(int), typeof(string), typeof(bool), typeof(float), typeof(Version));
        Reply(resp.reqID, OPRErrorCode.Ok, values);
        Assert.True(resp.IsSucceeded && resp.succeeded);
        Assert.Equal(values, resp.Values);
        resp.WaitUntilDone();
        Assert.True(resp.IsSucceeded);
    }

    [Fact]
    public void ServerErrorDecodesNothing()
    {
        TestResponse resp = new TestResponse(clientSide, typeof(int));
        Reply(resp.reqID, OPRErrorCode.ServerError);
        Assert.True(resp.IsDone);
        Assert.False(resp.IsSucceeded);
        Assert.Equal(typeof(int), resp.Values[0]);
    }

    [Fact]
    public void WaitTimesOutOnLiveConnectionAndLateReplyLands()
    {
        TestResponse resp = new TestResponse(clientSide, typeof(int));
        WaitBriefly(resp);
        Assert.Equal((sbyte)OPRErrorCode.TimeOut, resp.ReturnCode);
        Reply(resp.reqID, OPRErrorCode.Ok, 3);
        Assert.Equal(3, resp.Values[0]);
    }

    [Fact]
    public void WaitOnDroppedConnectionEndsDisconnected()
    {
        TestResponse resp = new TestResponse(clientSide, typeof(int));
        clientSide.Disconnect("gone");
        WaitBriefly(resp);
        Assert.Equal((sbyte)OPRErrorCode.Disconnected, resp.ReturnCode);
    }

    [Fact]
    public void DispatchedDisconnectFailsOnlyThatConnectionsWaits()
    {
        NetConnection other = client.Connect("localhost", 14240);
        TestResponse dropped = new TestResponse(clientSide, typeof(int));
        TestResponse kept = new TestResponse(other, typeof(int));
        serverSide.Disconnect("bye");
        NetMessageDispatcher.Dispatch(client, this);
        Assert.Equal(new[] { "connected", "connected", "disconnected: bye" }, heard);
        Assert.Equal((sbyte)OPRErrorCode.Disconnected, dropped.ReturnCode);
        Assert.False(kept.IsDone);
        Reply(dropped.reqID, OPRErrorCode.Ok, 1);
        Assert.Equal(typeof(int), dropped.Values[0]);
    }
}
