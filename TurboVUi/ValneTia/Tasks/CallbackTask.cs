/*
 * Pairs a work item with an optional completion callback. FireFinishedCallback wraps the item and
 * any exception in a CallbackTaskResult, and does nothing when no callback was given.
 */
using System;
using ValneTia.Logging;

namespace ValneTia.Tasks
{
    public class CallbackTask
    {
        private readonly Action<CallbackTaskResult> finishedCallback;

        public ITaskItem TaskItem { get; private set; }

        public CallbackTask(ITaskItem item, Action<CallbackTaskResult> finishedCallback)
        {
            if (item == null) throw new ArgumentNullException("Item cannot be null");

            this.TaskItem = item;
            this.finishedCallback = finishedCallback;
        }

        public void FireFinishedCallback(Exception e)
        {
            if (this.finishedCallback != null)
            {
                this.finishedCallback(new CallbackTaskResult(TaskItem, e));
            }
        }
    }
}
