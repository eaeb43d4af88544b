/*
 * Tracks one outstanding request that ends in success, timeout or cancellation, and reports each
 * state change through OnStateChange. Request cancels any running wait, records the start time,
 * enters Requesting and starts a background wait on waitForResponseSignal. SetResponse releases
 * that wait with Success; if the wait lapses first, the state becomes TimedOut.
 * asyncNotRunningSignal is cleared while the background wait runs and set when it ends, which lets
 * CancelRequest tell whether a wait is active. TestRequestAndWait records the states it is told
 * about and checks them against expected values.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Shared
{
    public class TestRequestAndWait : RequestAndWait<string>
    {
        List<RequestAndWaitState> eventStates = new List<RequestAndWaitState>();

        public TestRequestAndWait() 
        {
            this.OnStateChange += new RequestAndWaitStateChangeDel<string>(TestRequestAndWait_OnStateChange);
        }

        private void TestRequestAndWait_OnStateChange(RequestAndWaitState state, string response)
        {
            eventStates.Add(state);
        }

        /// <summary>
        /// Checks the flags, the response and the recorded state sequence. The remaining time may
        /// differ from the expected value by less than 40 ms to allow for timing jitter.
        /// </summary>
        private void AssertState(Boolean isRequesting, string response, Int32 timeLeftInMs, RequestAndWaitState[] eventStates)
        {
            Assert(this.IsRequesting == isRequesting);
            Assert(this.Response == response);
            var timeDiff = (Int32)Math.Abs(this.TimeLeftForRequest.TotalMilliseconds - timeLeftInMs);
            Assert(timeDiff < 40);
            Assert(this.eventStates.Count == eventStates.Length);
            for (int i = 0; i < eventStates.Length; i++)
            {
                Assert(this.eventStates[i] == eventStates[i]);
            }
        }

        private static void Assert(Boolean condition)
        {
            if (!condition)
            {
                System.Diagnostics.Debug.Assert(condition);
            }
        }
    }
    public class RequestAndWait<T>
    {
        public event RequestAndWaitStateChangeDel<T> OnStateChange;
        private DateTime startRequesting;

        /// <summary>
        /// Set whenever no background wait is running; it starts set because none has begun.
        /// </summary>
        private ManualResetEvent asyncNotRunningSignal = new ManualResetEvent(true);
        /// <summary>
        /// Auto-reset, so one Set releases exactly one wait and then clears.
        /// </summary>
        private AutoResetEvent waitForResponseSignal = new AutoResetEvent(false);
        private TimeSpan timeout = TimeSpan.Zero;

        public RequestAndWait()
        { }

        public T Response { get; private set; }
        public Boolean IsRequesting 
        {
            get
            {
                return (this.State == RequestAndWaitState.Requesting);
            }
        }
        private RequestAndWaitState State { get; set; }
        /// <summary>
        /// Gives the timeout minus the time elapsed since the start, clamped to the range from zero
        /// to the timeout, and zero when not requesting. For example, a 5 s timeout checked 2 s in
        /// gives 3 s.
        /// </summary>
        public TimeSpan TimeLeftForRequest
        {
            get
            {
                if (IsRequesting)
                {
                    var left = this.timeout - (DateTime.UtcNow - startRequesting);

                    if (left >= this.timeout)
                    {
                        left = this.timeout;
                    }
                    if (left.TotalSeconds < 0)
                    {
                        left = TimeSpan.Zero;
                    }

                    return left;
                }
                else
                {
                    return TimeSpan.Zero;
                }
            }
        }

        /// <summary>
        /// If a 1 ms wait on asyncNotRunningSignal fails, a background wait is running. It is
        /// released through waitForResponseSignal and given up to 5 s to finish, and then Canceled
        /// is reported outside the lock. With nothing running, no state change is raised.
        /// </summary>
        public void CancelRequest()
        {
            Boolean sendCallback = false;
            lock (this)
            {
                if (!asyncNotRunningSignal.WaitOne(1, false))
                {
                    waitForResponseSignal.Set();
                    asyncNotRunningSignal.WaitOne(5000);
                    sendCallback = true;
                }
            }
            if (sendCallback)
            {
                SetState(RequestAndWaitState.Canceled, default(T));
            }
        }
        /// <summary>
        /// The cancel comes before the new start time and the Requesting state, so a wait left over
        /// from the last request is ended before this one starts.
        /// </summary>
        public void Request(TimeSpan timeout)
        {
            this.timeout = timeout;
            CancelRequest();
            startRequesting = DateTime.UtcNow;
            SetState(RequestAndWaitState.Requesting, default(T));
            InvokeWaitForResponse();
        }
        /// <summary>
        /// Accepted only while Requesting. It signals the background wait so it exits without
        /// TimedOut, then reports Success with the response. Otherwise it returns false.
        /// </summary>
        public bool SetResponse(T response)
        {
            if (IsRequesting)
            {
                waitForResponseSignal.Set();
                SetState(RequestAndWaitState.Success, response);
                return true;
            }
            else return false;
        }
        private void InvokeWaitForResponse()
        {
            // Cleared before the wait starts, so CancelRequest treats the request as running from
            // this point.
            asyncNotRunningSignal.Reset();
            new Action<object>(WaitForResponse_Begin).BeginInvoke(null, WaitForResponse_End, null);
        }
        private void WaitForResponse_Begin(object obj)
        {
            // Only a wait that lapses without a signal reports TimedOut; a signalled wait leaves
            // the state to its caller.
            if (!waitForResponseSignal.WaitOne(timeout, false))
            {
                SetState(RequestAndWaitState.TimedOut, default(T));
            }
        }
        private void WaitForResponse_End(IAsyncResult ar)
        {            
            // Runs when the background wait finishes for any reason, marking that no wait is
            // running.
            asyncNotRunningSignal.Set();
        }

        /// <summary>
        /// State and response change together under the lock, but the event fires outside it, so
        /// handlers can call back into this object.
        /// </summary>
        private void SetState(RequestAndWaitState state, T response)
        {
            lock (this)
            {
                this.State = state;
                this.Response = response;
            }
            if (OnStateChange != null)
            {                
                OnStateChange(state, response);
            }
        }
    }
}
