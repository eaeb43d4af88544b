/*
 * Controls whether call audio goes over a Bluetooth SCO link or the speakerphone, and keeps that
 * choice in force. A one-second repeating timer, started in the constructor, compares the wanted
 * state set by StartSco and StopSco with the SCO state reported by BluetoothScoUpdateReceiver, and
 * re-applies routing when they drift apart. Init stores the shared context and registers that
 * receiver; before Init, the routing calls do nothing. Errors from the audio system are swallowed
 * throughout.
 */
using System;
using Android.Content;
using Android.Media;
using TurboVUiAppController;
using Application = Android.App.Application;
using System.Timers;

namespace ValneTia.Android.Bluetooth
{
    public class DroidBluetoothScoManager
    {
        public DroidBluetoothScoManager()
        {
            initReconnectTimer();
        }
        private void initReconnectTimer()
        {
            // AutoReset makes it tick every 1000 ms on a thread-pool thread, so checks run off the
            // main thread.
            _scoReconnectTimer = new Timer(1000);
            _scoReconnectTimer.Elapsed += _scoReconnectTimer_Elapsed;
            _scoReconnectTimer.AutoReset = true;
            _scoReconnectTimer.Start();
        }
        private void _scoReconnectTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            checkIfScoNeedsConnected();
        }

        public void checkRestartReconnectTimer()
        {
            // A null timer is replaced by a fresh running one; a stopped timer is restarted below.
            if (_scoReconnectTimer == null)
            {
                initReconnectTimer();
                return;
            }

            if (!_scoReconnectTimer.Enabled)
            {
                // Removing before adding keeps exactly one Elapsed handler attached, so restarts
                // never double the checks.
                _scoReconnectTimer.Elapsed -= _scoReconnectTimer_Elapsed;
                _scoReconnectTimer.Elapsed += _scoReconnectTimer_Elapsed;
                _scoReconnectTimer.AutoReset = true;
                _scoReconnectTimer.Start();
            }
        }

        /// <summary>
        /// Both are passed to the hidden AudioSystem.setForceUse call in SetSpeakerPhoneOut.
        /// </summary>
        const int FOR_MEDIA = 1;
        const int FORCE_SPEAKER = 1;

        /// <summary>
        /// Static, so the context from the latest Init is shared by all instances.
        /// </summary>
        private static Context context = null;
        private bool isInitialized = false;

        BluetoothScoUpdateReceiver _scoUpdateReceiver;

        public void Init(object context)
        {
            DroidBluetoothScoManager.context = (Context)context;
            isInitialized = true;
            StartScoAudioStateUpdatedReceiver();
        }

