/*
 * Calls a delegate on a thread-pool timer, once at once and then every interval milliseconds. It
 * skips a tick while the previous call is still running and logs anything the delegate throws.
 */
using System;
using System.Threading;

namespace DrabeLio.Core.IO.ProtocolSockets
{
    delegate void TaskTimerDelegate();

    class TaskTimer : IDisposable
    {
        private Timer timer;
        private TaskTimerDelegate taskTimerDelegate;
        private int lockCallback = 0;

        public TaskTimer(TaskTimerDelegate taskTimerDelegate, int interval)
        {
            this.taskTimerDelegate = taskTimerDelegate;
            this.timer = new Timer(Callback, null, 0, interval);
        }

        private void Callback(object obj)
        {
            if(this.taskTimerDelegate != null)
            {
                // lockCallback goes from 0 to 1 atomically. If another tick already holds it, this
                // tick is dropped, not queued, and finally resets the flag to 0.
                if (Interlocked.CompareExchange(ref this.lockCallback, 1, 0) != 0)
                    return;

                try
                {
                    this.taskTimerDelegate();
                }
                catch (Exception ex)
                {
                    ValneTia.Logging.Logger.Exception(ex);
                    ValneTia.Logging.Logger.Error(ex.ToString());
                }
                finally
                {
                    Interlocked.Exchange(ref this.lockCallback, 0);
                }
            }
        }

        public void Dispose()
        {
            timer.Dispose();
        }                
    }
}
