/*
 * Wraps a TCP socket so that receiving and sending each run through an AsyncSocketOp whose action
 * and completion events are wired to handlers here. Received bytes are appended to the caller's
 * ReceiveStream under a lock on that stream, and then OnReceiveData is raised. Outgoing bytes are
 * queued in sendBuffer and handed to the socket in chunks no larger than the send op's BufferSize.
 * A connect races the socket's completion against a timeout, and both of them call
 * BeginConnectCallback. Close tears everything down once and raises OnClose only if the socket had
 * been recorded as connected.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace AsyncSocket
{
    public delegate void OnAsyncOpActionCompleteDel(SocketAsyncEventArgs eventArgs);
    /// <summary>
    /// The handlers in this class set willRaiseEvent to the result of the socket's ReceiveAsync or
    /// SendAsync, and set the performed flag to true only when they actually issue such a call.
    /// </summary>
    public delegate void OnAsyncOpActionDel(SocketAsyncEventArgs eventArgs, ref bool willRaiseEvent, ref bool opWasPerformed);
    public delegate void OnAsyncSocketEventDel(TCPAsyncSocket asyncSocket);

    public partial class TCPAsyncSocket : IDisposable
    {
        public Socket Socket { get; private set; }
        public Stream ReceiveStream { get; private set; }

        public event OnAsyncSocketEventDel OnConnectAttempt;
        public event OnAsyncSocketEventDel OnReceiveData;
        public event Action<TCPAsyncSocket, string> OnClose;
        private AsyncSocketOp recvAsyncOp = new AsyncSocketOp(10000);
        private AsyncSocketOp sendAsyncOp = new AsyncSocketOp(10000);
        private LinkedListStream sendBuffer = new LinkedListStream();
        /// <summary>
        /// Recorded at Init and in the connect callback. Close raises OnClose only while this is
        /// true, so an attempt that never connected closes without OnClose.
        /// </summary>
        private bool lastConnectState = false;
        private DelayedCallback connectCallback = null;
        private bool isWaitingForConnectCallback = false;
		/// <summary>
		/// Set by the first Close. It also makes Connected report false from that moment, before
		/// the socket is actually shut down.
		/// </summary>
		private bool isClosing = false;


        public TCPAsyncSocket(int bufferSize, Stream receiveStream)
        {
            Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            Init(socket, bufferSize, receiveStream);
        }

        public TCPAsyncSocket(Socket socket, int bufferSize, Stream receiveStream)
        {
            Init(socket, bufferSize, receiveStream);
        }

        private void Init(Socket socket, int bufferSize, Stream receiveStream)
        {
            Socket = socket;
            ReceiveStream = receiveStream;

            // An accepted socket passed in already connected counts as connected from the start,
            // so its later Close raises OnClose.
            lastConnectState = Connected;

            recvAsyncOp.OnAsyncOpAction += recvAsyncOp_OnAsyncOpAction;
            recvAsyncOp.OnAsyncOpActionComplete += recvAsyncOp_OnAsyncOpActionComplete;
            sendAsyncOp.OnAsyncOpAction += sendAsyncOp_OnAsyncOpAction;

            recvAsyncOp.DebugStr = "Recv";
            sendAsyncOp.DebugStr = "Tran";

            // A socket that is not yet connected starts receiving from BeginConnectCallback
            // instead.
            if (Socket.Connected)
            {
                recvAsyncOp.Start();
            }
        }


        /// <summary>
        /// Running count of bytes received, added to by the receive completion handler.
        /// </summary>
        private int total=0;

        ~TCPAsyncSocket()
        {
            try
            {
                Dispose();
            }
            catch { }
        }

        public void Dispose()
        {
            // Suppressing first means an explicit Dispose stops the finalizer from running Close a
            // second time.
            GC.SuppressFinalize(this);
            Close("TCPAsyncSocket.Dispose()");
        }

        public void ConnectAsync(IPAddress ip, int port, TimeSpan timeout)
        {
            try
            {
                lock (this)
                {
                    // The flag is set before BeginConnect, so even a fast completion finds it true
                    // and is handled.
                    isWaitingForConnectCallback = true;
                    Socket.BeginConnect(ip, port, BeginConnectCallback, null);
                    // The same callback is scheduled to fire after the timeout. Whichever arrives
                    // first clears the flag, and the later one returns at once. If the timer wins,
                    // Connected is still false, so the callback closes the socket.
                    connectCallback = DelayedCallback.Invoke(timeout, BeginConnectCallback, new object[1]);
                }
            }
            catch (Exception) { Close("TCPAsyncSocket.ConnectAsync() failed"); }
        }

        private void BeginConnectCallback(IAsyncResult res)
        {
            //call stop so callback event is removed from timer
            lock (this)
            {
                if (!isWaitingForConnectCallback) return;
                isWaitingForConnectCallback = false;
                // When the connect completion arrives first, this stops the pending timeout.
                if(connectCallback != null) connectCallback.Stop();
                lastConnectState = Connected;
            }

			if (Connected)
			{
				recvAsyncOp.Start();
			}
			// Exceptions thrown by subscribers are swallowed so that the close check below still
			// runs.
			try { if (OnConnectAttempt != null) OnConnectAttempt(this); }
			catch { }

			//close if not connected
			if (!Connected) Close("TCPAsyncSocket.BeginConnectCallback() failed");
        }

        public bool Connected
        {
            get { return Socket.Connected && !isClosing; }
        }

        public void Close(string closeReason)
        {
			lock (this)
			{
				// Every call after the first returns here, so teardown and OnClose happen at most
				// once.
				if (isClosing)
					return;
				isClosing = true;
			}

			// All three steps share one try, so if Shutdown throws, Disconnect and Close are
			// skipped; Socket.Dispose further down still runs.
			try { Socket.Shutdown(SocketShutdown.Both); Socket.Disconnect(false); Socket.Close(); } catch (Exception) { }
			sendBuffer.Clear();
			// Reads up to ReceiveStream.Length bytes from the stream into a local array that is
			// then dropped.
			var nbuf = new byte[ReceiveStream.Length];
			ReceiveStream.Read(nbuf, 0, nbuf.Length);

            recvAsyncOp.OnAsyncOpAction -= recvAsyncOp_OnAsyncOpAction;
            recvAsyncOp.OnAsyncOpActionComplete -= recvAsyncOp_OnAsyncOpActionComplete;
            sendAsyncOp.OnAsyncOpAction -= sendAsyncOp_OnAsyncOpAction;
            try { recvAsyncOp.Dispose(); }
            catch { }
            try { sendAsyncOp.Dispose(); }
            catch { }

            try { Socket.Dispose(); }
            catch { }

            // For example, a connect that times out leaves this false, so OnClose is not raised. A
            // server watching OnClose would then only notice the closed socket through its own
            // Connected checks.
            if (lastConnectState)
            {
                lastConnectState = false;
                if (OnClose != null)
                {
                    try { OnClose(this, closeReason); }
                    catch { }
                }
            }

            // Subscribers are cleared after OnClose has run, so no further callbacks reach them.
            OnConnectAttempt = null;
            OnReceiveData = null;
            OnClose = null;
        }


        private void recvAsyncOp_OnAsyncOpAction(SocketAsyncEventArgs eventArgs, ref bool willRaiseEvent, ref bool wasOpPerformed)
        {
            try
            {
                // By SocketAsyncEventArgs rules, true means the result arrives later through the
                // event, and false means the receive already completed synchronously.
                willRaiseEvent = Socket.ReceiveAsync(eventArgs);
                wasOpPerformed = true;
            }
            catch (Exception) { Close("TCPAsyncSocket recv failed"); }

        }

        private void recvAsyncOp_OnAsyncOpActionComplete(SocketAsyncEventArgs eventArgs)
        {
            if (eventArgs.SocketError == SocketError.Success)
            {
                // A successful receive of zero bytes is how TCP reports that the remote end shut
                // down gracefully.
                if (eventArgs.BytesTransferred > 0)
                {
                    total += eventArgs.BytesTransferred;
                    // Readers of ReceiveStream should lock on the same stream object to avoid
                    // racing with this write.
                    lock (ReceiveStream) ReceiveStream.Write(eventArgs.Buffer, eventArgs.Offset, eventArgs.BytesTransferred);

                    try
                    {
                        if (OnReceiveData != null) OnReceiveData(this);
                    }
                    catch (Exception) { }
                }
                else
                {
                    Close("TCPAsyncSocket closed at remote end");
                }
            }
            else
            {
                Close("TCPAsyncSocket Recv failed: " + eventArgs.SocketError.ToString());
            }
        }


        public void SendAsync(byte[] data)
        {
            // When not connected, the data is dropped without any error.
            if (Connected)
            {
                lock (sendBuffer)
                {
                    sendBuffer.Write(data);
                }
                sendAsyncOp.Start();
            }
        }

        private void sendAsyncOp_OnAsyncOpAction(SocketAsyncEventArgs eventArgs, ref bool willRaiseEvent, ref bool wasOpPerformed)
        {
            try
            {
                byte[] data = GetNextDataToSend();
                // When sendBuffer is empty, nothing is sent and both ref flags are left as they
                // were passed in.
                if (data != null && data.Length > 0)
                {
                    // The chunk is capped at sendAsyncOp.BufferSize, so this copy relies on
                    // eventArgs.Buffer holding at least that many bytes.
                    Buffer.BlockCopy(data, 0, eventArgs.Buffer, 0, data.Length);
                    eventArgs.SetBuffer(0, data.Length);

                    willRaiseEvent = Socket.SendAsync(eventArgs);
                    wasOpPerformed = true;
                }
            }
            catch (Exception) { Close("TCPAsyncSocket send failed"); }
        }

        private byte[] GetNextDataToSend()
        {
            lock (sendBuffer)
            {
                // For example, with 25000 bytes queued and a BufferSize of 10000, this takes 10000
                // bytes and leaves 15000 for later actions. With nothing queued, it returns an
                // empty array.
                byte[] buffer = new byte[Math.Min(sendBuffer.Length, sendAsyncOp.BufferSize)];
                sendBuffer.Read(buffer);
                return buffer;
            }
        }

    }
}
