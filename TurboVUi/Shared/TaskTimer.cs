/*
 * Runs a delegate on a thread-pool timer, first at once and then every interval, and logs any
 * exception it throws through FileLog instead of letting it escape. A compare-and-swap flag makes
 * a tick return immediately while a previous run is still going. TryInvoke runs the same guarded
 * path on the caller's thread.
 */
using FileLogLib;
using System;
using System.Threading;

namespace Shared
{
    public class TaskTimer : IDisposable
    {
        private Timer timer;
        private TaskTimerDelegate taskTimerDelegate;

        public TaskTimer(TaskTimerDelegate taskTimerDelegate, int milliseconds)
            : this(taskTimerDelegate, TimeSpan.FromMilliseconds(milliseconds))
        { }
        /// <summary>
        /// 0 means free and 1 means a run is in progress; it is changed only through Interlocked.
        /// </summary>
        private int lockCallback = 0;
        public TaskTimer(TaskTimerDelegate taskTimerDelegate, TimeSpan interval)
        {
            this.taskTimerDelegate = taskTimerDelegate;
            this.timer = new Timer(Callback, null, TimeSpan.Zero, interval);
        }
        /// <summary>
        /// Disposes the timer if Dispose was never called; Dispose suppresses this finalizer.
        /// </summary>
        ~TaskTimer()
        {
            Dispose();
        }
        public void Dispose()
        {
            GC.SuppressFinalize(this);
            if (timer != null)
            {
                timer.Dispose();
                timer = null;
            }
        }
        public void TryInvoke()
        {
            Callback(null);
        }

        private void Callback(object obj)
        {
            if (taskTimerDelegate != null)
            {
                // Only the caller that swaps 0 to 1 runs the delegate; overlapping calls return at
                // once instead of queuing.
                if (Interlocked.CompareExchange(ref lockCallback, 1, 0) == 0)
                {
                    try
                    {
                        taskTimerDelegate.Invoke();
                    }
                    catch (Exception ex)
                    {
                        FileLog.Error(ex.ToString());
                    }
                    finally
                    {
                        // Released in finally, so a throwing delegate doesn't block every later
                        // tick.
                        Interlocked.Exchange(ref lockCallback, 0);
                    }
                }
            }
        }
    }
}
