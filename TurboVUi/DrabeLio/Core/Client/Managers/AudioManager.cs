/*
 * Creates audio players and recorders through the injected factories, passing the device UIDs from
 * the shared settings on each call. It also forwards the recorder capability check and stop-all
 * requests to the recorder factory, and remembers the text of the last recorder it made.
 */
using System;
using ValneTia.Audio;
using ValneTia.Logging;

namespace DrabeLio.Core.Client.Managers
{
    public class AudioManager
    {
        readonly IAudioPlayerFactory playerFactory;
        readonly IAudioRecorderFactory recorderFactory;

        readonly ClientSettings settings;

        public AudioManager(ClientSettings settings, IAudioPlayerFactory playerFactory, IAudioRecorderFactory recorderFactory)
        {
            if (settings == null)
                throw new ArgumentNullException("settings");

            if (playerFactory == null)
                throw new ArgumentNullException("playerFactory");

            if (recorderFactory == null)
                throw new ArgumentNullException("recorderFactory");

            this.settings = settings;
            this.playerFactory = playerFactory;
            this.recorderFactory = recorderFactory;
        }

        public IAudioPlayer CreateAudioPlayer()
        {
            // Each call returns a new player, and the history player disposes each one it
            // replaces.
            return playerFactory.CreateAudioPlayer(settings.AudioPlayerUID);
        }

        /// <summary>
        /// Returned by ToString. It stays "no info" until the first CreateAudioRecorder call, then
        /// holds that recorder's ToString text.
        /// </summary>
        string lastRecorderText = "no info";
        public IAudioRecorder CreateAudioRecorder()
        {
            IAudioRecorder t = recorderFactory.CreateAudioRecorder(settings.AudioRecorderUID);
            lastRecorderText = t.ToString();
            return t;
        }

        public bool CanCreateRecorder
        {
            get { return recorderFactory.CanCreateRecorder; }
        }

        public override string ToString()
        {
            return lastRecorderText;
        }

        public void StopAllRecording()
        {
            recorderFactory.StopAllRecording();
        }
    }
}
