/*
 * Wraps DeviceTimer for repeated Start and Stop: Start creates one only when none exists, and each
 * tick is forwarded to this class's OnElapsed.
 */
using System;

namespace TurboVUiForms
{
	public class Timer : IDisposable
	{
		System.TimeSpan interval;
		DeviceTimer timer;
		public event Action OnElapsed = () => { };

		public Timer (System.TimeSpan interval)
		{
			this.interval = interval;
		}

		~Timer ()
		{
			Dispose ();
		}

		public void Dispose()
		{
			GC.SuppressFinalize (this);

			Stop ();
		}

		public void Start ()
		{
			lock (this) {
				if (timer == null) {
					timer = new DeviceTimer (interval);

					timer.OnElapsed += Timer_OnElapsed;
				}
			}
		}

		public void Stop ()
		{
			lock (this) {
				if (timer != null) {
					// Unsubscribing keeps the disposed timer's last tick from reaching
					// subscribers.
					timer.OnElapsed -= Timer_OnElapsed;
					timer.Dispose ();
					timer = null;
				}
			}
		}

		void Timer_OnElapsed ()
		{
			OnElapsed ();
		}
	}
}
