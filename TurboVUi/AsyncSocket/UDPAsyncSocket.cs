/*
 * Wraps a UdpClient that is bound to an endpoint, optionally joined to multicast groups on every
 * local IPv4 address, and kept receiving through a chain of BeginReceive calls. The constructor
 * makes one bind attempt immediately, and a 5-second timer calls TryReconnect again, which
 * rebuilds the client whenever Connected is false. Any error in receive or send is logged and runs
 * CleanupSocket, which clears Connected so that the next timer tick binds again. connectTimerLock
 * serialises reconnect and cleanup, and received datagrams go to OnReceiveData together with the
 * sender's endpoint.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Collections.Generic;
using System.Timers;

namespace AsyncSocket
{
    /// <summary>
    /// As raised from ReceiveCallback, interfaceIP is always IPAddress.Any.
    /// </summary>
    public delegate void OnUDPAsyncSocketReceiveDataDel(UDPAsyncSocket asyncSocket, byte[] data, IPEndPoint remoteEndPoint, IPAddress interfaceIP);
    

    internal class SendDataTo
    {
        public byte[] Data { get; private set; }
        public EndPoint RemoteEndPoint { get; private set; }
        public SendDataTo(byte[] data, EndPoint ep)
        {
            this.Data = data;
            this.RemoteEndPoint = ep;
        }
    }

    public interface ISocketLogger
    {
        void Debug(string str);
        void Warning(string str);
        void Error(string str);
    }
    



    public class UDPAsyncSocket : IDisposable
    {
        public ISocketLogger Logger { get; set; }
        public event OnUDPAsyncSocketReceiveDataDel OnReceiveData;

        private Queue<SendDataTo> sendQueue = new Queue<SendDataTo>();
        private UdpClient udpClient = null;
        private IPEndPoint receiveEndPoint;
        private int bufferSize = 0;
		private IPAddress[] multicastAddresses = new IPAddress[0];
		private System.Timers.Timer reconnectTimer = new System.Timers.Timer();
		private object connectTimerLock = new object();

        public const int SIO_UDP_CONNRESET = -1744830452;

        /// <summary>
        /// With no bind endpoint, the socket is bound to a free port of its own.
        /// </summary>
        public UDPAsyncSocket() : this(null, 100000, false) { }
        public UDPAsyncSocket(int receivePort) : this(new IPEndPoint(IPAddress.Any, receivePort)) { }
        public UDPAsyncSocket(IPEndPoint bindEndPoint) : this(bindEndPoint, 65000, false) { }
        public UDPAsyncSocket(IPEndPoint bindEndPoint, int bufferSize, bool isBroadcast) : this(bindEndPoint, bufferSize, isBroadcast, new IPAddress[]{})
        {
        }

        public UDPAsyncSocket(IPEndPoint bindEndPoint, int bufferSize, bool isBroadcast, IPAddress[] multicastAddresses)
        {
            // A null array is rejected because SetMulticast enumerates it on every bind.
            if (multicastAddresses == null) throw new ArgumentNullException("multicastAddresses");
			Logger = new NullSocketLogger();
			
            this.IsBroadcastSocket = isBroadcast;
			this.receiveEndPoint = bindEndPoint;
            this.multicastAddresses = multicastAddresses;

			// The first bind is attempted synchronously, so a free endpoint is bound before the
			// constructor returns. A failure leaves Connected false for the timer to retry.
			reconnectTimer_Elapsed(null, null);
			reconnectTimer.Interval = 5000;
			reconnectTimer.Elapsed += reconnectTimer_Elapsed;
			reconnectTimer.Start();
        }
		
		public void TryConnect()
		{
			TryReconnect();
		}

        public UdpClient UdpClient
        {
            get { return udpClient; }
        }

        void reconnectTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
        	// Waits only 10 ms for the lock. If a reconnect or cleanup holds it, this tick is
        	// skipped rather than leaving timer threads queued up. TryReconnect re-enters the same
        	// lock, which Monitor allows.
        	bool lockSuccess = Monitor.TryEnter(connectTimerLock,TimeSpan.FromMilliseconds(10));
			if (lockSuccess)
			{
				try
				{
					TryReconnect();
				}
				catch {}
				finally
				{
					Monitor.Exit(connectTimerLock);
				}
			}
        }

        private void TryReconnect()
        {
			lock (connectTimerLock)
			{
				if (!Connected)
				{
					try { CleanupSocket(); }
					catch { }
						
					// This local shadows the field, which is only assigned inside Init.
					var udpClient = TryBind();
						
					if (udpClient != null)
					{
						try 
						{
							// Init calls CleanupSocket, which sets Connected to false, and then
							// sets Connected before it arms the first receive.
							Init(udpClient, bufferSize);
						}
						catch (Exception ex) 
						{
							// Leaves Connected false so the next timer tick rebuilds the client.
							Connected = false;
							Logger.Error("UDPAsyncSocket error initializing: " + this.receiveEndPoint?.ToString() + ",   " + ex?.ToString());
						}
					}
				}
			}
        }

        public bool Connected { get; private set; }
		public bool IsBroadcastSocket { get; private set; }
		
		
		public bool IsWindows()
		{
			return Environment.OSVersion.Platform==PlatformID.Win32S  ||  Environment.OSVersion.Platform==PlatformID.Win32Windows ||  Environment.OSVersion.Platform==PlatformID.Win32NT;
		}

        private UdpClient TryBind()
        {
            var udpClient = new UdpClient();
            var sock = udpClient.Client;
            if (IsBroadcastSocket)
            {
				sock.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, true);
            }
            // Asks the socket to report packet information with each datagram.
            sock.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.PacketInformation, true);
            if (IsWindows())
            {
                // Passing four zero bytes turns off connection-reset reporting on Windows. Without
                // it, an ICMP port-unreachable reply to an earlier send makes a later receive
                // fail, which here would run CleanupSocket.
                sock.IOControl(SIO_UDP_CONNRESET, new byte[4], null);
            }
            
            try
            {
				// A null endpoint, as from the parameterless constructor, binds to any free port,
				// since a receive needs a bound socket.
				sock.Bind(this.receiveEndPoint ?? new IPEndPoint(IPAddress.Any, 0));
                // A throw from SetMulticast is caught below just like a bind failure: the client
                // is closed and null is returned.
                SetMulticast(sock);
				Logger.Debug("UDPAsyncSocket Connecting: " + this.receiveEndPoint?.ToString());
                System.Console.WriteLine("UDPAsyncSocket Connecting: " + this.receiveEndPoint?.ToString());
                return (udpClient);
            }
            catch (Exception)
            {
                try { udpClient.Close(); }
                catch {}
                //bind error, (someone elses socket is bound to this), dont accept
            }
            return null;
        }
        
        private void SetMulticast(Socket sock)
        {
			// A TTL of 1 keeps outgoing multicast on the local subnet.
			sock.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastTimeToLive, 1);
			var ipHostInfo = Dns.GetHostEntry(Dns.GetHostName());
			// For example, a host with two IPv4 addresses and three multicast groups gets six
			// AddMembership calls. IPv6 addresses are skipped, and an empty group array leaves
			// only the TTL set.
			foreach (var ip in ipHostInfo.AddressList)
			{
				if (ip.AddressFamily == AddressFamily.InterNetwork)
				{
					foreach (IPAddress multicastAddress in multicastAddresses)
					{
						MulticastOption mcastoption = new MulticastOption(multicastAddress, ip);
						sock.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership, mcastoption);
					   
					}
				}           
			}
        }

        private void Init(UdpClient udpClient, int bufferSize)
        {
            // Closes any previous client and clears the queue before the new client is stored and
            // Connected is set to true.
            CleanupSocket();
            this.udpClient = udpClient;
            Connected = true;
            StartReceive();
        }

        ~UDPAsyncSocket()
        {
            this.Dispose();
        }
        public void Dispose()
        {
            GC.SuppressFinalize(this);
            this.Close();
        }

        public void Close()
        {
			// The handler is detached before the timer is disposed, so no further tick starts a
			// rebind after the cleanup that follows.
			reconnectTimer.Elapsed -= reconnectTimer_Elapsed;
			reconnectTimer.Dispose();
            CleanupSocket();
          
        }
        
        public void Test_CleanupSocket()
        {
            CleanupSocket();
        }

        private void CleanupSocket()
        {
			lock (connectTimerLock)
			{
				// Connected is cleared before the client is closed, so the receive completion
				// caused by closing it returns early in ReceiveCallback.
				this.Connected = false;
				try
				{
					var s = udpClient;
					if (s != null) s.Close();
				}
				catch { }
				
				lock (sendQueue) sendQueue.Clear();
			}
        }

        private void StartReceive()
        {
            udpClient.BeginReceive(ReceiveCallback, null);
        }

        private void ReceiveCallback(IAsyncResult ar)
        {
            if (!Connected) return;

                try
                {
					// Seeded with the local endpoint, then overwritten by EndReceive with the
					// sender's endpoint.
					IPEndPoint receiveEndPoint = (IPEndPoint)udpClient.Client.LocalEndPoint;
                    var data = udpClient.EndReceive(ar, ref receiveEndPoint);
                    
                    try
                    {
                        if (OnReceiveData != null) 
						{
							OnReceiveData(this, data, receiveEndPoint, IPAddress.Any);
						}
                    }
                    catch {}
                    
                    // The next receive is armed only after the handlers return, so datagrams are
                    // handled one at a time. Handler exceptions are swallowed above so that the
                    // chain continues.
                    StartReceive();
                    
                }
                catch (SocketException ex)
                {
                    // An error ends the receive chain. CleanupSocket then clears Connected, and
                    // the timer rebinds.
                    this.OnSocketError(ex.SocketErrorCode, 0);
                }
                catch (Exception ex)
                {
                    this.OnSocketException(ex);
                }
        }

        /// <summary>
        /// Sends synchronously with UdpClient.Send. When not connected, the data is dropped without
        /// any error.
        /// </summary>
        public void SendAsync(byte[] data, IPEndPoint remoteEndPoint)
        {
            if (Connected && udpClient != null)
            {
                    try
                    {
                        // send
                        udpClient.Send(data, data.Length, remoteEndPoint);
                    }
                    catch (SocketException ex)
                    {
                        this.OnSocketError(ex.SocketErrorCode, 0);
                    }
                    catch (Exception ex)
                    {
                        this.OnSocketException(ex);
                    }
            }
        }
		
		private void OnSocketException(Exception ex)
		{
			Logger.Error("Socket Exception: " + ex.Message);
			CleanupSocket();
		}

        private void OnSocketError(SocketError error, int bytesTransferred)
        {
			// The endpoint is printed with ?. because the parameterless constructor leaves it
			// null.
			string msg = "Socket returned Error: " + error.ToString() + ",  BytesTransferred = " + bytesTransferred.ToString() + ", Port=" + this.receiveEndPoint?.ToString();
			Logger.Error(msg);
			Console.WriteLine(msg);
			CleanupSocket();
		}

    }
}
