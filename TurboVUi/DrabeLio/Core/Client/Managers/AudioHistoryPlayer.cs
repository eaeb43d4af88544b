/*
 * Plays recorded audio that the server streams on request. Play sends a start message with an
 * audio id and a position between 0 and 1, marks playback active and installs a newly started
 * player. Data messages for that id are written to the player and update the position, while a
 * state message reporting idle, or a drop from the logged-in status, pauses playback. The stored
 * compression decides whether the player is wrapped in a GSM decoder, and a state message carrying
 * a different compression rebuilds the player. PauseChanged and PlaybackPositionChanged notify
 * listeners, and CurrentStreamInfo keeps the id, the position and the single live player.
 */
using System;
using System.Linq;

using DrabeLio.Core.IO.MessageDispatcher;
using ValneTia.Audio;
using ValneTia.Logging;

namespace DrabeLio.Core.Client.Managers
{
    public partial class AudioHistoryPlayer
    {
        readonly AudioManager audioManager;
        readonly IConnectionManager connection;

        readonly CurrentStreamInfo currentStreamInfo;

        /// <summary>
        /// Starts as GSM. The first Play made before any player exists replaces it with the codec
        /// from settings, and state messages keep it current after that.
        /// </summary>
        private TurboVUi.AudioFormatCompression _compression = TurboVUi.AudioFormatCompression.GSM;

        private bool playerCreated = false;

        private ClientSettings settings;

        public AudioHistoryPlayer(IConnectionManager connection, ClientSettings settings, AudioManager audioManager)
        {
            if (audioManager == null)
                throw new ArgumentNullException("audioManager");

            if (connection == null)
                throw new ArgumentNullException("connection");

            if (settings == null)
                throw new ArgumentNullException("settings");

            Paused = true;

            currentStreamInfo = new CurrentStreamInfo();

            this.audioManager = audioManager;
            this.settings = settings;
            this.connection = connection;

            RegisterEvents();
        }

        public event Action<AudioHistoryPlayer> PlaybackPositionChanged;
        public event Action<AudioHistoryPlayer> PauseChanged;

        void RegisterEvents()
        {
            connection.ConnectionStatusChanged += connection_ConnectionStatusChanged;

            connection.RegisterObject<TurboVUi.HistoryAudioFileDataMsg>(connection_HistoryAudioFileDataMsg);
            connection.RegisterObject<TurboVUi.HistoryAudioFileStateChangeMsg>(connection_HistoryAudioFileStateChangedMsg);
            // The stream-begin handler is registered with false for the async flag, unlike the
            // other two, which use the single-argument overload.
            connection.RegisterObject<TurboVUi.AudioStreamBeginMsg>(connection_AudioStreamBegin, false);
        }

        void connection_HistoryAudioFileStateChangedMsg(object connection, MessageReceivedArgs<TurboVUi.HistoryAudioFileStateChangeMsg> args)
        {
            TurboVUi.HistoryAudioFileStateChangeMsg payload = args.Payload;

            // A compression change rebuilds the player only if one has already been created, and
            // assigning the new player disposes the old one. The value is recorded either way, so
            // the next Play uses it.
            if ( (_compression != payload.audioFormat.compression) && playerCreated ) {
                _compression = payload.audioFormat.compression;
                IAudioPlayer player = getAudioPlayer();
                currentStreamInfo.AudioPlayer = player;
                player.Start();
            }
            _compression = payload.audioFormat.compression;

            var msg = args.Payload;

            // Once paused here, further data is dropped, because the data handler ignores messages
            // while Paused.
            if (!Paused && msg.audioId.Equals(currentStreamInfo.AudioId))
            {
                if (msg.state == TurboVUi.FILESTREAMERSTATE.FST_IDLE)
                {
                    Paused = true;
                    OnPauseChanged();
                }
            }
        }

        void connection_ConnectionStatusChanged(object sender, ClientConnectionStatus status)
        {
            // The id is cleared to null, so a later Seek throws ArgumentNullException and
            // TogglePause does nothing until Play is called with an id.
            if (status != ClientConnectionStatus.LoggedIn && !Paused)
            {
                Paused = true;
                currentStreamInfo.SetAudioId(null, 0);
                OnPauseChanged();

                OnPlaybackPositionChanged();
            }
        }

        protected void OnPlaybackPositionChanged()
        {
            if (PlaybackPositionChanged != null)
            {
                PlaybackPositionChanged(this);
            }
        }

        protected void OnPauseChanged()
        {
            if (PauseChanged != null)
            {
                PauseChanged(this);
            }
        }

        public float PlaybackPosition
        {
            get { return currentStreamInfo.Position; }
        }

