/*
 * Tracks Bluetooth connections through two channels and funnels both into OnConnected and
 * OnDisconnected: a broadcast receiver for ACL and adapter state changes, and a headset profile
 * proxy listener. Init must run first to store the context. ListenForConnectionChanges then
 * requests the headset proxy and registers the receiver, once per instance.
 * StopWaitForConnectionChanges unregisters and drops the receiver. OnConnected only ever carries a
 * non-null device, while a headset disconnect raises OnDisconnected with a null device.
 */
using Android.Bluetooth;
using Android.Content;
using Microsoft.AppCenter.Crashes;
using System;
using static Android.Bluetooth.BluetoothAdapter;

namespace ValneTia.Android.Bluetooth
{
    public class DroidBluetoothConnectionManager
    {
        /// <summary>
        /// Static, so the context stored by Init is shared by every instance of this class.
        /// </summary>
        private static Context context;
        private BluetoothConnectionsReceiver _bluetoothConnectionsReceiver;
        private bool isInitialized;

        public event EventHandler<BluetoothDevice> OnConnected;
        public event EventHandler<BluetoothDevice> OnDisconnected;

        private BluetoothProfileServiceListener serviceListener;

        public DroidBluetoothConnectionManager()
        {
        }

        public void Init(object context)
        {
            DroidBluetoothConnectionManager.context = (Context)context;
            isInitialized = true;
        }

        public void WaitForConnectionChanges()
        {
            var filter = new IntentFilter();

            filter.AddAction(BluetoothDevice.ActionAclConnected);
            filter.AddAction(BluetoothDevice.ActionAclDisconnectRequested);
            filter.AddAction(BluetoothDevice.ActionAclDisconnected);
            filter.AddAction(BluetoothAdapter.ActionStateChanged);
            filter.AddAction(BluetoothAdapter.ActionConnectionStateChanged);

            // Always refresh the BluetoothConnectionReceiver
            // and StopEvent delegates to avoid a concentration of
            // BluetoothConnectionReceivers or Event handler strategy problems
            _bluetoothConnectionsReceiver = new BluetoothConnectionsReceiver();
            _bluetoothConnectionsReceiver.OnDeviceConnected += DeviceConnected;
            _bluetoothConnectionsReceiver.OnDeviceDisconnected += DeviceDisconnected;
            // Before Init has run, the receiver is created and wired but not registered, so no
            // broadcasts reach it.
            if (isInitialized)
            {
                context.RegisterReceiver(_bluetoothConnectionsReceiver, filter);
            }
        }

        public void StopWaitForConnectionChanges()
        {
            if (_bluetoothConnectionsReceiver != null)
            {
                context.UnregisterReceiver(_bluetoothConnectionsReceiver);
                _bluetoothConnectionsReceiver.Dispose();
                _bluetoothConnectionsReceiver = null;
            }
        }

        /// <summary>
        /// Guards ListenForConnectionChanges so the proxy request and receiver registration happen
        /// once; StopWaitForConnectionChanges does not reset it.
        /// </summary>
        private bool _listenStarted;

        public void ListenForConnectionChanges()
        {
            if (!_listenStarted)
            {
                var adapter = DefaultAdapter;
                // With no Bluetooth adapter nothing is set up and _listenStarted stays false, so a
                // later call tries again.
                if (adapter != null)
                {
                    serviceListener = new BluetoothProfileServiceListener();
                    serviceListener.OnHeadsetConnected += HeadsetConnected;
                    serviceListener.OnHeadsetDisconnected += HeadsetDisconnected;
                    adapter.GetProfileProxy(context, serviceListener, ProfileType.Headset);

                    WaitForConnectionChanges();

                    _listenStarted = true;
                }
            }
        }

        /// <summary>
        /// Handles the situation when a headset has been connected and raises corresponding event.
        /// </summary>
        public void HeadsetConnected(object sender, BluetoothHeadset e)
        {
            try
            {
                // Only the first connected headset device is reported; any error while reading the
                // proxy is recorded and swallowed.
                if (e.ConnectedDevices != null && e.ConnectedDevices.Count > 0)
                {
                    var device = e.ConnectedDevices[0];
                    Connected(device);
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }


        public void HeadsetDisconnected(object sender, EventArgs e)
        {
            // The headset listener supplies no device, so subscribers receive null here;
            // DroidBluetoothManager ignores such null-device disconnects.
            Disconnected(null);
        }

        public void DeviceConnected(object sender, BluetoothDevice device)
        {
            Connected(device);
        }
        public void DeviceDisconnected(object sender, BluetoothDevice device)
        {
            Disconnected(device);
        }

        private void Connected(BluetoothDevice device)
        {
            // A null device never raises OnConnected.
            if (device != null && OnConnected != null)
            {
                OnConnected(this, device);

            }
        }

        private void Disconnected(BluetoothDevice device)
        {
            // Like Connected, this raises only when someone subscribed.
            OnDisconnected?.Invoke(this, device);
        }
    }
}
