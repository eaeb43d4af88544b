/*
 * Implements IBluetoothManager on Android by combining a device factory, a connection manager and
 * an SCO audio manager. Init wires them once: it primes the factory's cache of bonded devices,
 * subscribes to connect and disconnect events, and starts listening. When a device connects it
 * becomes the active device, audio is routed to Bluetooth or the speakerphone by preference, and
 * an SPP link is opened when a connection test or the user's chosen PTT device calls for it.
 * Listeners get OnBeforeActiveDeviceChanged before and OnActiveDeviceChanged after each switch.
 */
using Android.Bluetooth;
using Android.Content;
using ValneTia.Bluetooth;
using Microsoft.AppCenter.Crashes;
using System;
using System.Collections.Generic;
using TurboVUiAppController;

namespace ValneTia.Android.Bluetooth
{
    public class DroidBluetoothManager : IBluetoothManager, IDisposable
    {
        public String PttProcessorCommandDebugHistory
        {
            get;
            set;
        }

        /// <summary>
        /// Static, shared by all instances and overwritten by each instance's first Init.
        /// </summary>
        private static Context context;
        private DroidBluetoothDeviceFactory bluetoothDeviceFactory;
        private DroidBluetoothDevice _activeBluetoothDevice;
        private bool _isInitialized;
        private bool _isLive;

        public event EventHandler OnBeforeActiveDeviceChanged;
        public event EventHandler OnActiveDeviceChanged;

        /// <summary>
        /// Both helpers are created with the manager, so the SCO manager's one-second reconnect
        /// timer is already running before Init.
        /// </summary>
        DroidBluetoothScoManager scoManager = new DroidBluetoothScoManager();
        DroidBluetoothConnectionManager connectionManager = new DroidBluetoothConnectionManager();

        public DroidBluetoothManager()
        {
        }

        public void Init(object context)
        {
            // Repeated calls are ignored, so events are subscribed once per instance.
            if (!_isInitialized)
            {
                _isInitialized = true;
                DroidBluetoothManager.context = (Context)context;

                bluetoothDeviceFactory = new DroidBluetoothDeviceFactory(connectionManager);
                // The returned list is discarded; the call fills the factory's static wrapper
                // cache and subscribes each new wrapper to connection events.
                bluetoothDeviceFactory.GetBondedDevices();

                connectionManager.OnConnected += BluetoothConnected;
                connectionManager.OnDisconnected += BluetoothDisconnected;

                // This must precede ListenForConnectionChanges, which uses the stored context for
                // the profile proxy and the receiver registration.
                connectionManager.Init(context);

                connectionManager.ListenForConnectionChanges();

                scoManager.Init(context);
            }
        }

        public void ListenForConnectionChanges()
        {
            connectionManager.ListenForConnectionChanges();
        }

        public void StopListeningForConnectionChanges()
        {
            connectionManager.StopWaitForConnectionChanges();
        }

        public IBluetoothDevice ActiveDevice
        {
            get { return _activeBluetoothDevice; }
        }

        public bool IsLive
        {
            get { return _isLive; }
        }

        public bool BluetoothDeviceNeedsSCOLink
        {
            get
            {
                bool needsSCO = false;
                // With no active device this reports false.
                if (_activeBluetoothDevice != null)
                {
                    needsSCO = _activeBluetoothDevice.NeedsSCOLink;
                }
                return needsSCO;
            }
        }

