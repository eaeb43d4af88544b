/*
 * Accepts packet connections, wraps each in a CT_ProtocolConnection with its own new serializer
 * instance, and forwards every received packet to a shared ObjectDispatcher whose typed callbacks
 * are registered here. While listening, a TaskTimer runs every 3 s. It pings connections that have
 * sent nothing for 3 s and disposes the sockets of connections that have received nothing for 10
 * s. The handler attached in EstablishConnection is detached again in server_OnSocketRemoval.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using ValneTia.IO.Sockets;
using ValneTia.IO.Sockets.ObjectSockets;
using DrabeLio.Core.ApplicationModels.PacketStructure;
using ValneTia.Logging;
using DrabeLio.Core.IO.MessageDispatcher;

namespace DrabeLio.Core.IO.ProtocolSockets
{
    public class CT_ProtocolListener : ObjectSocketListener<Packet>
    {
        private bool isDisposed = false; // To detect redundant calls
        /// <summary>
        /// Non-null only between StartListening and StopListening.
        /// </summary>
        private TaskTimer timer;
        protected ObjectDispatcher dispatcher;

        public CT_ProtocolListener(ISocketServer socket_server)
            : base(socket_server)
        {
            dispatcher = new ObjectDispatcher();
        }

        #region IDisposable Members
        protected override void Dispose(bool disposing)
        {
            if (!this.isDisposed)
            {
                if (disposing)
                {                    
                    dispatcher.Dispose();
                }

                base.Dispose(disposing);
            }

            isDisposed = true;
        }
        #endregion

        #region Listening Functions
        public override void StartListening(ISocketSerializer<Packet> socketSerializer, ValneTia.Networking.IPEndPoint endpoint)
        {            
            base.StartListening(socketSerializer, endpoint);

            // A repeated StartListening keeps the running timer instead of starting a second one.
            if (null == timer)
                timer = new TaskTimer(this.CheckConnectionsTimer, 3000);
        }

        public override void StopListening()
        {
            base.StopListening();

            if (null != timer)
            {
                timer.Dispose();
                timer = null;
            }
        }

        protected override IObjectSocketConnection<Packet> EstablishConnection(ISocket socket)
        {
            IObjectSocketConnection<Packet> connection = new CT_ProtocolConnection(socket);
            // Subscribed before Establish, which hands on bytes that arrived already; each
            // connection gets its own serializer, since CT_ProtocolV3 keeps a receive buffer.
            connection.MessageReceived += new MessageReceivedHandler<Packet>(connection_MessageReceived);
            // Activator.CreateInstance needs a public parameterless constructor on the
            // serializer's type and throws without one.
            connection.Establish((ISocketSerializer<Packet>)Activator.CreateInstance(this.socketSerializer.GetType()));
            return connection;
        }

        protected override void server_OnSocketAccept(ISocket socket)
        {
            base.server_OnSocketAccept(socket);
        }

        protected override void server_OnSocketRemoval(ISocket socket)
        {
            // The connection is looked up and unhooked before the base removal runs.
            IObjectSocketConnection<Packet> connection = this.hash.Get(socket);
            if (connection != null) connection.MessageReceived -= new MessageReceivedHandler<Packet>(connection_MessageReceived);
            base.server_OnSocketRemoval(socket);
        }
        #endregion

        #region Dispatch Functions
        public void RegisterObject<T>(OnReceiveMessageDel<T> callback)
        {
            dispatcher.RegisterObject(callback);
        }

        public void RegisterObject<T>(OnReceiveMessageDel<T> callback, bool callAsync)
        {
            dispatcher.RegisterObject(callback, callAsync);
        }

        /// <summary>
        /// The sender passed to the callbacks is the connection, not the listener.
        /// </summary>
        private void connection_MessageReceived(IObjectSocketConnection<Packet> connection, Packet packet)
        {
            dispatcher.DispatchObject(connection, packet);
        }
        #endregion

        /// <summary>
        /// Runs on the TaskTimer's thread. Connections to drop are collected first and their
        /// sockets are disposed only after the loop over the active connections ends.
        /// </summary>
        private void CheckConnectionsTimer()
        {
            // Check the weblink connection for ping timeout
            var remove_list = new List<ICT_ProtocolConnection>();
            var connections = GetActiveConnections();
            foreach (var connection in connections)
            {
                // Throws InvalidCastException for any connection that is not an
                // ICT_ProtocolConnection; every connection made by EstablishConnection is a
                // CT_ProtocolConnection.
                var protocolConnection = (ICT_ProtocolConnection)connection;
                // The thresholds are fixed here. Example: LastRx 12 s ago marks the connection for
                // removal; LastTx 4 s ago sends a ping, even to a connection already marked.
                if (DateTime.UtcNow.Subtract(connection.LastRx).TotalSeconds >= 10)
                {
                    remove_list.Add(protocolConnection);
                }

                if (DateTime.UtcNow.Subtract(connection.LastTx).TotalSeconds >= 3)
                {
                    // Send Ping
                    protocolConnection.SendPing();
                }
            }

            foreach (var connection in remove_list)
            {
                // Only the socket is disposed here, and a connection with no socket in the map is
                // skipped.
                var socket = this.hash.Get(connection);
                if (socket != null)
                {
                    socket.Dispose();
                }
            }
        }
    }
}