        private void StartScoAudioStateUpdatedReceiver()
        {
            try
            {
                if (isInitialized)
                {
                    _scoUpdateReceiver = new BluetoothScoUpdateReceiver();

                    _scoUpdateReceiver.OnScoConnected += _scoUpdateReceiver_OnScoConnected;
                    _scoUpdateReceiver.OnScoDisconnected += _scoUpdateReceiver_OnScoDisconnected;

                    var filter = new IntentFilter();

                    // Possible values:
                    //// SCO_AUDIO_STATE_DISCONNECTED
                    //// SCO_AUDIO_STATE_CONNECTED
                    //// SCO_AUDIO_STATE_CONNECTING
                    //// SCO_AUDIO_STATE_ERROR
                    filter.AddAction(AudioManager.ActionScoAudioStateUpdated);

                    Application.Context.RegisterReceiver(_scoUpdateReceiver, filter);

                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Set by StartSco and cleared by StopSco; the timer uses it to re-request SCO after the
        /// link drops.
        /// </summary>
        private bool _WantScoOn = false;
        /// <summary>
        /// Mirrors the last connected or disconnected broadcast and stays false until the first one
        /// arrives.
        /// </summary>
        private bool _scoIsConnected = false;
        private Timer _scoReconnectTimer;

        private void _scoUpdateReceiver_OnScoDisconnected(object sender, EventArgs e)
        {
            _scoIsConnected = false;
        }

        private void _scoUpdateReceiver_OnScoConnected(object sender, EventArgs e)
        {
            _scoIsConnected = true;
        }

        private void checkIfScoNeedsConnected()
        {
            // With Bluetooth audio on and SCO wanted, the link is re-requested on each tick, e.g.
            // every second after a headset drops SCO; with it off, a connected SCO link is pushed
            // back to the speakerphone.
            if (TurboVUIClient.Instance.ClientPreferences.UseBluetoothForAudio)
            {
                if (_WantScoOn)
                {
                    StartBluetoothSCOLink();
                }
            }
            else
            {
                if (_scoIsConnected)
                {
                    SetSpeakerPhoneOut();
                }

            }
        }

        public void StartSco()
        {
            _WantScoOn = true;
            StartBluetoothSCOLink();
        }

        public void StopSco()
        {
            _WantScoOn = false;
            StopBluetoothSCOLink();
        }

        private void StartBluetoothSCOLink()
        {
            try
            {
                if (isInitialized)
                {
                    if (TurboVUIClient.Instance.ClientPreferences.UseBluetoothForAudio)
                    {
                        var audiomanager = (AudioManager)context.GetSystemService(Context.AudioService);

                        // Skips starting SCO when the receiver already reports it connected, but
                        // still forces communication mode and turns the speakerphone off.
                        if (!_scoIsConnected)
                        {
                            audiomanager.StartBluetoothSco();
                            audiomanager.BluetoothScoOn = true;
                        }
                        audiomanager.Mode = Mode.InCommunication;
                        audiomanager.SpeakerphoneOn = false;
                    }

                }
            }
            catch (System.Exception)
            {
            }
        }

        public void SetSpeakerPhoneOut(bool forceScoDisconnect = false)
        {
            try
            {
                if (isInitialized)
                {
                    var audiomanager = (AudioManager)context.GetSystemService(Context.AudioService);

                    // Tears SCO down when asked to, or when either the receiver or the audio
                    // manager says it is on.
                    if (forceScoDisconnect || _scoIsConnected || audiomanager.BluetoothScoOn)
                    {
                        audiomanager.StopBluetoothSco();
                        audiomanager.BluetoothScoOn = false;
                    }
                    audiomanager.SpeakerphoneOn = true;


                    // Reflection on the hidden android.media.AudioSystem class forces media output
                    // to the speaker; if that lookup throws, the speakerphone is already on and
                    // the error is swallowed.
                    var audiosystem = Java.Lang.Class.ForName("android.media.AudioSystem");
                    //later retrieve the setForceUse method

                    var forceUse = audiosystem.GetMethod("setForceUse", Java.Lang.Integer.Type, Java.Lang.Integer.Type);
                    forceUse.Invoke(null, FOR_MEDIA, FORCE_SPEAKER);

                }
            }

            catch (System.Exception)
            {
            }
        }

        public void SetBluetoothOut()
        {
            try
            {
                if (isInitialized)
                {
                    var audiomanager = (AudioManager)context.GetSystemService(Context.AudioService);
                    // Starts SCO unless both the receiver and the audio manager agree it is on;
                    // unlike StartBluetoothSCOLink, this ignores the preference and leaves the
                    // mode alone.
                    if (!_scoIsConnected || !audiomanager.BluetoothScoOn)
                    {
                        audiomanager.StartBluetoothSco();
                        audiomanager.BluetoothScoOn = true;
                    }
                    audiomanager.SpeakerphoneOn = false;
                }
            }
            catch
            {
            }
        }

        private void StopBluetoothSCOLink()
        {
            try
            {
                if (isInitialized)
                {

                    // With Bluetooth audio off, StopSco only clears _WantScoOn.
                    if (TurboVUIClient.Instance.ClientPreferences.UseBluetoothForAudio)
                    {
                        var audiomanager = (AudioManager)context.GetSystemService(Context.AudioService);
                        if (_scoIsConnected)
                        {
                            audiomanager.StopBluetoothSco();
                            audiomanager.BluetoothScoOn = false;
                        }

                        // After SCO ends, the mode returns to normal and audio goes to the
                        // speakerphone.
                        audiomanager.Mode = Mode.Normal;
                        audiomanager.SpeakerphoneOn = true;
                    }

                }
            }
            catch
            {
            }
        }
    }
}
