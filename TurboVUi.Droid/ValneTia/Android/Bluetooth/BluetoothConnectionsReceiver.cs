using System;
using Android.Bluetooth;
using Android.Content;

namespace ValneTia.Android.Bluetooth
{
    /// <summary>
    /// Registered at run time by the connection manager for the ACL broadcasts: a device that
    /// connects or disconnects is reported with the device the broadcast carries.
    /// </summary>
    [BroadcastReceiver]
    public class BluetoothConnectionsReceiver : BroadcastReceiver
    {
        public event EventHandler<BluetoothDevice> OnDeviceConnected;
        public event EventHandler<BluetoothDevice> OnDeviceDisconnected;

        public override void OnReceive(Context context, Intent intent)
        {
            var device = (BluetoothDevice)intent.GetParcelableExtra(BluetoothDevice.ExtraDevice);
            if (intent.Action == BluetoothDevice.ActionAclConnected)
                OnDeviceConnected?.Invoke(this, device);
            else if (intent.Action == BluetoothDevice.ActionAclDisconnected)
                OnDeviceDisconnected?.Invoke(this, device);
        }
    }

    /// <summary>
    /// Receives the headset profile proxy: its arrival reports the headsets connected then, and its
    /// loss a disconnect.
    /// </summary>
    public class BluetoothProfileServiceListener : Java.Lang.Object, IBluetoothProfileServiceListener
    {
        public event EventHandler<BluetoothHeadset> OnHeadsetConnected;
        public event EventHandler OnHeadsetDisconnected;

        public void OnServiceConnected(ProfileType profile, IBluetoothProfile proxy)
        {
            if (profile == ProfileType.Headset)
                OnHeadsetConnected?.Invoke(this, (BluetoothHeadset)proxy);
        }

        public void OnServiceDisconnected(ProfileType profile)
        {
            if (profile == ProfileType.Headset)
                OnHeadsetDisconnected?.Invoke(this, EventArgs.Empty);
        }
    }
}
