/*
 * Runs body while holding obj's monitor if it can be taken within the timeout, releasing it even
 * if body throws; on a timeout body is never called.
 */
using System;
using System.Threading;

namespace ValneTia.Tasks
{
    public class LockWait
    {
        public LockWait(object obj, TimeSpan timeout, Action<bool> body)
        {
            if (Monitor.TryEnter(obj, timeout))
            {
                try
                { body(true); }
                finally
                { Monitor.Exit(obj); }
            }
        }
    }
}
