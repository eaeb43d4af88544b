/*
 * Holds one key/value pair with a one-shot System.Timers.Timer that hands the container to the
 * supplied callback once its lifespan passes. ResetLifeSpan restarts the countdown, and Dispose
 * detaches the handler and frees the timer.
 */
using System;
using System.Threading;

namespace Shared
{
    class ExpirableListItemContainer<K,V> : IDisposable
    {
        public K Key { get; private set; }
        public V Value { get; private set; }

        private System.Timers.Timer timer = new System.Timers.Timer();
        private Action<ExpirableListItemContainer<K,V>> expiredCallback;

        public ExpirableListItemContainer(K key, V value, TimeSpan lifeSpan, Action<ExpirableListItemContainer<K, V>> expiredCallback)
        {
            Key = key;
            Value = value;
            this.expiredCallback = expiredCallback;

            timer.Elapsed += new System.Timers.ElapsedEventHandler(Timer_Elapsed);
            // With no auto-reset, each lifespan fires at most once.
            timer.AutoReset = false;
            ResetLifeSpan(lifeSpan);
        }
        public void Dispose()
        {
            timer.Elapsed -= Timer_Elapsed;
            timer.Dispose();
        }

        private void Timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            timer.Stop();
            expiredCallback(this);
        }
        public void ResetLifeSpan(TimeSpan lifeSpan)
        {
            timer.Stop();
            // Stopping and then setting the interval restarts the full countdown; for example, a
            // lifespan of 1.5 s becomes 1500 ms.
            timer.Interval = lifeSpan.TotalMilliseconds;
            timer.Start();
        }        
    }
}
