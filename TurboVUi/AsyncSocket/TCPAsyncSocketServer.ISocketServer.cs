using System;
using System.Linq;
using System.Net;
using ValneTia.IO.Sockets;

namespace AsyncSocket
{
    /// <summary>
    /// The ISocketServer the protocol listener uses: made idle, it listens from StartListening on,
    /// after its user has subscribed, so no accepted client goes unannounced.
    /// </summary>
    public partial class TCPAsyncSocketServer : ISocketServer
    {
        private ValneTia.IO.Sockets.OnAsyncSocketEventDel socketAccepted, socketRemoved;

        public TCPAsyncSocketServer()
        {
            OnSocketAccept += socket => socketAccepted?.Invoke(socket);
            OnSocketRemoval += (socket, reason) => socketRemoved?.Invoke(socket);
        }

        event ValneTia.IO.Sockets.OnAsyncSocketEventDel ISocketServer.OnSocketAccept
        {
            add { socketAccepted += value; }
            remove { socketAccepted -= value; }
        }

        event ValneTia.IO.Sockets.OnAsyncSocketEventDel ISocketServer.OnSocketRemoval
        {
            add { socketRemoved += value; }
            remove { socketRemoved -= value; }
        }

        ISocket[] ISocketServer.GetAllClients()
        {
            return GetAllClients().Cast<ISocket>().ToArray();
        }

        void ISocketServer.StartListening(ValneTia.Networking.IPEndPoint endpoint)
        {
            Listen(IPAddress.Parse(endpoint.Address), endpoint.Port);
        }

        void ISocketServer.StopListening()
        {
            Dispose();
        }

        void ISocketServer.RemoveSocket(ISocket socket)
        {
            RemoveSocket((TCPAsyncSocket)socket, "ISocketServer.RemoveSocket()");
        }

        /// <summary>
        /// The address and port listened on; the port the system chose when 0 was asked for.
        /// </summary>
        ValneTia.Networking.IPEndPoint ISocketServer.LocalEndPoint
        {
            get
            {
                var local = (System.Net.IPEndPoint)listener.LocalEndpoint;
                return new ValneTia.Networking.IPEndPoint(local.Address.ToString(), local.Port);
            }
        }
    }
}
