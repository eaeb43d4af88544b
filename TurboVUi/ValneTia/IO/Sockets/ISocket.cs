using System;
using ValneTia.Networking;
using System.IO;

namespace ValneTia.IO.Sockets
{
    /// <summary>
    /// Events pass only the socket; data is read from ReceiveStream.
    /// </summary>
    public delegate void OnAsyncSocketEventDel(ISocket socket);

    /// <summary>
    /// This class defines the basic functions that the ISocket class should have
    /// </summary>
    public interface ISocket : IDisposable
    {
        event OnAsyncSocketEventDel ConnectionAttempted;
        /// <summary>
        /// No bytes come with this event; read them from ReceiveStream.
        /// </summary>
        event OnAsyncSocketEventDel DataReceived;
        /// <summary>
        /// Fires with the socket that closed; check Connected rather than relying on this event
        /// alone.
        /// </summary>
        event OnAsyncSocketEventDel Closed;

        /// <summary>
        /// Gets the remote end point
        /// </summary>
        IPEndPoint RemoteEndPoint { get; }

        /// <summary>
        /// Gets the stream bound to this socket
        /// </summary>
        Stream ReceiveStream { get; }

        /// <summary>
        /// Returns if this socket is connected
        /// </summary>
        bool Connected { get; }

        /// <summary>
        /// Connects to the host with the seconds timeout
        /// </summary>
        /// <param name="ip">ip address and port</param>
        /// <param name="timeout">connection timeout</param>
        void Connect(IPEndPoint ip, TimeSpan timeout);

        /// <summary>
        /// Closes the connection
        /// </summary>
        void Close();

        /// <summary>
        /// Sends some data to the socket
        /// </summary>
        /// <param name="data">raw data to send</param>
        void Send(byte[] data);
    }
}
