using System;
using System.Threading;

namespace DrabeLio.Core.IO.ProtocolSockets
{
    delegate void TaskTimerDelegate();

    /// <summary>
    /// Runs the delegate on a thread-pool timer at a fixed interval, with the first run
    /// immediately.
    /// </summary>
    class TaskTimer : IDisposable
    {
        private Timer timer;
        private TaskTimerDelegate taskTimerDelegate;
        private bool lockCallback = false;

        public TaskTimer(TaskTimerDelegate taskTimerDelegate, int interval)
        {
            this.taskTimerDelegate = taskTimerDelegate;
            this.timer = new Timer(Callback, null, 0, interval);
        }

        private void Callback(object obj)
        {
            if(this.taskTimerDelegate != null)
            {
                // A tick that arrives while the previous run is still busy is skipped, not queued.
                if (this.lockCallback == true)
                    return;

                try
                {
                    this.lockCallback = true;
                    this.taskTimerDelegate();
                }
                catch (Exception ex)
                {
                    ValneTia.Logging.Logger.Exception(ex);
                    ValneTia.Logging.Logger.Error(ex.ToString());
                }
                finally
                {
                    this.lockCallback = false;
                }
            }
        }

        public void Dispose()
        {
            timer.Dispose();
        }                
    }
}
