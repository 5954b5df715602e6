/*
 * Checks ResponseBase against in-process peers. Tests open responses with expected types, then
 * have the server reply or a connection drop, and assert values, return codes and listener
 * callbacks. Reply writes the game server's layout (request id, sbyte code, values) and dispatches
 * at once, so the response has settled when it returns.
 */
using Lidgren.Network;
using Norrorel.NetMessage;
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

    private NetPeer server = new NetPeer(new NetPeerConfiguration("test") { Port = 14240 });
    private NetPeer client = new NetPeer(new NetPeerConfiguration("test"));
    private NetConnection clientSide, serverSide, other;
    /// <summary>
    /// Collects listener callbacks in the order they are dispatched.
    /// </summary>
    private string heard = "";

    public ResponseTests()
    {
        server.Start();
        client.Start();
        clientSide = client.Connect("localhost", 14240);
        // Takes the Connected status that Connect queued at the server; its sender is the server's
        // end, which Reply sends from.
        serverSide = server.ReadMessage().SenderConnection;
        // A second connection shows that failures stay with their own connection.
        other = client.Connect("localhost", 14240);
    }

    void INetListener.OnConnected()
    {
        heard += "connected, ";
    }

    void INetListener.OnDisconnected(string reason)
    {
        heard += "disconnected: " + reason;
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

    [Fact]
    public void ReplyFillsValuesInOrderOnlyWhenOk()
    {
        // Byte has no built-in entry, so it is registered for the fifth value.
        NetSerializers.Register(typeof(byte), msg => msg.ReadByte(), (obj, msg) => msg.Write((byte)obj));
        object[] values = { 7, "seven", true, 1.5f, (byte)9 };
        TestResponse resp = new TestResponse(clientSide, typeof(int), typeof(string), typeof(bool), typeof(float), typeof(byte));
        Reply(resp.reqID, OPRErrorCode.Ok, values);
        Assert.True(resp.succeeded);
        Assert.Equal(values, resp.Values);
        resp.WaitUntilDone();
        Assert.True(resp.IsSucceeded);

        TestResponse failed = new TestResponse(clientSide, typeof(int));
        Reply(failed.reqID, OPRErrorCode.ServerError);
        // A non-Ok code settles the response without running succeedAction and leaves Values
        // holding the expected types.
        Assert.True(failed.IsDone && !failed.IsSucceeded && !failed.succeeded);
        Assert.Equal(typeof(int), failed.Values[0]);
    }

    [Fact]
    public void WaitEndsTimeOutOnLiveConnectionAndDisconnectedOnDroppedOne()
    {
        TestResponse live = new TestResponse(clientSide, typeof(int));
        TestResponse dropped = new TestResponse(other, typeof(int));
        other.Disconnect("gone");
        // No dispatch runs, yet dropped ends Disconnected; live, still open, ends only at its
        // 0.05-second limit.
        live.WaitUntilDone(0.05f);
        dropped.WaitUntilDone(0.05f);
        while (!live.IsDone || !dropped.IsDone)
        {
            MonoBehaviour.RunFrame();
        }
        Assert.Equal((sbyte)OPRErrorCode.TimeOut, live.ReturnCode);
        Assert.Equal((sbyte)OPRErrorCode.Disconnected, dropped.ReturnCode);
        // A late reply after a timeout still fills the values.
        Reply(live.reqID, OPRErrorCode.Ok, 3);
        Assert.Equal(3, live.Values[0]);
    }

    [Fact]
    public void DispatchedDisconnectFailsOnlyThatConnectionsWaits()
    {
        TestResponse dropped = new TestResponse(clientSide, typeof(int));
        TestResponse kept = new TestResponse(other, typeof(int));
        serverSide.Disconnect("bye");
        // The client queue holds the two Connected statuses from the constructor, then
        // clientSide's Disconnected with its reason, which gives the heard string below.
        NetMessageDispatcher.Dispatch(client, this);
        Assert.Equal("connected, connected, disconnected: bye", heard);
        Assert.Equal((sbyte)OPRErrorCode.Disconnected, dropped.ReturnCode);
        Assert.False(kept.IsDone);
        Reply(dropped.reqID, OPRErrorCode.Ok, 1);
        // Unlike after a timeout, a reply after the disconnect leaves the expected types in place.
        Assert.Equal(typeof(int), dropped.Values[0]);
    }
}
