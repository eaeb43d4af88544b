/*
 * Builds Android audio players from the PCM format and buffer duration fixed at construction. Each
 * call gives the player its own new PCMFormat, sizes the playback buffer from the duration, and
 * reads the playback gain and gain-control settings from the client preferences current at that
 * moment.
 */
using System;

using DrabeLio.Core.Client;

using ValneTia.Android;
using ValneTia.Audio;

using TurboVUiAppController;

namespace Droid
{
	public class DroidAudioPlayerFactory : IAudioPlayerFactory
	{
		public TimeSpan BufferTime { get; private set; }
		public PCMFormat Format { get; private set; }

		public DroidAudioPlayerFactory(PCMFormat format, TimeSpan bufferTime)
		{
			if (format == null)
				throw new ArgumentNullException("format");
			if (bufferTime < TimeSpan.Zero)
				throw new ArgumentOutOfRangeException("bufferTime must be positive");
			
			BufferTime = bufferTime;
			Format = format;
		}

		public IAudioPlayer CreateAudioPlayer(string deviceId)
		{
			PCMFormat format = new PCMFormat(Format.SampleRateInHz, Format.BitSize, Format.NumberChannels);
			// Seconds times bytes per second, with the fraction cut off by the cast; for example,
			// 0.1 s at 32000 bytes per second gives 3200 bytes.
			int minPlayBufferSizeInBytes = (int)(BufferTime.TotalSeconds * format.BytesPerSecond);
			minPlayBufferSizeInBytes = format.EnsureIntegralNumberBytes(minPlayBufferSizeInBytes);
			DroidAudioPlayer audioPlayer = new DroidAudioPlayer(format, minPlayBufferSizeInBytes,
				TurboVUIClient.Instance.ClientPreferences.PlaybackGainmB,
				TurboVUIClient.Instance.ClientPreferences.UseAutomaticGainControl);

			return audioPlayer;
		}
	}
}
