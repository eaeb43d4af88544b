using System;
using System.Net.Sockets;
using System.Threading;

namespace AsyncSocket
{
    /// <summary>
    /// One reusable SocketAsyncEventArgs with a buffer of BufferSize bytes, pumped in a loop: Start
    /// raises OnAsyncOpAction; an operation that completes later raises OnAsyncOpActionComplete from
    /// Completed, one that completed at once raises it inline, and the loop goes on. When the action
    /// performs nothing (an empty send queue) the op goes idle until the next Start. A Start during a
    /// run is not lost and does not start a second run.
    /// </summary>
    public class AsyncSocketOp : IDisposable
    {
        public event OnAsyncOpActionDel OnAsyncOpAction;
        public event OnAsyncOpActionCompleteDel OnAsyncOpActionComplete;

        public string DebugStr { get; set; }
        public int BufferSize { get; private set; }

        private readonly SocketAsyncEventArgs eventArgs = new SocketAsyncEventArgs();
        private int running;
        private int startRequested;
        private volatile bool isDisposed;

        public AsyncSocketOp(int bufferSize)
        {
            BufferSize = bufferSize;
            eventArgs.SetBuffer(new byte[bufferSize], 0, bufferSize);
            eventArgs.Completed += (sender, args) => { RaiseComplete(); Pump(); };
        }

        public void Start()
        {
            if (isDisposed) return;
            Interlocked.Exchange(ref startRequested, 1);
            if (Interlocked.CompareExchange(ref running, 1, 0) == 0) Pump();
        }

        private void Pump()
        {
            while (!isDisposed)
            {
                Interlocked.Exchange(ref startRequested, 0);
                bool willRaiseEvent = false, wasOpPerformed = false;
                OnAsyncOpAction?.Invoke(eventArgs, ref willRaiseEvent, ref wasOpPerformed);
                if (!wasOpPerformed)
                {
                    Interlocked.Exchange(ref running, 0);
                    // A Start that came while this run was ending takes the op again.
                    if (Volatile.Read(ref startRequested) == 1 && Interlocked.CompareExchange(ref running, 1, 0) == 0) continue;
                    return;
                }
                if (willRaiseEvent) return;
                RaiseComplete();
            }
        }

        private void RaiseComplete()
        {
            if (!isDisposed) OnAsyncOpActionComplete?.Invoke(eventArgs);
        }

        public void Dispose()
        {
            isDisposed = true;
            eventArgs.Dispose();
        }
    }

    /// <summary>
    /// Calls the callback once after the delay, with the first of args as its IAsyncResult, unless
    /// Stop comes first.
    /// </summary>
    public class DelayedCallback
    {
        private Timer timer;
        private AsyncCallback callback;

        public static DelayedCallback Invoke(TimeSpan delay, AsyncCallback callback, object[] args)
        {
            var delayed = new DelayedCallback { callback = callback };
            delayed.timer = new Timer(state =>
            {
                AsyncCallback pending = Interlocked.Exchange(ref delayed.callback, null);
                delayed.Stop();
                pending?.Invoke(args != null && args.Length > 0 ? args[0] as IAsyncResult : null);
            }, null, delay, Timeout.InfiniteTimeSpan);
            return delayed;
        }

        public void Stop()
        {
            Interlocked.Exchange(ref callback, null);
            Interlocked.Exchange(ref timer, null)?.Dispose();
        }
    }

    /// <summary>
    /// The logger a UDPAsyncSocket has until one is set: it drops every line.
    /// </summary>
    public class NullSocketLogger : ISocketLogger
    {
        public void Debug(string str) { }
        public void Warning(string str) { }
        public void Error(string str) { }
    }
}
