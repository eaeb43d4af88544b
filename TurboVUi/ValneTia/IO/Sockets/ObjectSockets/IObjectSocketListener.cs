/*
 * Server-side contract for packet sockets: it listens on an endpoint with a given serializer,
 * raises events as clients connect and disconnect, lists active connections and sends a packet to
 * one connection, an array of them, or all.
 */
using ValneTia.Networking;

namespace ValneTia.IO.Sockets.ObjectSockets
{
    public interface IObjectSocketListener<TPacketType>
    {
        event OnClientConnectDel<TPacketType> OnClientConnect;
        event OnClientDisconnectDel<TPacketType> OnClientDisconnect;

        void StartListening(ISocketSerializer<TPacketType> socketSerializer, IPEndPoint endpoint);
        void StopListening();

        IObjectSocketConnection<TPacketType>[] GetActiveConnections();
        void SendObjectTo(IObjectSocketConnection<TPacketType> sockconn, TPacketType packet);
        void SendObjectTo(IObjectSocketConnection<TPacketType>[] sockconn, TPacketType packet);
        void SendObjectToAll(TPacketType packet);

        /// <summary>
        /// Both checks take one connection and one message and answer with a bool whether that
        /// message may be received or sent on it.
        /// </summary>
        bool AllowReceiveObject(IObjectSocketConnection<TPacketType> sockconn, object msg);
        bool AllowSendObject(IObjectSocketConnection<TPacketType> sockconn, object msg);

        void CloseClientSocket(IObjectSocketConnection<TPacketType> sockconn);
    }

    public delegate void OnClientConnectDel<TPacketType>(IObjectSocketConnection<TPacketType> connection);
    public delegate void OnClientDisconnectDel<TPacketType>(IObjectSocketConnection<TPacketType> connection);
}
