/*
 * Holds the client's identity and audio preferences: a version built from three integers, the
 * computer info, the codec, a cross-mute id, the audio device UIDs and two volume factors. Only
 * ComputerInfo is null-checked, and the other values are stored as given.
 */
using System;

using DrabeLio.Core.ApplicationModels.Objects;

namespace DrabeLio.Core.Client
{
    public class ClientSettings
    {
        /// <summary>
        /// The defaults are the internal PCM codec, cross-mute 0, empty player and recorder UIDs,
        /// and both volumes at 1.0.
        /// </summary>
        public ClientSettings(ComputerSettings pcSettings, int versionMajor, int versionMinor, int versionBuild)
            : this(pcSettings, versionMajor, versionMinor, versionBuild, TurboVUi.AudioFormatCompression.INTERNAL_PCM, 0x00, "", "", 1.0, 1.0) { }

        public ClientSettings(ComputerSettings pcSettings, int versionMajor, int versionMinor, int versionBuild, TurboVUi.AudioFormatCompression audioCodec, byte crossMute, 
            string playerUID, string recorderUID, double fromPCVolume, double fromRadioVolume)
        {
            if (pcSettings == null)
                throw new ArgumentNullException("pcSettings");

            ClientVersion = new TurboVUi.FirmwareVersion(versionMajor, versionMinor, versionBuild);
            ComputerInfo = pcSettings;

            this.CrossMuteID = crossMute;
            this.AudioCodec = audioCodec;

            this.AudioPlayerUID = playerUID;
            this.AudioRecorderUID = recorderUID;

            FromPCVolume = fromPCVolume;
            FromRadioVolume = fromRadioVolume;
        }
        
        public TurboVUi.FirmwareVersion ClientVersion { get; private set; }
        public ComputerSettings ComputerInfo { get; private set; }
        public ushort AudioStreamID { get; private set; }
              
        public TurboVUi.AudioFormatCompression AudioCodec { get; set; }

        /// <summary>
        /// AudioManager reads these UIDs each time it creates a player or recorder, so a change
        /// applies to devices created after it.
        /// </summary>
        public string AudioRecorderUID { get; set; }
        public string AudioPlayerUID { get; set; }

        public byte CrossMuteID { get; set; }

        public double FromPCVolume { get; set; }
        public double FromRadioVolume { get; set; }
    }
}