        void connection_HistoryAudioFileDataMsg(object connection, MessageReceivedArgs<TurboVUi.HistoryAudioFileDataMsg> args)
        {
            var msg = args.Payload;
            // Data for any other audio id, or data arriving while paused, is discarded.
            if (msg.aid.Equals(currentStreamInfo.AudioId) && !Paused)
            {
                currentStreamInfo.Write(msg.data.ToArray());
                currentStreamInfo.Position = msg.pos;
                OnPlaybackPositionChanged();
            }
        }

        public bool Paused { get; private set; }

        /// <summary>
        /// Pausing sends a stop message but logs and swallows send failures, so the local state
        /// still becomes paused. Resuming replays the stored id from the stored position: pausing
        /// at 0.4 and toggling sends a start at 0.4 and builds a new player.
        /// </summary>
        public void TogglePause()
        {
            if (!Paused)
            {
                var stopMsg = new TurboVUi.HistoryAudioFileStopMsg();
                try
                {
                    connection.Send(stopMsg);
                }
                catch (Exception e)
                {
                    Logger.Exception(e);
                    Logger.Debug("DrabeLioEndpoint.TogglePause() Exception: " + e.Message);
                }
                Paused = true;
                OnPauseChanged();
            }
            else
            {
                TurboVUi.AudioID audioId = currentStreamInfo.AudioId;
                if (audioId != null)
                    Play(audioId, currentStreamInfo.Position);
            }
        }

        public void Play(TurboVUi.AudioID audioEvt)
        {
            Play(audioEvt, 0);
        }

        public void Seek(float position)
        {
            Play(currentStreamInfo.AudioId, position);
        }

        /// <summary>
        /// The message is sent before any state changes, so if Send throws, Paused, the id and the
        /// player stay as they were. Positions 0 and 1 are both accepted, while 1.5 throws.
        /// </summary>
        public void Play(TurboVUi.AudioID audioId, float position)
        {
            if (audioId == null)
                throw new ArgumentNullException("audioEvt");

            if (position > 1 || position < 0)
                throw new ArgumentOutOfRangeException("position must be between 0 and 1 inclusively");

            var startMsg = new TurboVUi.HistoryAudioFileStartMsg(audioId, position);
            var changed = false;
            var old = Paused;

            connection.Send(startMsg);

            Paused = false;

            currentStreamInfo.SetAudioId(startMsg.aid, position);

            if (!playerCreated)
            {
                _compression = settings.AudioCodec;
            }

            IAudioPlayer player = getAudioPlayer();

            player.Start();

            currentStreamInfo.AudioPlayer = player; // ! this disposes the old player if it existed
            // Set unconditionally, so every successful Play raises PlaybackPositionChanged.
            // PauseChanged fires only when Play leaves the paused state.
            changed = true;

            if (old != Paused)
                OnPauseChanged();

            if (changed)
                OnPlaybackPositionChanged();
        }

        private IAudioPlayer getAudioPlayer()
        {
            IAudioPlayer player;
            if (_compression == TurboVUi.AudioFormatCompression.GSM)
            {
                // GSM audio goes through a decoder wrapped around the device player from the audio
                // manager, while any other codec is written straight to that player.
                player = new GSMDecoderAudioPlayer(audioManager.CreateAudioPlayer());
            }
            else
            {
                player = audioManager.CreateAudioPlayer();
            }
            playerCreated = true;

            return player;
        }

        /// <summary>
        /// Nothing is sent to the server. The player is disposed and dropped, but the id and
        /// position are kept so TogglePause can resume, and PauseChanged fires even if playback was
        /// already paused.
        /// </summary>
        public void Stop()
        {
            Paused = true;
            currentStreamInfo.AudioPlayer = null;
            OnPauseChanged();
        }

        class CurrentStreamInfo
        {
            IAudioPlayer player;

            public TurboVUi.AudioID AudioId { get; private set; }

            /// <summary>
            /// The swap takes the same lock as Write, so a player is not written to while it is
            /// being disposed and replaced.
            /// </summary>
            public IAudioPlayer AudioPlayer
            {
                set
                {
                    lock (this)
                    {
                        if (player != null)
                        {
                            player.Dispose();
                        }
                        player = value;
                    }
                }
            }

            public void Write(byte[] audio)
            {
                lock (this)
                {
                    // Stop may have dropped the player after the data passed the Paused check.
                    player?.Write(audio);
                }
            }

            /// <summary>
            /// The id and position are updated without the lock; only the player is guarded by it.
            /// </summary>
            public void SetAudioId(TurboVUi.AudioID id, float position)
            {
                AudioId = id;
                Position = position;
            }

            public float Position { get; set; }
        }
    }
}
