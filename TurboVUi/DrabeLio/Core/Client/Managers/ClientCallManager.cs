/*
 * Runs push-to-talk audio for one client connection: it sends the user's microphone as a stream
 * and plays the streams that arrive from the gateway. Outgoing audio starts with
 * RequestToTransmit, which sends a request. The reply handler then sends a stream-begin message
 * and starts a recorder, and each recorded buffer becomes a data message until StopTransmitting
 * sends a stream-end message. Static flags guarded by StopTransmitMutex let a stop that comes
 * before the reply wait until the reply handler runs. Incoming begin, data and end messages
 * create, feed and retire one player per stream in playerMap. Connection status changes either
 * reset the ID counters or tear everything down.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DrabeLio.Core.IO;
using ValneTia.Logging;
using ValneTia.Audio;
using GSMCodec;

using TurboVUi;

namespace DrabeLio.Core.Client.Managers
{

    //---------------------------------------------------------------------------------------------
    // ClientCallManager
    //---------------------------------------------------------------------------------------------
    public class ClientCallManager : IClientCallManager, IDisposable
    {
        //---------------------------------------------------------------------
        // RecorderId for handling async calls so we dispose of things properly
        //---------------------------------------------------------------------
        private class RecorderId
        {
            /// <summary>
            /// Not assigned anywhere in this class except being cleared to null in Stop.
            /// </summary>
            public AudioID id;
            private IAudioRecorder recorder;
            public IAudioRecorder Recorder
            {
                get { return recorder; }
                // Replacing the recorder stops and disposes the previous one first. Assigning null
                // after a manual stop therefore calls Stop and Dispose on that same object a
                // second time.
                set
                {
                    if (recorder != null)
                    {
                        recorder.Stop();
                        recorder.Dispose();
                    }
                    recorder = value;
                }
            }
            public void Stop()
            {
                // Locks on this holder object, which is the same monitor the manager takes with
                // lock (recorderId). A disconnect or Dispose stop therefore cannot interleave with
                // a recorder being installed or removed.
                lock (this)
                {
                    if (recorder != null)
                    {
                        recorder.Stop();
                        recorder.Dispose();
                        recorder = null;
                        id = null;
                    }
                }
            }//stop
        }//record
        //---------------------------------------------------------------------

        public static volatile object StopTransmitMutex = new object();
        /// <summary>
        /// These are static, so they are shared by every instance. inRequestToTransmit is true from
        /// sending a transmit request until its reply is handled. stopTransmissionWasRequested
        /// records a StopTransmitting call made in that window, so the reply handler can carry out
        /// the stop afterwards.
        /// </summary>
        public static volatile bool inRequestToTransmit = false;
        public static volatile bool stopTransmissionWasRequested = false;


        /// <summary>
        /// Every event is raised through a null-checked helper further down, so raising one with no
        /// subscribers is a no-op.
        /// </summary>
        public event CallStatusChangedHandler CallStatusChanged;
        public event BeforeTransmittingHandler BeforeTransmitting;
        public event CreateRecorderFailHandler CreateRecorderFail;
        public event AudioGoHandler AudioGo;
        public event AudioStopHandler AudioStop;
        public event AfterStopTransmittingHandler AfterStopTransmitting;
        public event RequestToTransmitRejectedHandler RequestToTransmitRejected;

        public event RecordedDecibelsChangeHandler RecordedDecibelsChanged;
        public event ReplyToUserChangedHandler ReplyToUserChanged;

        public event AudioInputDeviceUnavailableHandler AudioInputDeviceUnavailable;
        public event AudioOutputDeviceUnavailableHandler AudioOutputDeviceUnavailable;

        //---------------------------------------------------------------------
        public void ResetEncoder()
        {
            // A fresh encoder drops any GSM state left over from the previous transmission. The
            // reply handler calls this before every new recorder starts.
            encoder = new GSMEncoder();
        }
        //---------------------------------------------------------------------
        private readonly RecorderId recorderId;
        /// <summary>
        /// One player per incoming stream. Every read or write of the map is done while locking the
        /// dictionary itself.
        /// </summary>
        private readonly Dictionary<StreamId, IAudioPlayer> playerMap;
        private readonly IConnectionManager connection;
        private readonly AudioManager AudioManager;


        /// <summary>
        /// The ID of the transmission most recently stopped or rejected. A reply or call check that
        /// matches this ID treats that call as over.
        /// </summary>
        private TurboVUi.AudioID cancelledAudioID;
        private TurboVUi.AudioID currentAudioID;
        /// <summary>
        /// Sequence number stamped on each outgoing data message. It is reset to 0 before each new
        /// recorder and wraps from 65535 to 0 because UInt16 arithmetic is unchecked here.
        /// </summary>
        private UInt16 audioIndex;

        /// <summary>
        /// Counter that hands out a new stream ID for each transmit request. _sourceStreamId holds
        /// the value taken for the current request. Together with _sourceUserId and _sourceMac it
        /// makes up the AudioID stamped on outgoing messages.
        /// </summary>
        private UInt16 sourceStreamID;
        private UInt64 _sourceUserId = 0;
        private UInt16 _sourceStreamId = 0;
        private UInt64 _sourceMac = 0;

        private ClientSettings settings;

        private AudioStreamType transmitStreamType = AudioStreamType.Normal_Transmission;

        GSMEncoder encoder;

        private double volume;

        private CallStatus callStatus = CallStatus.Idle;

        /// <summary>
        /// True while this client is talking directly to another client. In that state, status
        /// events come from StopTransmitting rather than from server call-status messages.
        /// </summary>
        private bool currentClientCall = false;
        private User currentClientUser = null;

        /// <summary>
        /// Lower bound used by NormalizedDecibels. Any level at or below this maps to 0.
        /// </summary>
        public const double PERFECT_SILENCE_DB = -60.0d; // -60 is basically silence.
        private double decibels = 0.0d;
        /// <summary>
        /// Set when the last request failed because the gateway wasn't logged in. It lets the next
        /// request through isCallInProgress even though currentAudioID still holds the unanswered
        /// ID.
        /// </summary>
        private bool ClientWasDisconnectedOnLastRequestTransmission = false;

        //-----------------------------------------------------------------
        //
        //-----------------------------------------------------------------
        public ClientCallManager(IConnectionManager connection, ClientSettings settings,
            AudioManager audioManager)
        {
            if (connection == null) throw new ArgumentNullException("connection");
            if (audioManager == null) throw new ArgumentNullException("audioManager");
            if (settings == null) throw new ArgumentNullException("settings");

            // The encoder and the recorder holder must exist before RegisterEvents. After that
            // call, connection messages can reach handlers that use them.
            ResetEncoder();
            recorderId = new RecorderId();
            playerMap = new Dictionary<StreamId, IAudioPlayer>();

            this.AudioManager = audioManager;
            this.settings = settings;
            this.connection = connection;
            this.CallStatus = CallStatus.Idle;
            // Stream IDs start at 1 here and after every login. A disconnect sets the counter to
            // 0.
            this.sourceStreamID = 1;

            CreateAudioID();

            volume = 1;
            RegisterEvents();

        }//ctor

        /// <summary>
        /// Sender of the most recent new incoming stream. It is the default target for
        /// RequestToTransmitToLastUser and the value reported by ReplyToUserChanged.
        /// </summary>
        public User LastUser { get; private set; }

        public void RequestToTransmitToLastUser()
        {
            User lu = LastUser;
            // Does nothing when nothing has been received yet or the last sender is an unknown
            // user.
            if (lu != null && !lu.IsUnknown)
            {
                RequestToTransmit(lu);
            }
        }//RequestToTransmitToLastUser

        private void CreateAudioID()
        {
            // Colons are stripped so the MAC text can be parsed as one hexadecimal number. A null
            // MAC becomes an empty string, which skips parsing and keeps the random value.
            string mac = settings.ComputerInfo.MacAddress == null ?
                "" : settings.ComputerInfo.MacAddress.Replace(":", "");

            UInt64 sourceMac = CreateRandomMac();  // this will be used if the client can't get
                                                  // the mac address properly.
            if (!string.IsNullOrEmpty(mac))
            {
                try
                {
                    // If parsing fails, for example on non-hex text or a value too large for 64
                    // bits, the exception is logged and the random value from CreateRandomMac
                    // stays in use.
                    sourceMac = Convert.ToUInt64(mac, 16);
                }
                catch (Exception ex)
                {
                    Logger.Exception(ex);
                }
            }

            // grab the user id from the connection.
            User user = connection.CurrentUser;
            _sourceStreamId = 0;
            // With no logged-in user yet, the user ID is 0. The LoggedIn status handler fills in
            // the real ID later.
            _sourceUserId = user != null ? user.id : 0;
            _sourceMac = sourceMac;

        }

        //-----------------------------------------------------------------
        //
        //-----------------------------------------------------------------
        public double Volume
        {
            get { return volume; }
            set
            {
                // Changing the master volume rescales every active player. For example, a master
                // volume of 0.5 and a FromPCVolume of 0.8 give a PC stream 0.4.
                volume = value;
                lock (playerMap)
                {
                    foreach (StreamId streamId in playerMap.Keys)
                    {
                        double vol = GetVolumeFor(streamId.callType);
                        playerMap[streamId].Volume = vol;
                    }//foreach
                }//lock
            }//set
        }//get
        //-----------------------------------------------------------------
        //
        //-----------------------------------------------------------------
        private double GetVolumeFor(CallType type)
        {
            // Any call type other than FromPC or FromRadio reaches the throw below. That includes
            // a stored StreamId whose callType is some other value.
            switch (type)
            {
                case CallType.FromPC: return volume * settings.FromPCVolume;
                case CallType.FromRadio: return volume * settings.FromRadioVolume;
            }//switch
            throw new ArgumentException("unhandled calltype " + type.ToString());
        }//GetVolumeFor

        //-----------------------------------------------------------------
        //
        //-----------------------------------------------------------------
        private UInt64 CreateRandomMac()
        {
            Byte[] bytes = new Byte[8];
            // A new time-seeded Random fills 8 bytes, which are reinterpreted as a 64-bit value to
            // act as a substitute MAC.
            Random rnd = new Random();
            rnd.NextBytes(bytes);
            return BitConverter.ToUInt64(bytes, 0);
        }


        //-----------------------------------------------------------------
        //
        //-----------------------------------------------------------------
        public CallStatus CallStatus
        {
            get { return callStatus; }
            private set { callStatus = value; }
        }
        //-----------------------------------------------------------------
        //
        //-----------------------------------------------------------------
        private void audioRecorder_AudioDataRecordedEvent(IAudioRecorder recorder, Byte[] audioData)
        {

            // The level meter uses only the first channel's decibel value. NormalizedDecibels
            // clamps it and raises RecordedDecibelsChanged on every buffer.
            NormalizedDecibels = AudioUtil.GetDecibels(audioData,
                recorder.PCMFormat.BitSize, recorder.PCMFormat.NumberChannels)[0];


            // check to see if we need to compress into GSM format
            Byte[] data;
            if (settings.AudioCodec == AudioFormatCompression.GSM)
            {
                data = encodeToGSM(audioData);
            }
            else // just set this to be straight pcm data
            {
                data = audioData;
            }

            // The ID is rebuilt from the current source fields on each buffer. That matches the ID
            // the request and begin message used, as long as _sourceStreamId hasn't changed since
            // the reply.
            AudioID audioId = new AudioID(_sourceUserId, _sourceStreamId, _sourceMac);
            AudioStreamDataMsg audioStreamDataMsg = new AudioStreamDataMsg(audioId, audioIndex, data);
            audioIndex++;
            try
            {
                connection.Send(audioStreamDataMsg);
            }
            catch (Exception ex)
            {

                // The two known disconnection messages are matched case-insensitively and are not
                // logged. Every send failure, logged or not, still goes on to
                // IndicateTransmitError.
                switch (ex.Message.ToLower())
                {
                    case "the gateway connection isn't logged in.":
                        break;
                    case "socket closed.":
                        break;
                    default:
                        Logger.Exception(ex);
                        break;
                }//switch
                IndicateTransmitError();
            }


        }//audioRecorder_AudioDataRecordedEvent
        //---------------------------------------------------------------------
        //
        //---------------------------------------------------------------------
        private Byte[] encodeToGSM(Byte[] buffer)
        {
            // Each pair of bytes becomes one 16-bit sample in the platform's byte order. For
            // example, a 320-byte PCM buffer yields 160 samples for the encoder.
            Int16[] input = new Int16[buffer.Length / 2];
            System.Buffer.BlockCopy(buffer, 0, input, 0, buffer.Length);
            return encoder.encode(input);
        }//encodeToGSM

        //--------------------------------------------------------------------
        //
        //--------------------------------------------------------------------
        private bool hasPlayedConnectionSendError = false;

        private void IndicateTransmitError()
        {
            // Reports only the first send failure of a transmission. The flag is cleared again
            // only when a later recorder starts successfully.
            if (!hasPlayedConnectionSendError)
            {
                hasPlayedConnectionSendError = true;
                UnableToCreateRecorder();
            }//if
        }


        //----------------------------------------------------------------------
        //
        //----------------------------------------------------------------------
        private Boolean isCallInProgress()
        {
            // ret being true means the line is free. That is the case when there is no current ID,
            // when the current ID was cancelled, or when the last request never reached a
            // logged-in gateway. Despite the method's name, it returns true only when the request
            // must be refused, and it raises RequestToTransmitRejected before doing so.
            bool ret = false;
            lock (this)
            {
                if (currentAudioID != null && currentAudioID.Equals(cancelledAudioID))
                {
                    ret = true;
                }
                else if (currentAudioID == null) // means no call is going on
                {
                    ret = true;
                }
                else if (ClientWasDisconnectedOnLastRequestTransmission)
                {
                    ret = true;
                }
            }//lock
            if (!ret)
            {
                OnRequestToTransmitRejected();
                return true;
            }
            return false;
        }//isCallInProgress

        //---------------------------------------------------------------------
        //
        //---------------------------------------------------------------------
        public void RequestIntercomTransmission()
        {
            // Intercom requests go straight to RequestTransmission, so they skip the recorder
            // check and the pending-request flags that RequestToTransmit sets.
            RequestTransmission(AUDIO_DIRECTION.DIR_INTERCOM, TurboVUi.User.CreateUnknownId());
        }


        //---------------------------------------------------------------------
        //
        //---------------------------------------------------------------------
        public void RequestToTransmit(User targetSubscriber)
        {

            // Fails early, before any flag is set or any message is sent, so no deferred-stop
            // state is left behind.
            if (!AudioManager.CanCreateRecorder)
            {
                UnableToCreateRecorder();
                return;
            }

            lock (StopTransmitMutex)
            {
                // A stale stop request from an earlier attempt is cleared. Then the request is
                // marked as pending, so a StopTransmitting that arrives before the reply gets
                // deferred.
                stopTransmissionWasRequested = false;
                inRequestToTransmit = true;
            }

            // An unknown target keeps the enum's default value of 0 as its direction and leaves
            // the client-call fields unchanged.
            AUDIO_DIRECTION dir = new AUDIO_DIRECTION();

            if (!targetSubscriber.IsUnknown)
            {
                if (targetSubscriber.isClient)
                {
                    dir = AUDIO_DIRECTION.DIR_RXTX;
                    this.currentClientCall = true;
                    this.currentClientUser = targetSubscriber;
                }
                else
                {
                    dir = AUDIO_DIRECTION.DIR_MASTER_MOBILE_RXTX;
                    this.currentClientCall = false;
                    this.currentClientUser = null;
                }
            }
            RequestTransmission(dir, targetSubscriber);
        }//RequestToTransmit


        private void RequestTransmission(AUDIO_DIRECTION dir, User user)
        {
            if (isCallInProgress())
            {
                // No request goes out, so no reply will clear the pending flag.
                lock (StopTransmitMutex) inRequestToTransmit = false;
                return;
            }

            // The new stream ID is saved for the recorder callback and the reply check before the
            // counter moves on. Two requests in a row get consecutive IDs, for example 1 then 2.
            _sourceStreamId = sourceStreamID;
            AudioID audioId = new AudioID(_sourceUserId, _sourceStreamId, _sourceMac);

            sourceStreamID++;
            // Recording the ID before sending means isCallInProgress rejects further requests
            // until this one is stopped, rejected or cleared by a disconnect.
            this.currentAudioID = audioId;

            RequestToSendAudioMsg request = new RequestToSendAudioMsg(dir, user, audioId);
            // Raises ReplyToUserChanged with the current LastUser, not with the request's target.
            OnReplyToUserChanged();
            try
            {
                ClientWasDisconnectedOnLastRequestTransmission = false;
                connection.Send(request);
            }
            catch (Exception ex)
            {
                // Only this exact, case-sensitive message is handled here. Any other send failure
                // propagates to the caller.
                if (ex.Message == "The gateway connection isn't logged in.")
                {
                    OnRequestToTransmitRejected();

                    // on client call, if the connection to the gateway isn't longed in when
                    // sending this request, you have to wait for the contact to call you back
                    // when he sees that you logged in.

                    // lets keep track of this problen on a variable
                    ClientWasDisconnectedOnLastRequestTransmission = true;
                }
                else
                {
                    throw ex;
                }
            }
        }//RequestTransmission

        public void StopTransmitting()
        {

            // the following check is to resolve a bug where the it wsa calling stop
            // transmission before the call was even started. This way show the call
            // start event before it receives the finished event.
            bool startTransmission = true;
            lock (StopTransmitMutex)
            {
                // The reply hasn't arrived yet. Stopping now would let the reply's begin message
                // and recorder come after the end message, so the stop is left for the reply
                // handler.
                if (inRequestToTransmit)
                {
                    // set so that the RequestToTransmit will stop the call
                    // once it is done there.
                    stopTransmissionWasRequested = true;
                    startTransmission = false;
                }
            }

            // if there wasn't a request to trasmit in progress, come here
            // and go ahead an stop the transmission.
            if (startTransmission)
            {

                // Marking the current ID as cancelled makes isCallInProgress accept the next
                // request. It also makes a late success reply for this ID call StopTransmitting
                // again instead of starting a recorder.
                cancelledAudioID = currentAudioID;

                // Locks this and then recorderId, the same order the reply handler uses when it
                // installs a recorder.
                lock (this)
                {
                    lock (recorderId)
                    {
                        if (recorderId.Recorder != null)
                        {
                            recorderId.Recorder.Stop();
                            recorderId.Recorder.Dispose();
                            // Unsubscribing with a newly created delegate works because delegates
                            // compare equal by target and method.
                            recorderId.Recorder.AudioDataRecordedEvent -=
                                   new AudioDataRecorded(audioRecorder_AudioDataRecordedEvent);
                            recorderId.Recorder = null;
                        }
                    }//lock recorderId
                }//lock

                // A client-to-client call gets its closing status event here, because server
                // status messages are not forwarded while currentClientCall is set.
                if (currentClientCall)
                    OnCallStatusChanged(connection.CurrentUser, currentClientUser);

                currentClientCall = false;

                // Sent even when no recorder was running, so the gateway always sees the current
                // stream end.
                SendStreamEnd(currentAudioID);

                if (AfterStopTransmitting != null)
                {
                    AfterStopTransmitting(this);
                }
            }
        }//StopTransmitting

        //---------------------------------------------------------------------
        //
        //---------------------------------------------------------------------
        private void SendStreamEnd(AudioID audioID)
        {
            // Runs under the manager's lock so that the end message isn't sent in the middle of
            // the reply handler's begin-and-start sequence.
            lock (this)
            {
                AudioStreamEndMsg endMsg = new AudioStreamEndMsg(audioID);
                try
                {
                    connection.Send(endMsg);
                }
                catch (Exception ex)
                {
                    switch (ex.Message.ToLower())
                    {
                        // Only the not-logged-in message is ignored. Every other send failure is
                        // logged, and the stop goes ahead regardless.
                        case "the gateway connection isn't logged in.":
                            break;
                        default:
                            Logger.Exception(ex);
                            break;
                    }//switch
                }
            }//lock
        }//SendStreamEnd

        //---------------------------------------------------------------------
        //
        //---------------------------------------------------------------------
        private Boolean SendStreamBegin(User toUser, AudioID audioID)
        {
            // Announces 11025 Hz, 16-bit audio with the configured codec, so receivers know
            // whether the data to follow is raw PCM or GSM.
            PCMAudioFormat audioFormat = new PCMAudioFormat(11025, 16, settings.AudioCodec);

            AudioStreamBeginMsg beginMsg = new AudioStreamBeginMsg(audioID, audioFormat,
                transmitStreamType, toUser, connection.CurrentUser, 0, settings.CrossMuteID);
            try
            {
                connection.Send(beginMsg);
                return true;
            }
            catch (Exception e)
            {
                Logger.Exception(e);
                // Returning false stops the reply handler from creating a recorder. It does not
                // raise the input-device event, because createRecorder stays true.
                return false;
            }
        }//SendStreamBegin

        //---------------------------------------------------------------------
        //
        //---------------------------------------------------------------------
        private void connection_RequestToSendAudioReply(object connection,
            MessageDispatcher.MessageReceivedArgs<RequestToSendAudioReplyMsg> args)
        {
            bool stopTransmit = false;
            lock (StopTransmitMutex)
            {
                // Consumes a stop that was deferred while the request was pending. The pending
                // flag is cleared in every case, because this reply ends the request.
                if (stopTransmissionWasRequested)
                {
                    stopTransmit = true;
                    stopTransmissionWasRequested = false;
                }
                inRequestToTransmit = false;
            }

            if (stopTransmit)
            {
                // With the pending flag now clear, this call performs the real stop and sends the
                // stream end. The reply itself is ignored.
                StopTransmitting();
                return;
            }

            // this is just a diagnostic to monitor how long it's taking to
            // create the audio recorder.
            DateTime now = DateTime.Now;

            if (args.Payload.success)
            {

                // first lets still make sure we are ready to transmit
                // if not, that means the user cancelled while we were waiting
                // for a response from the gateway.
                AudioID compareID = new AudioID(_sourceUserId, _sourceStreamId, _sourceMac);

                IAudioRecorder audioRecorder = null;
                bool createRecorder = true;

                bool isCanceled = !compareID.Equals(args.Payload.audioId) ||
                    args.Payload.audioId.Equals(cancelledAudioID);

                // not cancelled, so lets go!
                if (!isCanceled)
                {
                    // if it is a request for intercom, don't respond to
                    // the authentication timewindow, just go ahead an
                    // transmit in intercom mode.
                    if (args.Payload.audioDir == AUDIO_DIRECTION.DIR_INTERCOM)
                    {
                        // The stream type chosen here goes into the begin message that
                        // SendStreamBegin sends next.
                        transmitStreamType = AudioStreamType.Intercom;
                    }
                    else
                    {
                        transmitStreamType = AudioStreamType.Normal_Transmission;
                    }

                    lock (this)
                    {
                        bool doneSending = SendStreamBegin(args.Payload.toUser, args.Payload.audioId);
                        if (doneSending)
                        {
                            // Data messages for the new stream are numbered from 0 again.
                            this.audioIndex = 0;
                            try
                            {
                                audioRecorder = AudioManager.CreateAudioRecorder();
                            }
                            catch (Exception ex)
                            {
                                audioRecorder = null;
                                Logger.Exception(ex);
                            }
                            if (audioRecorder == null)
                            {
                                UnableToCreateRecorder();
                                createRecorder = false;
                            }
                            else
                            {
                                lock (recorderId)
                                {
                                    ResetEncoder();
                                    recorderId.Recorder = audioRecorder;
                                    // The handler is attached before Start, so buffers produced as
                                    // soon as recording begins are already sent.
                                    recorderId.Recorder.AudioDataRecordedEvent +=
                                        new AudioDataRecorded(audioRecorder_AudioDataRecordedEvent);
                                    OnBeforeTransmitting();
                                    recorderId.Recorder.Start();
                                    // A recorder that exists but fails to start raises
                                    // CreateRecorderFail. createRecorder stays true, so the
                                    // input-device event is not raised.
                                    if (!recorderId.Recorder.HasBeenStarted)
                                    {
                                        UnableToCreateRecorder();
                                    }
                                    else
                                    {
                                        // Re-arms IndicateTransmitError, so send failures during
                                        // this transmission are reported once again.
                                        hasPlayedConnectionSendError = false;
                                    }
                                }//if
                            }
                        }//if
                    }//lock
                }
                else
                {
                    StopTransmitting();
                }//if
                // Raised only when the recorder could not be created, either because creation
                // threw or because it returned null.
                if (!createRecorder)
                {
                    // since the actually audio recroder thread is in the background
                    // we can't really capture any errors since it is run in the background
                    // and will "sink" any errors coming from the actual background thread
                    // so, we need to use the following to throw this event because it's the
                    // best way to capture the recorder errors.
                    
                    OnAudioInputDeviceUnavailable();
                }
            }
            else
            {

                // Rejection cancels the pending ID, so isCallInProgress allows a new request.
                cancelledAudioID = currentAudioID;
                currentClientCall = false;
                OnRequestToTransmitRejected();


            }//if


            TimeSpan span = DateTime.Now - now;
        }//connection_RequestToSendAudioReply
        //---------------------------------------------------------------------
        protected void OnReplyToUserChanged()
        {
            if (ReplyToUserChanged != null)
            {
                ReplyToUserChanged(this, LastUser);
            }
        }
        //---------------------------------------------------------------------
        protected void OnAudioOutputDeviceUnavailable()
        {
            if (AudioOutputDeviceUnavailable != null)
            {
                AudioOutputDeviceUnavailable(this);
            }
        }//OnAudioOutputDeviceUnavailable
        //---------------------------------------------------------------------
        protected void OnAudioInputDeviceUnavailable()
        {
            if (AudioInputDeviceUnavailable != null)
            {
                AudioInputDeviceUnavailable(this);
            }
        }//OnAudioInputDeviceUnavailable
        //---------------------------------------------------------------------
        //
        //---------------------------------------------------------------------
        protected void OnRecordedDecibelsChanged()
        {
            if (RecordedDecibelsChanged != null)
            {
                RecordedDecibelsChanged(this);
            }
        }//OnRecordedDecibelsChanged
        //---------------------------------------------------------------------
        //
        //---------------------------------------------------------------------
        public double NormalizedDecibels
        {
            get { return decibels; }
            private set
            {
                // The level is clamped to the range -60 to 0 dB and mapped onto 0 to 1. For
                // example, -30 dB gives 1 - (-30 / -60) = 0.5, -90 dB gives 0, and +5 dB gives 1.
                double dev = Math.Max(PERFECT_SILENCE_DB, Math.Min(0.0d, value));
                double normalized = 1 - (dev / PERFECT_SILENCE_DB);
                decibels = normalized;
                OnRecordedDecibelsChanged();
            }
        }//NormalizedDecibels

        //------------------------------------------------------------------------------
        //
        //------------------------------------------------------------------------------
        protected void OnRequestToTransmitRejected()
        {
            if (RequestToTransmitRejected != null)
            {
                RequestToTransmitRejected(this);
            }
        }//OnRequestToTransmitRejected

        //------------------------------------------------------------------------------
        //
        //------------------------------------------------------------------------------
        private void RegisterEvents()
        {
            connection.ConnectionStatusChanged +=
                new ConnectionStatusChangedHandler(connection_ConnectionStatusChanged);

            // Every incoming message type this class handles is registered here and unregistered
            // again in UnregisterEvents.
            connection.RegisterObject<RequestToSendAudioReplyMsg>(connection_RequestToSendAudioReply, false);
            connection.RegisterObject<AudioStreamBeginMsg>(connection_AudioStreamBegin, false);
            connection.RegisterObject<AudioStreamDataMsg>(connection_AudioStreamData, false);
            connection.RegisterObject<AudioStreamEndMsg>(connection_AudioStreamEnd, false);
            connection.RegisterObject<CallStatusChangeMsg>(connection_CallStatusChangeMsg, false);
        }//RegisterEvents
        //------------------------------------------------------------------------------
        //
        //------------------------------------------------------------------------------
        void connection_ConnectionStatusChanged(object sender, ClientConnectionStatus status)
        {
            if (status == ClientConnectionStatus.LoggedIn)
            {

                User user = connection.CurrentUser;
                // The user ID is refreshed on login, because the ID built in the constructor may
                // have been 0 before a user existed.
                if (connection != null && user != null)
                {
                    _sourceUserId = user.id;
                }

                // tells audio id generator to start next user id at 1,
                // since this is a new login to the server

                sourceStreamID = 1;
                audioIndex = 0;

            }
            else if (status == ClientConnectionStatus.Disconnected)
            {

                // On disconnect the recorder is stopped, every player is disposed, and both IDs
                // are cleared, so the next request is not refused as a call in progress.
                recorderId.Stop();

                lock (playerMap)
                {
                    foreach (IAudioPlayer player in playerMap.Values)
                    {
                        player.Dispose();
                    }//foreach
                    playerMap.Clear();
                }//lock


                currentAudioID = null;
                cancelledAudioID = null;

                this.CallStatus = CallStatus.Idle;
                // Set to 0 here, unlike the 1 used on login. A request made before the next login
                // would use stream ID 0.
                sourceStreamID = 0;
                audioIndex = 0;
            }//if
        }//connection_ConnectionStatusChanged

        //------------------------------------------------------------------------------
        //
        //------------------------------------------------------------------------------
        private void UnregisterEvents()
        {
            connection.ConnectionStatusChanged -=
                new ConnectionStatusChangedHandler(connection_ConnectionStatusChanged);

            connection.UnregisterObject<RequestToSendAudioReplyMsg>(connection_RequestToSendAudioReply);
            connection.UnregisterObject<AudioStreamBeginMsg>(connection_AudioStreamBegin);
            connection.UnregisterObject<AudioStreamDataMsg>(connection_AudioStreamData);
            connection.UnregisterObject<AudioStreamEndMsg>(connection_AudioStreamEnd);
            connection.UnregisterObject<CallStatusChangeMsg>(connection_CallStatusChangeMsg);
        }//UnregisterEvents

        //------------------------------------------------------------------------------
        //
        //------------------------------------------------------------------------------
        private void connection_CallStatusChangeMsg(object connection,
            MessageDispatcher.MessageReceivedArgs<CallStatusChangeMsg> args)
        {
            CALL_DIRECTION dir = args.Payload.dir;
            // The server's direction is mapped as written here, including DIR_TALKING to Receiving
            // and DIR_RECEIVING to Transmitting. Any value not listed leaves CallStatus unchanged.
            switch (dir)
            {
                case CALL_DIRECTION.DIR_NONE:
                    this.CallStatus = CallStatus.Idle;
                    break;
                case CALL_DIRECTION.DIR_SOMEONE_IS_TALKING:
                    this.CallStatus = CallStatus.HangTime;
                    break;
                case CALL_DIRECTION.DIR_REQUESTED_TO_TALK:
                    this.CallStatus = CallStatus.HangTime;
                    break;
                case CALL_DIRECTION.DIR_TALKING:
                    this.CallStatus = CallStatus.Receiving;
                    break;
                case CALL_DIRECTION.DIR_RECEIVING:
                    this.CallStatus = CallStatus.Transmitting;
                    break;
            };

            User toUser = args.Payload.toUser;
            if (args.Payload.dir == CALL_DIRECTION.DIR_TALKING ||
                args.Payload.dir == CALL_DIRECTION.DIR_SOMEONE_IS_TALKING)
            {
                // A nonzero group turns the payload's target user into that group, by changing the
                // received User object in place, before it is reported.
                if (args.Payload.group != 0)
                {
                    toUser.isGroup = true;
                    toUser.id = args.Payload.group;
                    toUser.isBase = false;
                }
            }
            // During a client-to-client call, server status messages update CallStatus but raise
            // no event.
            if (!currentClientCall)
                OnCallStatusChanged(args.Payload.fromUser, toUser);
        }//connection_CallStatusChangeMsg
        //------------------------------------------------------------------------------
        //
        //------------------------------------------------------------------------------
        private void connection_AudioStreamBegin(object socketconnection,
            MessageDispatcher.MessageReceivedArgs<AudioStreamBeginMsg> args)
        {
            AudioStreamBeginMsg beginMsg = args.Payload;

            // A stream is skipped only when a nonzero cross-mute ID is configured and the stream
            // carries that same ID. For example, with a setting of 5, a stream with ID 5 is
            // ignored and one with ID 7 plays. A setting of 0 plays every stream.
            if (settings.CrossMuteID == 0 || !(beginMsg.crossMuteId == settings.CrossMuteID))
            {
                IAudioPlayer player = null;
                bool signalUserChanged = false;
                lock (playerMap)
                {
                    // build appropriate stream
                    // key so we can find it later.
                    CallType callType = CallType.FromRadio;
                    if (!beginMsg.fromUser.isMototrboRadio)
                    {
                        callType = CallType.FromPC;
                    }
                    // A direct client-to-client call addressed to this user sets Receiving itself,
                    // because the status event is raised here and not from the server.
                    if (beginMsg.fromUser.isClient &&
                        beginMsg.toUser.isClient
                        && connection.CurrentUser.id == beginMsg.toUser.id)
                    {
                        this.CallStatus = CallStatus.Receiving;
                        OnCallStatusChanged(args.Payload.fromUser, args.Payload.toUser);
                    }

                    // A StreamId key matches on the audio ID alone, so the call type here affects
                    // volume and not lookups.
                    StreamId key = new StreamId(beginMsg.aid, callType);

                    // Only the first begin message of a stream changes LastUser and creates a
                    // player. A repeated begin message for the same ID reuses the existing player.
                    if (!playerMap.ContainsKey(key))
                    {
                        LastUser = beginMsg.fromUser;
                        signalUserChanged = true;

                        try
                        {
                            // if the format is GSM, use the specialized specialized player that decompresses.
                            if (args.Payload.audioFormat.compression == AudioFormatCompression.GSM)
                            {
                                // The GSM wrapper is used for GSM streams, so that data messages
                                // can be written to either kind of player in the same way.
                                player = new GSMDecoderAudioPlayer(this.AudioManager.CreateAudioPlayer());
                            }
                            else
                            {
                                // normal pcm player
                                player = this.AudioManager.CreateAudioPlayer();
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.Exception(ex);
                        }
                        if (player != null)
                        {

                            CallType type = args.Payload.fromUser.isMototrboRadio ?
                               CallType.FromRadio : CallType.FromPC;

                            double volume = GetVolumeFor(type);
                            player.Volume = volume;
                            playerMap[key] = player;
                            playerMap[key].Start();
                            SignalAudioGo();
                        }
                    }
                    else
                    {
                        player = playerMap[key];
                    }
                }
                // Both events are raised after the map lock is released. A null player here means
                // that player creation failed.
                if (signalUserChanged)
                {
                    OnReplyToUserChanged();
                }
                if (player == null)
                {
                    OnAudioOutputDeviceUnavailable();
                }
            }
        }//connection_AudioStreamBegin
        //------------------------------------------------------------------------------
        // returns recording player
        //------------------------------------------------------------------------------
        private IAudioPlayer GetPlayerForAudoID(AudioID audioId)
        {
            lock (playerMap)
            {
                // Looks up with FromPC but still finds FromRadio streams, because StreamId
                // equality ignores the call type.
                StreamId key = new StreamId(audioId, CallType.FromPC);
                if (playerMap.ContainsKey(key))
                {
                    return playerMap[key];
                }
            }
            return null;
        }//GetPlayerForAudoID
        //------------------------------------------------------------------------------
        //
        //------------------------------------------------------------------------------
        private void connection_AudioStreamData(object connection,
            MessageDispatcher.MessageReceivedArgs<AudioStreamDataMsg> args)
        {
            AudioStreamDataMsg streamDataMsg = args.Payload;

            IAudioPlayer player = GetPlayerForAudoID(streamDataMsg.aid);
            // Data for a stream that has no player, whether unknown, failed or already removed, is
            // dropped.
            if (player != null)
            {
                // get the data packet and actually play it.
                player.Write(streamDataMsg.data.ToArray());
            }
        }//connection_AudioStreamData
        //------------------------------------------------------------------------------
        //
        //------------------------------------------------------------------------------
        private void connection_AudioStreamEnd(object connection,
            MessageDispatcher.MessageReceivedArgs<AudioStreamEndMsg> args)
        {
            IAudioPlayer player = GetPlayerForAudoID(args.Payload.aid);
            if (player != null)
            {
                // After stopping this stream's player, the sweep removes every player that reports
                // isDone. A player that doesn't yet report it stays in the map until a later
                // sweep.
                player.Stop();
                checkRemoveDisposePlayers();
                SignalAudioStop();
            }
        }//connection_AudioStreamEnd
        //-----------------------------------------------------------
        protected void OnBeforeTransmitting()
        {
            if (BeforeTransmitting != null)
            {
                BeforeTransmitting(this);
            }
        }//OnBeforeTransmitting

        //-----------------------------------------------------------
        protected void UnableToCreateRecorder()
        {
            if (CreateRecorderFail != null)
            {
                CreateRecorderFail(this);
            }
        }//UnableToCreateRecorder

        protected void SignalAudioGo()
        {
            if (AudioGo != null)
            {
                AudioGo(this);
            }
        }
        protected void SignalAudioStop()
        {
            if (AudioStop != null)
            {
                AudioStop(this);
            }
        }
        public void Dispose()
        {
            // Unregistering first keeps incoming messages from creating new players while the
            // existing ones are disposed.
            UnregisterEvents();
            lock (playerMap)
            {
                foreach (IAudioPlayer player in playerMap.Values)
                {
                    player.Dispose();
                }//foreach
                playerMap.Clear();
            }//lock
            recorderId.Stop();
        }//Dispose

        protected void OnCallStatusChanged(User fromUser, User toUser)
        {
            if (CallStatusChanged != null)
            {
                // Reports whatever CallStatus currently holds, so callers set the status before
                // raising the event.
                CallStatusChanged(this, fromUser, toUser, CallStatus);
            }
        }//OnCallStatusChanged

        public override string ToString()
        {
            return AudioManager.ToString();
        }//ToString

        //--------------------------------------------------------------------
        //
        //--------------------------------------------------------------------
        private void checkRemoveDisposePlayers()
        {
            lock (playerMap)
            {
                // The keys are copied first, because removing from a Dictionary while enumerating
                // its Keys throws InvalidOperationException.
                StreamId[] ids = new StreamId[playerMap.Keys.Count];
                playerMap.Keys.CopyTo(ids, 0);
                foreach (StreamId id in ids)
                {
                    IAudioPlayer player = playerMap[id];
                    if (player.isDone)
                    {
                        player.Dispose();
                        playerMap.Remove(id);
                    }
                }//foreach
            }//lock

        }//checkRemoveDisposePlayers

    }//ClientCallManager
}//ns
