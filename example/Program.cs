// Plays Unity's and the game server's part for one divide request.
using Lidgren.Network;
using Norrorel.NetMessage;
using System;
using UnityEngine;

class DivideResponse : ResponseBase
{
    public DivideResponse(NetConnection conn) : base(conn)
    {
        // Starts as the expected reply types, quotient then remainder; the tests show that an Ok
        // reply replaces them with the received values.
        retVal = new object[] { typeof(int), typeof(int) };
    }

    public object[] Values
    {
        get { return retVal; }
    }
}

class DivideReturn : ReturnResponseBase
{
    public DivideReturn(int dividend, int divisor)
    {
        returnCode = (sbyte)(divisor == 0 ? OPRErrorCode.ServerError : OPRErrorCode.Ok);
        // Integer division truncates toward zero: 7 and 2 give 3 remainder 1, and -7 and 2 give -3
        // remainder -1. A zero divisor sends ServerError and no values.
        returnObjArr = divisor == 0 ? new object[0] : new object[] { dividend / divisor, dividend % divisor };
    }
}

class Program : INetListener
{
    public void OnConnected()
    {
        Console.WriteLine("connected");
    }

    public void OnDisconnected(string reason)
    {
        Console.WriteLine("disconnected: " + reason);
    }

    static void Main(string[] args)
    {
        NetPeer server = new NetPeer(new NetPeerConfiguration("example") { Port = 14242 });
        NetPeer client = new NetPeer(new NetPeerConfiguration("example"));
        server.Start();
        client.Start();
        NetConnection conn = client.Connect("localhost", 14242);

        DivideResponse resp = new DivideResponse(conn);
        NetOutgoingMessage request = client.CreateMessage();
        // The request id goes first because the server echoes it back, and the reply is matched to
        // this response by it.
        request.Write(resp.reqID);
        request.Write(int.Parse(args[0]));
        request.Write(int.Parse(args[1]));
        client.SendMessage(request, conn, NetDeliveryMethod.ReliableOrdered);
        // Only starts the wait; the loop below must keep pumping dispatch and frames until the
        // response settles.
        resp.WaitUntilDone();
        while (!resp.IsDone)
        {
            NetIncomingMessage msg;
            // Plays the game server; the Data check skips the Connected status that Connect queued
            // here.
            while ((msg = server.ReadMessage()) != null)
            {
                if (msg.MessageType == NetIncomingMessageType.Data)
                {
                    NetOutgoingMessage reply = server.CreateMessage();
                    reply.Write(msg.ReadInt32());
                    // Arguments are evaluated left to right, so the first read is the dividend and
                    // the second the divisor.
                    DivideReturn ret = new DivideReturn(msg.ReadInt32(), msg.ReadInt32());
                    reply.Write(ret.ReturnCode);
                    foreach (object value in ret.GetReturnObjArr())
                    {
                        NetSerializers.Serialize(value, reply);
                    }
                    server.SendMessage(reply, msg.SenderConnection, NetDeliveryMethod.ReliableOrdered);
                }
            }
            NetMessageDispatcher.Dispatch(client, new Program());
            MonoBehaviour.RunFrame();
        }
        // A failed code is printed by its enum name, so a zero divisor prints failed: ServerError.
        Console.WriteLine(args[0] + " / " + args[1] + (resp.IsSucceeded
            ? " = " + resp.Values[0] + " remainder " + resp.Values[1]
            : " failed: " + (OPRErrorCode)resp.ReturnCode));
        conn.Disconnect("bye");
        NetMessageDispatcher.Dispatch(client, new Program());
    }
}
