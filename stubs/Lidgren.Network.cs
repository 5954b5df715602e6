// Stand-in for Lidgren.Network, which no registry here serves: peers in one process, with only
// the members that are called.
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
        /// <summary>
        /// The identifier is dropped here; real Lidgren keeps it and only connects peers whose
        /// identifiers match.
        /// </summary>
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
        private static Dictionary<int, NetPeer> started = new Dictionary<int, NetPeer>();
        internal Queue<NetIncomingMessage> waiting = new Queue<NetIncomingMessage>();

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
            NetConnection local = new NetConnection { Peer = this };
            local.remote = new NetConnection { Peer = started[port], remote = local };
            // Connects at once, ignoring the host and queuing Connected at both peers; real
            // Lidgren handshakes asynchronously and reports Connected later.
            local.SetStatus(NetConnectionStatus.Connected, "");
            return local;
        }

        public NetOutgoingMessage CreateMessage()
        {
            return new NetOutgoingMessage();
        }

        public void SendMessage(NetOutgoingMessage msg, NetConnection recipient, NetDeliveryMethod method)
        {
            // The delivery method is ignored and the message lands in the remote peer's queue at
            // once; real Lidgren sends on its network thread.
            recipient.remote.Peer.waiting.Enqueue(new NetIncomingMessage(NetIncomingMessageType.Data, msg, recipient.remote));
        }

        public NetIncomingMessage ReadMessage()
        {
            return waiting.Count > 0 ? waiting.Dequeue() : null;
        }
    }

    public class NetConnection
    {
        internal NetConnection remote;

        public NetPeer Peer { get; internal set; }
        public NetConnectionStatus Status { get; private set; }

        public void Disconnect(string byeMessage)
        {
            SetStatus(NetConnectionStatus.Disconnected, byeMessage);
        }

        // Both ends change, each queuing the status byte and the reason at its peer.
        internal void SetStatus(NetConnectionStatus status, string reason)
        {
            foreach (NetConnection end in new[] { this, remote })
            {
                end.Status = status;
                NetOutgoingMessage msg = new NetOutgoingMessage();
                msg.Write((byte)status);
                msg.Write(reason);
                end.Peer.waiting.Enqueue(new NetIncomingMessage(NetIncomingMessageType.StatusChanged, msg, end));
            }
        }
    }
}
