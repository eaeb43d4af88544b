/*
 * Listens on a TCP address and port and wraps each accepted socket in a TCPAsyncSocket with its
 * own LinkedListStream, kept in connectedSockets. Accepting is a chain: each AcceptSocketCallback
 * calls AcceptSocket again in its finally block. A 5-second timer restarts that chain when
 * isAcceptingFlag is false and sweeps out clients whose Connected is false. Clients leave the list
 * through RemoveSocket, reached from a client's OnClose or from the sweep. Only the call that
 * actually removes a client closes it and raises OnSocketRemoval.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Timers;

namespace AsyncSocket
{
	public delegate void OnSocketAcceptDel(TCPAsyncSocket socket);
	public delegate void OnSocketRemovalDel(TCPAsyncSocket socket, string closeReason);
	
	public partial class TCPAsyncSocketServer : IDisposable
	{
		public event OnSocketAcceptDel OnSocketAccept;
		public event OnSocketRemovalDel OnSocketRemoval;
		
		private List<TCPAsyncSocket> connectedSockets = new List<TCPAsyncSocket>();
		private System.Timers.Timer timer = new System.Timers.Timer();
		
		private TcpListener listener;
		/// <summary>
		/// Set true before each BeginAcceptSocket and set false only when that call throws, which
		/// is the case the timer retries.
		/// </summary>
		private bool isAcceptingFlag = false;
		private bool isDisposed	= false;
		
		public TCPAsyncSocketServer(IPAddress address, int port)
		{
			// Listening starts inside the constructor, so a failure in listener.Start throws out
			// of the constructor.
			Listen(address, port);
		}

		private void Listen(IPAddress address, int port)
		{
			Console.WriteLine("TCPAsyncSocketServer Started on " + address?.ToString() + ":" + port.ToString());
			listener = new TcpListener(address, port);
			listener.Start();
			
			timer.Interval = 5000;
			timer.Elapsed += timer_Elapsed;
			timer.Start();
			AcceptSocket();
		}
		
		~TCPAsyncSocketServer()
		{
			Dispose();
		}
		
		public void Dispose()
		{
			isDisposed = true;
			GC.SuppressFinalize(this);
			// Closing the listener's socket ends the pending accept. Its callback then returns
			// early, because isDisposed was already set above.
			listener?.Server.Close(); //stop accepting from this port
			timer.Dispose();
			lock (connectedSockets)
			{
				var clients = connectedSockets.ToArray();
				foreach (var s in clients)
				{
					// A client's Dispose can raise OnClose, which reaches RemoveSocket on this
					// same thread. The lock is re-entrant, and the loop walks a copied array, so
					// removing clients from the list here is fine.
					try {s.Dispose();} catch {}
				}
				connectedSockets.Clear();
			}
		}
		
		public TCPAsyncSocket[] GetAllClients()
		{
			lock (connectedSockets)
			{
				return connectedSockets.ToArray();
			}
		}
		
		private void AcceptSocket()
		{
			if (isDisposed)
				return;
			try
			{
				isAcceptingFlag = true;
				listener.BeginAcceptSocket(AcceptSocketCallback, listener);
			}
			catch (Exception ex) 
			{
				isAcceptingFlag = false;
				Console.WriteLine("ERROR AcceptSocket()");
				Console.WriteLine(ex);
			}
		}
		
		private void AcceptSocketCallback(IAsyncResult ar)
		{
			if (isDisposed)
				return;
			// The listener arrives as the async state passed to BeginAcceptSocket.
			TcpListener _listener = (TcpListener)ar.AsyncState;
			try
			{
				try
				{
					//get and handle connection
					Socket acceptedSocket = _listener.EndAcceptSocket(ar);
					AcceptSocketSuccess(acceptedSocket);
				}
				catch (Exception ex) 
				{
					Console.WriteLine("ERROR AcceptSocketCallback()");
					Console.WriteLine(ex);
				}
			}
			finally
			{
				//start to accept again
				AcceptSocket();
			}
		}
		
		private void AcceptSocketSuccess(Socket acceptedSocket)
		{
			// OnClose is hooked before the client is listed and announced, so a close during
			// OnSocketAccept still removes it.
			var asyncSocket = new TCPAsyncSocket(acceptedSocket, 10000, new LinkedListStream());
			asyncSocket.OnClose += asyncSocket_OnClose;
			lock (connectedSockets) connectedSockets.Add(asyncSocket);

			try
			{
				if (OnSocketAccept != null) OnSocketAccept(asyncSocket);
			}
			catch (Exception ex) 
			{
				Console.WriteLine("ERROR AcceptSocketSuccess()");
				Console.WriteLine(ex);
			}
		}

		void timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			try { RemoveDisconnectedSockets(); }
			catch { }
			
			if (!isAcceptingFlag)
			{
				AcceptSocket();
			}
		}
		
		void asyncSocket_OnClose(TCPAsyncSocket asyncSocket, string closeReason)
		{
			RemoveSocket(asyncSocket, closeReason);
		}
		
		private void RemoveDisconnectedSockets()
		{
			TCPAsyncSocket[] clients;
			lock (connectedSockets) clients = connectedSockets.ToArray();
			foreach (var s in clients)
			{
				// This catches clients that closed without raising OnClose, for example after
				// Close was called while lastConnectState was false.
				if (!s.Connected)
				{
					RemoveSocket(s, "TCPAsyncSocketServer.RemoveDisconnectedSockets()");
				}
			}
		}
		/// <summary>
		/// forcefull removes socket, closes and removes refs
		/// </summary>
		public void RemoveSocket(TCPAsyncSocket socket, string closeReason)
		{
			bool didRemove = false;
			lock (connectedSockets) 
			{
				// The check and removal happen under the lock, so when OnClose and the sweep race,
				// only one of them sees didRemove as true.
				if (connectedSockets.Contains(socket))
				{
					connectedSockets.Remove(socket);
					didRemove = true;
				}
			}
			
			if (didRemove)
			{
				// When this is reached from the client's own OnClose, Close returns at once
				// because the client is already closing.
				socket.Close(closeReason);
				try
				{
					if (OnSocketRemoval != null) OnSocketRemoval(socket, closeReason);
				}
				catch {}
			}
		}
	}
}
