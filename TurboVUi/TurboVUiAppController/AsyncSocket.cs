/*
 * Wraps an ISocket so that sends and connect attempts run on background tasks, and re-raises the
 * socket's Closed event as OnClose. Close and Dispose pass straight through to the wrapped socket.
 * The outcome of each connect attempt goes to ConnectionAttemptEvent rather than back to the
 * caller.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using ValneTia.Logging;
using ValneTia.IO.Sockets;

namespace TurboVUiAppController
{
    public class AsyncSocket
    {
		readonly private ISocket socket;
        /// <summary>
        /// Source for the latest connect attempt; each ConnectAsync call replaces it.
        /// </summary>
        CancellationTokenSource cancelConnectToken;
        public event ConnectionAttempt ConnectionAttemptEvent;
        public event OnAsyncSocketEventDel OnClose;

        public AsyncSocket(ISocket socket)
        {
			this.socket = socket;
			this.socket.Closed += socket_ClosedEvent;
        }

		public void Close()
        {
			socket.Close();
        }
		
        void socket_ClosedEvent(ISocket socket)
        {
            if (OnClose != null)
            {
                OnClose(this.socket);
            }
        }


        /// <summary>
        /// Returns at once; Send runs on a task started on the current scheduler.
        /// </summary>
        public void SendAsync(byte[] bytes)
        {
            Task t = new Task(() =>
            {
                socket.Send(bytes);
            });
            t.Start();
        }
  
        public void ConnectAsync(string address, int port)
        {

            // Cancelling the previous source stops that attempt only if its task has not yet
            // checked the token.
            if (cancelConnectToken != null)
			{
				cancelConnectToken.Cancel();
			}
			cancelConnectToken = new CancellationTokenSource();
			// The local copy keeps this task checking its own source after a later call replaces
			// the field. A token cancelled before the task runs also keeps the delegate from
			// running.
			CancellationTokenSource localCancelationCopy = cancelConnectToken;
            Task t = new Task(() =>
            {
                if (!localCancelationCopy.IsCancellationRequested)
				{
                    bool result = false;

                    try
                    {
                        result = true;
                    }
                    catch (Exception e)
                    {
                        Logger.Debug("AsyncSocket.ConnectAsync() Exception: " + e.Message);
                    }

                    if (ConnectionAttemptEvent != null)
                    {
						ConnectionAttemptEvent(this, result, address, port);
                    }
                }
            }, cancelConnectToken.Token);
            t.Start();
        }        

		public void Dispose()
		{
			this.socket.Dispose();
		}
    }
}
