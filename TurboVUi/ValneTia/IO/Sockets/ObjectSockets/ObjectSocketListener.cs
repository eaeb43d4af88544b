/*
 * Keeps one connection object for each socket that an ISocketServer accepts, and raises connect
 * and disconnect events around that pairing. The server's accept and removal events drive it. On
 * accept, the subclass builds the connection in EstablishConnection; it is then stored under the
 * lock on the socket list, and OnClientConnect fires. On removal, the pair is taken out,
 * OnClientDisconnect fires, and the connection is disposed. CloseClientSocket only asks the server
 * to remove the socket, so the pairing and events are updated only when the removal handler runs.
 * Dispose stops listening, detaches from the server and disposes it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Shared;
using ValneTia.Networking;

namespace ValneTia.IO.Sockets.ObjectSockets
{
    /// <summary>
    /// Listens through an ISocketServer and keeps one connection per accepted socket, made by the
    /// subclass in EstablishConnection.
    /// </summary>
    public abstract class ObjectSocketListener<TPacketType> : IObjectSocketListener<TPacketType>, IDisposable
    {
        public event OnClientConnectDel<TPacketType> OnClientConnect;
        public event OnClientDisconnectDel<TPacketType> OnClientDisconnect;

        protected readonly ISocketServer server;
        protected ISocketSerializer<TPacketType> socketSerializer;
        /// <summary>
        /// Looked up both ways: by socket in the removal handler, and by connection in
        /// CloseClientSocket.
        /// </summary>
        protected readonly PairHash<ISocket, IObjectSocketConnection<TPacketType>> hash = new PairHash<ISocket, IObjectSocketConnection<TPacketType>>();
        /// <summary>
        /// Keeps sockets in accept order for GetActiveConnections, and is the lock object for both
        /// this list and hash.
        /// </summary>
        private readonly List<ISocket> sockets = new List<ISocket>();
        private bool isDisposed;

        protected ObjectSocketListener(ISocketServer server)
        {
            this.server = server;
            // Attached here and detached only in Dispose(true), so the server calls into this
            // listener for its whole life.
            server.OnSocketAccept += server_OnSocketAccept;
            server.OnSocketRemoval += server_OnSocketRemoval;
        }

        public virtual void StartListening(ISocketSerializer<TPacketType> socketSerializer, IPEndPoint endpoint)
        {
            // Stored before the server starts, so the field is already in place when the first
            // socket is accepted.
            this.socketSerializer = socketSerializer;
            server.StartListening(endpoint);
        }

        public virtual void StopListening()
        {
            server.StopListening();
        }

        protected abstract IObjectSocketConnection<TPacketType> EstablishConnection(ISocket socket);

        protected virtual void server_OnSocketAccept(ISocket socket)
        {
            // Runs outside the lock, so a slow subclass does not hold up removals or
            // GetActiveConnections; the connection becomes visible only after it returns.
            IObjectSocketConnection<TPacketType> connection = EstablishConnection(socket);
            lock (sockets)
            {
                hash.Add(socket, connection);
                sockets.Add(socket);
            }
            OnClientConnect?.Invoke(connection);
        }

        protected virtual void server_OnSocketRemoval(ISocket socket)
        {
            IObjectSocketConnection<TPacketType> connection;
            lock (sockets)
            {
                // The null check below covers a socket with no stored connection: no event fires
                // and nothing is disposed.
                connection = hash.Get(socket);
                hash.Remove(socket);
                sockets.Remove(socket);
            }
            if (connection == null) return;
            // Handlers see the connection before it is disposed on the next line.
            OnClientDisconnect?.Invoke(connection);
            connection.Dispose();
        }

        public IObjectSocketConnection<TPacketType>[] GetActiveConnections()
        {
            // The array is built under the lock, so callers get a snapshot; entries with no
            // connection and closed connections are left out.
            lock (sockets) return sockets.Select(s => hash.Get(s)).Where(c => c != null && !c.IsClosed).ToArray();
        }

        public void SendObjectTo(IObjectSocketConnection<TPacketType> sockconn, TPacketType packet)
        {
            // Each send goes through the overridable AllowSendObject, which in this class always
            // returns true.
            if (AllowSendObject(sockconn, packet)) sockconn.Send(packet);
        }

        public void SendObjectTo(IObjectSocketConnection<TPacketType>[] sockconn, TPacketType packet)
        {
            foreach (var connection in sockconn) SendObjectTo(connection, packet);
        }

        public void SendObjectToAll(TPacketType packet)
        {
            // Sends to a snapshot, so connections added or removed during the loop do not change
            // whom this call reaches.
            SendObjectTo(GetActiveConnections(), packet);
        }

        public virtual bool AllowReceiveObject(IObjectSocketConnection<TPacketType> sockconn, object msg) { return true; }
        public virtual bool AllowSendObject(IObjectSocketConnection<TPacketType> sockconn, object msg) { return true; }

        public void CloseClientSocket(IObjectSocketConnection<TPacketType> sockconn)
        {
            ISocket socket;
            // A connection with no stored socket is ignored, and nothing is removed.
            lock (sockets) socket = hash.Get(sockconn);
            if (socket != null) server.RemoveSocket(socket);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Makes a second Dispose a no-op.
            if (isDisposed) return;
            isDisposed = true;
            if (disposing)
            {
                // Only on the disposing path: listening stops first, then the handlers are
                // detached so the server no longer calls back, and the server is disposed last.
                StopListening();
                server.OnSocketAccept -= server_OnSocketAccept;
                server.OnSocketRemoval -= server_OnSocketRemoval;
                server.Dispose();
            }
        }
    }
}
