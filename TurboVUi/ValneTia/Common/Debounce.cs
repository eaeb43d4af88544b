using System;
using System.Threading;

namespace ValneTia.Common
{
    /// <summary>
    /// Settles a raw on/off input: CurrentValue follows the raw value only once it has stayed
    /// changed for the settle time (riseMs to turn true, fallMs to turn false), and OnChange is
    /// raised then, on a timer thread. A blip that returns to CurrentValue in time raises nothing.
    /// </summary>
    public class Debounce
    {
        public event Action OnChange;

        private readonly int riseMs;
        private readonly int fallMs;
        private readonly object sync = new object();
        private readonly Timer timer;
        private bool rawValue;

        public Debounce(int riseMs, int fallMs)
        {
            this.riseMs = riseMs;
            this.fallMs = fallMs;
            timer = new Timer(Settle, null, Timeout.Infinite, Timeout.Infinite);
        }

        public bool CurrentValue { get; private set; }

        public void SetValue(bool value)
        {
            lock (sync)
            {
                rawValue = value;
                if (value == CurrentValue)
                    timer.Change(Timeout.Infinite, Timeout.Infinite);
                else
                    timer.Change(value ? riseMs : fallMs, Timeout.Infinite);
            }
        }

        private void Settle(object state)
        {
            lock (sync)
            {
                if (rawValue == CurrentValue) return;
                CurrentValue = rawValue;
            }
            OnChange?.Invoke();
        }
    }
}
