/*
 * Serves one accepted ISocket. After Establish hands it a serializer, every batch of received
 * bytes is decoded and each packet is raised through MessageReceived, and Send encodes packets
 * back out. LastRx and LastTx record the last traffic each way, starting from construction and
 * reset by Establish. Establish must come before Send, since Send encodes with the serializer that
 * Establish sets.
 */
using System;
using System.IO;
using ValneTia.Logging;
using ValneTia.Networking;

namespace ValneTia.IO.Sockets.ObjectSockets
{
    /// <summary>
    /// The server's side of one accepted ISocket: packets in through MessageReceived, packets out
    /// through Send, with the times of the last traffic each way.
    /// </summary>
    public class ObjectSocketConnection<TPacketType> : IObjectSocketConnection<TPacketType>
    {
        public event MessageReceivedHandler<TPacketType> MessageReceived;

        private readonly object receiveLock = new object();
        private bool isEstablished;
        private bool isDisposed;

        public ObjectSocketConnection(ISocket socket)
        {
            Socket = socket;
            LastRx = LastTx = DateTime.UtcNow;
        }

        public ISocket Socket { get; private set; }
        public DateTime LastRx { get; private set; }
        public DateTime LastTx { get; private set; }
        public bool IsClosed { get { return isDisposed || !Socket.Connected; } }
        protected ISocketSerializer<TPacketType> SocketSerializer { get; private set; }

        /// <summary>
        /// Takes every byte buffered in the socket's receive stream.
        /// </summary>
        internal static byte[] ReadBuffered(ISocket socket)
        {
            Stream stream = socket.ReceiveStream;
            // The lock is on the stream object itself, so other code that locks the same stream
            // cannot change it between reading its Length and reading the bytes.
            lock (stream)
            {
                byte[] data = new byte[stream.Length];
                // Read may return fewer bytes than Length promised, and the array is then cut to
                // what was read: with a Length of 100 and 60 bytes read, 60 bytes are returned. An
                // empty stream gives an empty array without calling Read.
                int read = data.Length == 0 ? 0 : stream.Read(data, 0, data.Length);
                if (read != data.Length) Array.Resize(ref data, read);
                return data;
            }
        }

        /// <summary>
        /// Starts reading with the serializer; bytes that came before this call are read at once.
        /// </summary>
        public virtual void Establish(ISocketSerializer<TPacketType> socketSerializer)
        {
            lock (receiveLock)
            {
                SocketSerializer = socketSerializer;
                SocketSerializer.Clear();
                LastRx = LastTx = DateTime.UtcNow;
                // The guard keeps repeated Establish calls, such as one per Connect, from
                // attaching the handler twice and raising every packet twice.
                if (!isEstablished)
                {
                    isEstablished = true;
                    Socket.DataReceived += Socket_DataReceived;
                }
            }
            // Draining after the handler is attached picks up bytes that arrived before it; the
            // drain runs outside the lock and takes the lock again itself.
            Socket_DataReceived(Socket);
        }

        public virtual void Connect(ISocketSerializer<TPacketType> socketSerializer, IPEndPoint host, TimeSpan timeout)
        {
            // Establishing first means the handler is attached before the connection can deliver
            // data.
            Establish(socketSerializer);
            Socket.Connect(host, timeout);
        }

        public virtual void Disconnect()
        {
            Socket.Close();
        }

        /// <summary>
        /// Throws IOException("Socket closed.") when the link is closed.
        /// </summary>
        public void Send(TPacketType packet)
        {
            if (!Socket.Connected) throw new IOException("Socket closed.");
            Socket.Send(SocketSerializer.Serialize(packet));
            // LastTx moves only after Send returns without throwing.
            LastTx = DateTime.UtcNow;
        }

        private void Socket_DataReceived(ISocket socket)
        {
            lock (receiveLock)
            {
                TPacketType[] packets;
                try
                {
                    byte[] data = ReadBuffered(socket);
                    // An empty read returns early, so a call with nothing buffered, such as the
                    // drain in Establish, does not move LastRx.
                    if (data.Length == 0) return;
                    // LastRx moves before decoding, so bytes that fail to decode still count as
                    // received.
                    LastRx = DateTime.UtcNow;
                    packets = SocketSerializer.Deserialize(data);
                }
                catch (Exception ex)
                {
                    Logger.Exception(ex);
                    socket.Close();
                    return;
                }
                foreach (TPacketType packet in packets)
                {
                    try { MessageReceived?.Invoke(this, packet); }
                    catch (Exception ex) { Logger.Exception(ex); }
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (isDisposed) return;
            // isDisposed also makes IsClosed true; a second Dispose does nothing.
            isDisposed = true;
            if (disposing)
            {
                Socket.DataReceived -= Socket_DataReceived;
                Socket.Dispose();
            }
        }
    }
}