        public void OpenBluetoothSettings()
        {
            try
            {
                context.StartActivity(new Intent(global::Android.Provider.Settings.ActionBluetoothSettings));
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        public List<IBluetoothDevice> BondedDeviceList()
        {
            var list = new List<IBluetoothDevice>();
            try
            {
                foreach (var dev in bluetoothDeviceFactory.GetBondedDevices())
                {
                    list.Add(dev);
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
            return list;
        }

        public void BluetoothGoLive()
        {
            _isLive = true;
            // Either branch sets the audio route: Bluetooth SCO when the preference is on,
            // otherwise the speakerphone with any SCO link forced down.
            if (TurboVUIClient.Instance.ClientPreferences.UseBluetoothForAudio)
            {
                scoManager.SetBluetoothOut();
                scoManager.StartSco();
            }
            else
            {
                // 1.0.126 - calls are lost after a few minutes, setting SpeakerPhone should make sure nothing lost
                scoManager.SetSpeakerPhoneOut(true);

            }
        }

        public void BluetoothStopLive()
        {
            // Only clears the flag; audio routing and the SCO link are left as they are.
            _isLive = false;
        }

        public void SetAudioToSpeakerPhone()
        {
            if (!TurboVUIClient.Instance.ClientPreferences.UseBluetoothForAudio)
                scoManager.SetSpeakerPhoneOut(true);
        }

        private void BluetoothConnected(object sender, BluetoothDevice device)
        {
            // The before event fires even when the same device reconnects, since no comparison
            // with the current active device is made.
            doBeforeActiveDeviceChanged();
            _activeBluetoothDevice = bluetoothDeviceFactory.CreateFromBluetoothDevice(device);

            // Devices that need no SCO link leave audio routing unchanged here.
            if (_activeBluetoothDevice.NeedsSCOLink)
            {
                if (TurboVUIClient.Instance.ClientPreferences.UseBluetoothForAudio)
                {
                    scoManager.SetBluetoothOut();
                    scoManager.StartSco();
                }
                else
                {
                    scoManager.SetSpeakerPhoneOut();
                }
            }

            // We need SPP Connection for PTT button presses in various
            //      test, PTT hardware button, or user configured device.
            // So, if any of these conditions are true, we need
            // to connect.

            //  test?
            bool needsSppConnect = false;
            if (_activeBluetoothDevice.InConnectionTest)
            {
                needsSppConnect = true;
            }

            //  user opted-in and selected specific PTT device?
            if (TurboVUIClient.Instance.ClientPreferences.UseBluetoothPtt &&
                TurboVUIClient.Instance.ClientPreferences.BluetoothPttUuid == _activeBluetoothDevice.Address)
            {
                needsSppConnect = true;
            }

            if (needsSppConnect)
            {
                _activeBluetoothDevice.ConnectSpp();
            }

            doActiveDeviceChanged();
        }

        private void BluetoothDisconnected(object sender, BluetoothDevice device)
        {
            // Disconnects for other devices, or with a null device as sent for headset profile
            // events, leave the active device in place.
            if (device != null &&
                _activeBluetoothDevice != null &&
                device.Name == _activeBluetoothDevice.Name &&
                device.Address == _activeBluetoothDevice.Address)
            {
                doBeforeActiveDeviceChanged();
                // SPP and SCO are torn down before the after event, so ActiveDevice already
                // returns null when OnActiveDeviceChanged fires.
                _activeBluetoothDevice.DisconnectSpp();
                _activeBluetoothDevice = null;
                scoManager.StopSco();
                doActiveDeviceChanged();
            }
        }

        private void doBeforeActiveDeviceChanged()
        {
            if (OnBeforeActiveDeviceChanged != null)
            {
                OnBeforeActiveDeviceChanged(this, new EventArgs());
            }
        }

        private void doActiveDeviceChanged()
        {
            if (OnActiveDeviceChanged != null)
            {
                OnActiveDeviceChanged(this, new EventArgs());
            }
        }

        public void BeginBleSearch()
        {
        }

        public void EndBleSearch()
        {
        }

        public event EventHandler<IBluetoothDevice> OnBleDeviceFound;

        public event EventHandler OnBleSearchComplete;


        public void OnAppInForeground()
        {
            // Restarts the SCO reconnect timer if it has stopped, so its ticks resume re-applying
            // audio routing.
            scoManager.checkRestartReconnectTimer();
        }


        public void Dispose()
        {
            // Unsubscribes from connection events so this instance no longer reacts to connects or
            // disconnects.
            if (connectionManager!= null)
            {
                connectionManager.OnConnected -= BluetoothConnected;
                connectionManager.OnDisconnected -= BluetoothDisconnected;
            }
        }
    }
}
