using System;
using System.IO;
using AsyncSocket;
using ValneTia.IO.Sockets;

namespace ValneTia.Android
{
    /// <summary>
    /// The app's connection to the gateway: a TCPAsyncSocket per connect, so the one socket the
    /// client keeps can connect again after a close. Events of a replaced connection are dropped.
    /// </summary>
    public class DroidSocket : ISocket
    {
        public event ValneTia.IO.Sockets.OnAsyncSocketEventDel ConnectionAttempted;
        public event ValneTia.IO.Sockets.OnAsyncSocketEventDel DataReceived;
        public event ValneTia.IO.Sockets.OnAsyncSocketEventDel Closed;

        private readonly object sync = new object();
        private TCPAsyncSocket socket;

        public ValneTia.Networking.IPEndPoint RemoteEndPoint { get { return ((ISocket)socket)?.RemoteEndPoint; } }
        public Stream ReceiveStream { get { return socket?.ReceiveStream ?? Stream.Null; } }
        public bool Connected { get { return socket != null && socket.Connected; } }

        public void Connect(ValneTia.Networking.IPEndPoint ip, TimeSpan timeout)
        {
            TCPAsyncSocket old, fresh = new TCPAsyncSocket(10000, new LinkedListStream());
            lock (sync)
            {
                old = socket;
                socket = fresh;
            }
            old?.Close("DroidSocket.Connect()");
            fresh.OnConnectAttempt += s => { if (s == socket) ConnectionAttempted?.Invoke(this); };
            fresh.OnReceiveData += s => { if (s == socket) DataReceived?.Invoke(this); };
            fresh.OnClose += (s, reason) => { if (s == socket) Closed?.Invoke(this); };
            ((ISocket)fresh).Connect(ip, timeout);
        }

        public void Close()
        {
            socket?.Close("DroidSocket.Close()");
        }

        public void Send(byte[] data)
        {
            socket?.SendAsync(data);
        }

        public void Dispose()
        {
            Close();
        }
    }

    /// <summary>
    /// Hardware keys of the device as a PTT button: the configured key's id, chosen in the
    /// hardware PTT dialog.
    /// </summary>
    public class DroidAltPttSources : IAltPttSources
    {
        public bool SupportsHardwarePttButton { get { return true; } }
        public bool InHardwarePttConfig { get; set; }
        public int HardwarePttButtonId { get; set; }
        public string HardwarePttButtonName { get { return ((global::Android.Views.Keycode)HardwarePttButtonId).ToString(); } }
    }
}
