/*
 * Drains a peer's incoming queue. Data messages go to ResponseBase to settle waiting requests, and
 * connection changes go to the listener.
 */
using Lidgren.Network;

namespace Norrorel.NetMessage
{
    public static class NetMessageDispatcher
    {
        /// <summary>
        /// Hands on every message waiting at the peer; the caller runs it once a frame.
        /// </summary>
        public static void Dispatch(NetPeer peer, INetListener listener)
        {
            NetIncomingMessage msg;
            while ((msg = peer.ReadMessage()) != null)
            {
                if (msg.MessageType == NetIncomingMessageType.Data)
                {
                    ResponseBase.DispatchResponse(msg);
                }
                else if (msg.MessageType == NetIncomingMessageType.StatusChanged)
                {
                    // A status message holds the status byte and then the reason string, so the
                    // byte is read first; statuses other than these two are ignored.
                    NetConnectionStatus status = (NetConnectionStatus)msg.ReadByte();
                    if (status == NetConnectionStatus.Connected)
                    {
                        listener.OnConnected();
                    }
                    else if (status == NetConnectionStatus.Disconnected)
                    {
                        // Pending requests on the dropped connection are failed before the
                        // listener hears the reason.
                        ResponseBase.HandleOPRDisconnectError(msg.SenderConnection);
                        listener.OnDisconnected(msg.ReadString());
                    }
                }
            }
        }
    }
}
