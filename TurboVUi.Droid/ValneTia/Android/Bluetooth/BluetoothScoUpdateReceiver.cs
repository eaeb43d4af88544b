/*
 * Listens for the audio system's SCO audio state broadcast and turns it into two plain events, one
 * when the SCO link reports connected and one when it reports disconnected. Every other state,
 * such as connecting or error, is ignored, so subscribers only ever see the two settled states.
 */
using System;
using Android.Content;
using Android.Media;

namespace ValneTia.Android.Bluetooth
{
    [BroadcastReceiver]
    public class BluetoothScoUpdateReceiver : BroadcastReceiver
    {
        public BluetoothScoUpdateReceiver()
        {
        }

        public event EventHandler OnScoConnected;
        public event EventHandler OnScoDisconnected;

        public override void OnReceive(Context context, Intent intent)
        {
            if (intent.Action == AudioManager.ActionScoAudioStateUpdated)
            {
                // Possible values:
                //// SCO_AUDIO_STATE_DISCONNECTED
                //// SCO_AUDIO_STATE_CONNECTED
                //// SCO_AUDIO_STATE_CONNECTING
                //// SCO_AUDIO_STATE_ERROR
                var state = (ScoAudioState)intent.GetIntExtra(AudioManager.ExtraScoAudioState, -1);

                // A missing extra yields -1 and falls into the default branch, like any state
                // other than connected or disconnected, so nothing is raised.
                switch (state)
                {
                    case ScoAudioState.Connected:
                        if (OnScoConnected != null)
                        {
                            OnScoConnected(this, new EventArgs());
                        }
                        break;
                    case ScoAudioState.Disconnected:
                        if (OnScoDisconnected != null)
                        {
                            OnScoDisconnected(this, new EventArgs());
                        }
                        break;
                    default:

                        break;
                }
            }
        }
    }
}
