/*
 * Sums wall-clock time over Start/Stop pairs. Start times sit on a stack, so each Stop pairs with
 * the most recent open Start, and nested pairs each add their own span.
 */
using System;
using System.Collections.Generic;

namespace ValneTia
{ 
    public class StopWatch
    {
        private TimeSpan total = TimeSpan.Zero;
        private Stack<DateTime> start = new Stack<DateTime>();
        private bool isStarted = false;

        public StopWatch()
        {
        }

        public void Start()
        {
            lock (this)
            {
                start.Push(DateTime.Now);
            }
        }

        public void Stop()
        {
            lock (this)
            {
                // A Stop with no open Start makes Pop throw InvalidOperationException.
                DateTime st = start.Pop();
                total += DateTime.Now.Subtract(st);
            }
        }

        public override string ToString()
        {
            return total.TotalMilliseconds.ToString();
        }
    }
}
