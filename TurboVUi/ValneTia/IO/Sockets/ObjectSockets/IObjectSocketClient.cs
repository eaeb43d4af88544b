/*
 * Client contract for sockets that send and receive whole packets of one type, with connect,
 * disconnect and packet-received events and a Connected flag.
 */
using System;
using ValneTia.Networking;

namespace ValneTia.IO.Sockets.ObjectSockets
{
    public delegate void OnSocketConnectDel<TPacketType>(IObjectSocketClient<TPacketType> client);
    public delegate void OnSocketDisconnectDel<TPacketType>(IObjectSocketClient<TPacketType> client);
    /// <summary>
    /// A handler for OnPacketReceived receives the concrete ObjectSocketClient class, not the
    /// interface, so it has access to that class's members.
    /// </summary>
    public delegate void PacketReceivedHandler<TPacketType>(ObjectSocketClient<TPacketType> client, TPacketType packet);

    public interface IObjectSocketClient<TPacketType>
    {
        event OnSocketConnectDel<TPacketType> OnConnectAttempt;
        event OnSocketDisconnectDel<TPacketType> OnDisconnect;
        event PacketReceivedHandler<TPacketType> OnPacketReceived;
        bool Connected { get; }

        void Connect(IPEndPoint host, TimeSpan timeout);
        void Disconnect();
        void Send(TPacketType packet);
    }
}
