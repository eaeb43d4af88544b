using System;
using ValneTia.IO.Serialization;
using ValneTia.Networking;

namespace ValneTia.IO.Sockets.ObjectSockets
{
    /// <summary>
    /// Turns the bytes of an ISocket into TPacketType packets, using the serializer passed to
    /// Establish or Connect.
    /// </summary>
    public interface IObjectSocketConnection<TPacketType> : IDisposable
    {
        event MessageReceivedHandler<TPacketType> MessageReceived;

        /// <summary>
        /// This is the base socket on a level lower than this connection
        /// </summary>
        ISocket Socket { get; }

        /// <summary>
        /// This is the last time we received data
        /// </summary>
        DateTime LastRx { get; }

        /// <summary>
        /// This is the last time we send data, this also includes ping times
        /// </summary>
        DateTime LastTx { get; }

        /// <summary>
        /// This tells us if the connection is closed or not
        /// </summary>
        bool IsClosed { get; }

        /// <summary>
        /// Opens the connection setting the stream and begin recieving data
        /// </summary>
        void Establish(ISocketSerializer<TPacketType> socketSerializer);

        /// <summary>
        /// Takes the serializer as Establish does, plus the host and a connect timeout.
        /// </summary>
        void Connect(ISocketSerializer<TPacketType> socketSerializer, IPEndPoint host, TimeSpan timeout);

        /// <summary>
        /// Disconnects the connection cleaning up any streaming resources and closes the connection
        /// </summary>
        void Disconnect();

        /// <summary>
        /// Sends a message
        /// </summary>
        void Send(TPacketType packet);
    }
}
