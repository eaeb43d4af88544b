/*
 * Runs queued work items one at a time, in enqueue order, on a single long-running background
 * task, and reports each outcome through the item's callback. QueueUserWorkItem adds to a locked
 * queue and signals an AutoResetEvent; the worker drains the queue and waits on the event when it
 * is empty. Dispose cancels the items still waiting, sets the disposed flag and signals the event
 * so the worker wakes, sees the flag and exits.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using ValneTia.Logging;

namespace ValneTia.Tasks
{
    public class CallbackQueue
    {
        private readonly Queue<CallbackTask> queue;

        private readonly AutoResetEvent resetEvent;
        private Task task;

        public CallbackQueue()
        {
            this.queue = new Queue<CallbackTask>();
            this.resetEvent = new AutoResetEvent(false);
            this.IsDisposed = false;

            // The worker starts in the constructor, so items queued right after construction are
            // picked up without any start call.
            this.task = Task.Factory.StartNew(this.Run, TaskCreationOptions.LongRunning);
        }

        ~CallbackQueue()
        {
            this.Dispose(true);
        }

        public void Dispose()
        {
            this.Dispose(false);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool calledFromFinalizer)
        {
            if (!IsDisposed)
            {
                CallbackTask[] leftOverTasks = null;
                lock (this.queue)
                {
                    // Pending items are copied under the lock and cancelled after it is released;
                    // an item already dequeued is not in the copy and runs to completion.
                    leftOverTasks = this.queue.ToArray();
                    this.queue.Clear();
                }

                foreach (var leftOverTask in leftOverTasks)
                {
                    leftOverTask.TaskItem.Cancel();
                }

                this.IsDisposed = true;
                this.resetEvent.Set();
            }
        }

        public void QueueUserWorkItem(ITaskItem item, Action<CallbackTaskResult> taskFinishedCallback)
        {
            if (item == null) throw new ArgumentNullException("Item cannot be null");
            lock (this.queue)
            {
                var t = new CallbackTask(item, taskFinishedCallback);
                this.queue.Enqueue(t);
            }
            // An AutoResetEvent keeps one pending signal, so a Set before the worker waits is not
            // lost; several Sets collapse into one wake-up, which suffices because the worker
            // drains the queue until it is empty.
            this.resetEvent.Set();
        }

        protected bool IsDisposed { get; private set; }

        private void Run()
        {
            while (!this.IsDisposed)
            {
                CallbackTask item = null;

                lock (this.queue)
                {
                    if (this.queue.Count > 0)
                    {
                        item = this.queue.Dequeue();
                    }
                }

                if (item != null)
                {
                    // Callbacks run on the worker thread, so a slow callback delays every later
                    // item.
                    ExecuteItem(item);
                }
                else
                {
                    this.resetEvent.WaitOne();
                }
            }
            // The loop has ended, so nothing waits on the event any more.
            this.resetEvent.Dispose();
        }

        /// <summary>
        /// Execute a Callback Task item
        /// </summary>
        /// <param name="item">the task to run</param>
        private void ExecuteItem(CallbackTask item)
        {
            try
            {
                item.TaskItem.AsyncProcessTask();
                item.FireFinishedCallback(null);
            }
            catch (Exception ex)
            {
                Logger.Debug("Exception executing task " + item + ", Exception: " + ex);
                item.FireFinishedCallback(ex);
            }
        }
    }
}
