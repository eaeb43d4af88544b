/*
 * Repeats a Xamarin.Forms device timer on the main thread, raising OnElapsed each tick; Dispose
 * only clears a flag, so the timer stops at the next tick.
 */
using System;
using System.Diagnostics;
using System.Threading;
using Xamarin.Forms;
using Microsoft.AppCenter.Crashes;

namespace TurboVUiForms
{
	public class DeviceTimer : IDisposable
	{
		public event Action OnElapsed = () => { };

		bool running = true;
		ManualResetEvent stopped = new ManualResetEvent(false);

		public DeviceTimer (TimeSpan interval)
		{
			Device.BeginInvokeOnMainThread (() => {
				Device.StartTimer (interval, Callback);
			});
		}

		~DeviceTimer ()
		{
			Dispose ();
		}

		public void Dispose()
		{
			GC.SuppressFinalize (this);

			lock (this) {
				running = false;
			}
		}

		private bool Callback ()
		{
			try {
				OnElapsed ();
			} catch (Exception e) {
                Crashes.TrackError(e);
				ValneTia.Logging.Logger.Debug ("Timer.Callback() OnElapsed Exception:"+e.Message);
			}

			lock (this) {
				if (!running) {
					stopped.Set ();
					stopped.Dispose (); // the timer ends with this tick and nothing waits on it
				}

				// Returning false tells Device.StartTimer not to reschedule; handler exceptions
				// were caught above, so they never end the timer.
				return running;
			}
		}
	}
}
