/*
 * Holds a task's outcome: Finish rethrows the stored exception if there is one, and otherwise
 * returns the item.
 */
using System;
using ValneTia.Logging;

namespace ValneTia.Tasks
{
    public class CallbackTaskResult
    {
        private readonly Exception exception;
        private readonly ITaskItem item;

        public CallbackTaskResult(ITaskItem item, Exception e)
        {
            this.item = item;
            this.exception = e;
        }

        public ITaskItem Finish()
        {
            if (this.exception != null)
            {
                // Throwing the stored exception object this way replaces its stack trace with this
                // point.
                throw this.exception;
            }

            return this.item;
        }
    }
}
