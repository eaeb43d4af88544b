using System;
using System.Linq;
using System.Threading;

namespace DrabeLio.Core.IO.ProtocolSockets
{
    /// <summary>
    /// This is a simple class created for easy data return of a reply object from a thread safe event used in the packet handler.
    /// </summary>
    public class WaitEvent : IDisposable
    {
        public object Data { get; private set; }

        public DateTime CreateTime { get; private set; }

        /// <summary>
        /// A Set made before Wait is kept, so a reply that arrives before Wait is not lost. Each
        /// Set releases one waiter.
        /// </summary>
        private AutoResetEvent resetEvent;

        public WaitEvent()
        {
            resetEvent = new AutoResetEvent(false);
            CreateTime = DateTime.UtcNow;
        }

        ~WaitEvent()
        {
            this.Dispose();
        }

        /// <summary>
        /// Disposing only signals with null data, which releases a pending Wait.
        /// </summary>
        public void Dispose()
        {
            GC.SuppressFinalize(this);
            this.SetData(null);
        }

        /// <summary>
        /// Returns false on timeout. Data then stays null unless a reply arrived meanwhile.
        /// </summary>
        public bool Wait(TimeSpan millisecondTimeout)
        {
            return resetEvent.WaitOne(millisecondTimeout);
        }

        public void SetData(object data)
        {
            this.Data = data;
            resetEvent.Set();
        }
    }
}
