/*
 * Exposes a TCPAsyncSocket through ISocket with explicit members that forward to its own connect,
 * close and send methods. The interface events live in private delegates. The first subscription
 * to any of them hooks the socket's native events once, and those hooks then forward each event
 * with this socket as the sender.
 */
using System;
using System.Net;
using ValneTia.IO.Sockets;

namespace AsyncSocket
{
    /// <summary>
    /// The ISocket the protocol classes use. A TCPAsyncSocket connects once: after Close it cannot
    /// connect again, so whoever reconnects makes a new one.
    /// </summary>
    public partial class TCPAsyncSocket : ISocket
    {
        private ValneTia.IO.Sockets.OnAsyncSocketEventDel connectionAttempted, dataReceived, closed;
        private bool isSocketEventsHooked;

        event ValneTia.IO.Sockets.OnAsyncSocketEventDel ISocket.ConnectionAttempted
        {
            add { HookSocketEvents(); connectionAttempted += value; }
            remove { connectionAttempted -= value; }
        }

        event ValneTia.IO.Sockets.OnAsyncSocketEventDel ISocket.DataReceived
        {
            add { HookSocketEvents(); dataReceived += value; }
            remove { dataReceived -= value; }
        }

        event ValneTia.IO.Sockets.OnAsyncSocketEventDel ISocket.Closed
        {
            add { HookSocketEvents(); closed += value; }
            remove { closed -= value; }
        }

        private void HookSocketEvents()
        {
            lock (this)
            {
                // Every add calls this method; the flag, checked under the lock, keeps the
                // forwarders from being attached twice, which would raise each event twice.
                if (isSocketEventsHooked) return;
                isSocketEventsHooked = true;
                OnConnectAttempt += socket => connectionAttempted?.Invoke(this);
                OnReceiveData += socket => dataReceived?.Invoke(this);
                OnClose += (socket, reason) => closed?.Invoke(this);
            }
        }

        ValneTia.Networking.IPEndPoint ISocket.RemoteEndPoint
        {
            get
            {
                try
                {
                    // Any exception here, as for a socket that is not connected, makes the
                    // property return null.
                    var remote = (System.Net.IPEndPoint)Socket.RemoteEndPoint;
                    return new ValneTia.Networking.IPEndPoint(remote.Address.ToString(), remote.Port);
                }
                catch (Exception) { return null; }
            }
        }

        void ISocket.Connect(ValneTia.Networking.IPEndPoint ip, TimeSpan timeout)
        {
            // IPAddress.Parse takes only a literal address; a host name throws FormatException
            // here.
            ConnectAsync(IPAddress.Parse(ip.Address), ip.Port, timeout);
        }

        void ISocket.Close()
        {
            Close("ISocket.Close()");
        }

        void ISocket.Send(byte[] data)
        {
            SendAsync(data);
        }
    }
}
