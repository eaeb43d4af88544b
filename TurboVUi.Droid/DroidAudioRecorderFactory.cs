/*
 * Builds Android audio recorders from a fixed PCM format and buffer duration, reading the noise
 * reduction, record gain and mic gain-control preferences anew on each call. Every recorder it
 * makes is kept in a locked list, so StopAllRecording can stop them all together, from any thread,
 * and then forget them.
 */
using System;
using DrabeLio.Core.Client;
using ValneTia.Android;
using ValneTia.Audio;
using TurboVUiAppController;

namespace Droid
{
	public class DroidAudioRecorderFactory : IAudioRecorderFactory
	{
		public TimeSpan BufferTime { get; private set; }
		public PCMFormat Format { get; private set; }

		public DroidAudioRecorderFactory(PCMFormat format, TimeSpan bufferTime)
		{
			if (bufferTime < TimeSpan.Zero)
				throw new ArgumentException("Buffer time cannot be negative");
			if (format == null)
				throw new ArgumentNullException("format");

			BufferTime = bufferTime;
			Format = format;
		}

		public IAudioRecorder CreateAudioRecorder(string deviceId)
		{
			PCMFormat format = new PCMFormat(Format.SampleRateInHz, Format.BitSize, Format.NumberChannels);
			// Same sizing as the player factory: duration in seconds times bytes per second,
			// truncated by the cast to int.
			int minRecordBufferSizeInBytes = (int)(format.BytesPerSecond * BufferTime.TotalSeconds);
			minRecordBufferSizeInBytes = format.EnsureIntegralNumberBytes(minRecordBufferSizeInBytes);

			DroidAudioRecorder audioRecorder = new DroidAudioRecorder(format, minRecordBufferSizeInBytes, TurboVUIClient.Instance.ClientPreferences.UseNoiseReductionforVoice, 
				TurboVUIClient.Instance.ClientPreferences.RecordGainmB,	TurboVUIClient.Instance.ClientPreferences.UseMicAutomaticGainControl);
			// The list is locked because StopAllRecording may run on another thread while a
			// recorder is being created.
			lock (recorders) recorders.Add(audioRecorder);
			return audioRecorder;
		}

		public bool CanCreateRecorder { get { return true; } }
		/// <summary>
		/// Holds each recorder made since the last StopAllRecording; the same object is used as the
		/// lock.
		/// </summary>
		private readonly System.Collections.Generic.List<DroidAudioRecorder> recorders = new System.Collections.Generic.List<DroidAudioRecorder>();

		/// <summary>
		/// Stops every recorder this factory made; a stopped recorder is not started again.
		/// </summary>
		public void StopAllRecording()
		{
			DroidAudioRecorder[] made;
			lock (recorders)
			{
				made = recorders.ToArray();
				// Clearing inside the lock means a second StopAllRecording call, or a recorder
				// created later, does not see these recorders again.
				recorders.Clear();
			}
			// Stop runs on the copied array outside the lock, so a slow Stop does not block
			// CreateAudioRecorder.
			foreach (var recorder in made) recorder.Stop();
		}
	}
}
