// Stand-in for Lidgren.Network, which no registry here serves: peers within one process, with
// only the members that the library, its example and tests call. Messages carry real bytes.
using System.Collections.Generic;
using System.IO;

namespace Lidgren.Network
{
    public enum NetConnectionStatus
    {
        Connected, Disconnected
    }

    public enum NetIncomingMessageType
    {
        StatusChanged, Data
    }

    public enum NetDeliveryMethod
    {
        ReliableOrdered
    }

    public class NetPeerConfiguration
    {
        public NetPeerConfiguration(string appIdentifier)
        {
        }

        public int Port { get; set; }
        public float ConnectionTimeout { get; set; } = 25f;
    }

    public class NetOutgoingMessage : BinaryWriter
    {
        internal NetOutgoingMessage() : base(new MemoryStream())
        {
        }
    }

    public class NetIncomingMessage : BinaryReader
    {
        internal NetIncomingMessage(NetIncomingMessageType type, NetOutgoingMessage content, NetConnection sender)
            : base(new MemoryStream(((MemoryStream)content.BaseStream).ToArray()))
        {
            MessageType = type;
            SenderConnection = sender;
        }

        public NetIncomingMessageType MessageType { get; private set; }
        public NetConnection SenderConnection { get; private set; }

        public float ReadFloat()
        {
            return ReadSingle();
        }
    }

    public class NetPeer
    {
        // The peers started in this process, by port.
        private static readonly Dictionary<int, NetPeer> started = new Dictionary<int, NetPeer>();
        internal readonly Queue<NetIncomingMessage> waiting = new Queue<NetIncomingMessage>();

        public NetPeer(NetPeerConfiguration config)
        {
            Configuration = config;
        }

        public NetPeerConfiguration Configuration { get; private set; }

        public void Start()
        {
            started[Configuration.Port] = this;
        }

        public NetConnection Connect(string host, int port)
        {
            NetConnection local = new NetConnection(this);
            local.remote = new NetConnection(started[port]);
            local.remote.remote = local;
            local.SetStatus(NetConnectionStatus.Connected, "");
            local.remote.SetStatus(NetConnectionStatus.Connected, "");
            return local;
        }

        public NetOutgoingMessage CreateMessage()
        {
            return new NetOutgoingMessage();
        }

        public void SendMessage(NetOutgoingMessage msg, NetConnection recipient, NetDeliveryMethod method)
        {
            recipient.remote.Queue(NetIncomingMessageType.Data, msg);
        }

        public NetIncomingMessage ReadMessage()
        {
            return waiting.Count > 0 ? waiting.Dequeue() : null;
        }
    }

    public class NetConnection
    {
        internal NetConnection remote;

        internal NetConnection(NetPeer peer)
        {
            Peer = peer;
        }

        public NetPeer Peer { get; private set; }
        public NetConnectionStatus Status { get; private set; }

        public void Disconnect(string byeMessage)
        {
            SetStatus(NetConnectionStatus.Disconnected, byeMessage);
            remote.SetStatus(NetConnectionStatus.Disconnected, byeMessage);
        }

        internal void SetStatus(NetConnectionStatus status, string reason)
        {
            Status = status;
            NetOutgoingMessage msg = new NetOutgoingMessage();
            msg.Write((byte)status);
            msg.Write(reason);
            Queue(NetIncomingMessageType.StatusChanged, msg);
        }

        // Queues the message at this end's peer, as sent by this end's connection.
        internal void Queue(NetIncomingMessageType type, NetOutgoingMessage content)
        {
            Peer.waiting.Enqueue(new NetIncomingMessage(type, content, this));
        }
    }
}
