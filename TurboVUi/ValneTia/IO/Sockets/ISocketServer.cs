using System;
using System.Linq;
using ValneTia.Networking;

namespace ValneTia.IO.Sockets
{
    /// <summary>
    /// Accepted and removed clients are both reported through OnAsyncSocketEventDel with the
    /// ISocket concerned.
    /// </summary>
    public interface ISocketServer : IDisposable
    {
        /// <summary>
        /// This event is called when a socket is accepted by this server
        /// </summary>
        event OnAsyncSocketEventDel OnSocketAccept;
        /// <summary>
        /// This event is called when a socket is removed by self or someone externally from the server
        /// </summary>
        event OnAsyncSocketEventDel OnSocketRemoval;

        ISocket[] GetAllClients();
        void StartListening(IPEndPoint endpoint);
        void StopListening();

        void RemoveSocket(ISocket socket);
        IPEndPoint LocalEndPoint { get; }
    }
}
