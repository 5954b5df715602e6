/*
 * Declares the connection listener callbacks and the delegate shapes for reading and writing
 * Lidgren message payloads.
 */
using Lidgren.Network;

namespace Norrorel.NetMessage
{
    public interface INetListener
    {
        void OnConnected();
        void OnDisconnected(string reason);
    }

    public delegate object OnReadMsg(NetIncomingMessage msg);
    public delegate void OnWriteMsg(object obj, NetOutgoingMessage msg);
}
