using System;
using System.Diagnostics;
using System.Threading;

namespace TurboVUi.Tests
{
    public static class Wait
    {
        /// <summary>
        /// True once the condition holds, false when it has not within the timeout (5 s by default).
        /// </summary>
        public static bool Until(Func<bool> condition, int timeoutMs = 5000)
        {
            var clock = Stopwatch.StartNew();
            while (!condition())
            {
                if (clock.ElapsedMilliseconds > timeoutMs) return false;
                Thread.Sleep(20);
            }
            return true;
        }
    }
}
