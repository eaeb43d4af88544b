/*
 * Sets the device's music stream volume from a fraction between 0 and 1, through the AudioManager
 * reached from the Context given at construction.
 */
using System;

using Android.Content;
using Android.Media;

using Xamarin.Forms;


namespace Droid
{
	public class DroidSystemAudio
	{
		Context context;

        public DroidSystemAudio(Context context)
		{
			this.context = context;
		}

		/// <summary>
		/// Limits value to min..max: 1.4 becomes 1.0 and -0.2 becomes 0.0.
		/// </summary>
		private double Clamp(double value, double min, double max)
		{
			value = Math.Min(max, value);
			value = Math.Max(min, value);
			return value;
		}


		public void SetAudioVolume(double volume)
		{
			volume = Clamp(volume, 0.0, 1.0);

			var audioManager = (AudioManager)context.GetSystemService(Context.AudioService);
			int currentMaxVolume = audioManager.GetStreamMaxVolume(Stream.Music);
			// Scales to the stream's own step count and truncates: with a maximum of 15, 0.5 gives
			// 7.5 and then 7.
			int newVol = ((int)(currentMaxVolume * volume));
			// The flags show the system volume panel and play a feedback sound.
			audioManager.SetStreamVolume(Stream.Music, newVol, VolumeNotificationFlags.ShowUi | VolumeNotificationFlags.PlaySound);
		}

	}
}
