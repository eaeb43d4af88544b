/*
 * Sits between one ISocket and one serializer. Bytes the socket reports are drained, decoded into
 * packets and raised one by one through OnPacketReceived, while Send encodes a packet and writes
 * it. receiveLock guards the serializer, so decoding, Connect and the close handler never use it
 * at the same time. The serializer is cleared before each connect, after a decode failure and when
 * the socket closes, so no leftover bytes from one link are read with the next.
 */
using System;
using System.IO;
using ValneTia.Logging;
using ValneTia.Networking;

namespace ValneTia.IO.Sockets.ObjectSockets
{
    /// <summary>
    /// Turns the bytes of one ISocket into packets and back with one serializer, which is reused
    /// (and cleared) across reconnects.
    /// </summary>
    public class ObjectSocketClient<TPacketType> : IObjectSocketClient<TPacketType>, IDisposable
    {
        public event OnSocketConnectDel<TPacketType> OnConnectAttempt;
        public event OnSocketDisconnectDel<TPacketType> OnDisconnect;
        public event PacketReceivedHandler<TPacketType> OnPacketReceived;

        private readonly object receiveLock = new object();
        private bool isDisposed;

        public ObjectSocketClient(ISocket socket, ISocketSerializer<TPacketType> serializer)
        {
            Socket = socket;
            Serializer = serializer;
            Socket.ConnectionAttempted += Socket_ConnectionAttempted;
            Socket.DataReceived += Socket_DataReceived;
            Socket.Closed += Socket_Closed;
        }

        public ISocket Socket { get; private set; }
        public ISocketSerializer<TPacketType> Serializer { get; private set; }
        public bool Connected { get { return Socket.Connected; } }

        public virtual void Connect(IPEndPoint host, TimeSpan timeout)
        {
            lock (receiveLock) Serializer.Clear();
            Socket.Connect(host, timeout);
        }

        public virtual void Disconnect()
        {
            Socket.Close();
        }

        /// <summary>
        /// Throws IOException("Socket closed.") when not connected; callers match that text.
        /// </summary>
        public virtual void Send(TPacketType packet)
        {
            if (!Socket.Connected) throw new IOException("Socket closed.");
            Socket.Send(Serializer.Serialize(packet));
        }

        private void Socket_ConnectionAttempted(ISocket socket)
        {
            OnConnectAttempt?.Invoke(this);
        }

        private void Socket_DataReceived(ISocket socket)
        {
            // Handlers run while the lock is held. A Connect or close on another thread therefore
            // waits until the whole batch has been delivered, and batches are raised in order.
            lock (receiveLock)
            {
                TPacketType[] packets;
                try
                {
                    packets = Serializer.Deserialize(ObjectSocketConnection<TPacketType>.ReadBuffered(socket));
                }
                catch (Exception ex)
                {
                    // A batch that cannot be decoded ends the link: none of its packets are
                    // raised, the serializer is reset and the socket is closed.
                    Logger.Exception(ex);
                    Serializer.Clear();
                    socket.Close();
                    return;
                }
                foreach (TPacketType packet in packets)
                {
                    // A throwing handler is logged, and the remaining packets are still raised.
                    try { OnPacketReceived?.Invoke(this, packet); }
                    catch (Exception ex) { Logger.Exception(ex); }
                }
            }
        }

        private void Socket_Closed(ISocket socket)
        {
            lock (receiveLock) Serializer.Clear();
            // OnDisconnect is raised after the lock is released.
            OnDisconnect?.Invoke(this);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (isDisposed) return;
            isDisposed = true;
            if (disposing)
            {
                Socket.ConnectionAttempted -= Socket_ConnectionAttempted;
                Socket.DataReceived -= Socket_DataReceived;
                Socket.Closed -= Socket_Closed;
                Socket.Dispose();
            }
        }
    }
}
