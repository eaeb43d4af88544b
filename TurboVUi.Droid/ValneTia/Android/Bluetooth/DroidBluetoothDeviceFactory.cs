/*
 * Builds DroidBluetoothDevice wrappers for bonded Android devices and caches them in a static
 * list, so a device with the same address and name maps back to the same wrapper. GetBondedDevices
 * filters the bonded set down to push-to-talk candidates or the device the user picked.
 */
using Android.Bluetooth;
using Android.Runtime;
using Microsoft.AppCenter.Crashes;
using System;
using System.Collections.Generic;
using TurboVUiAppController;


namespace ValneTia.Android.Bluetooth
{
    public class DroidBluetoothDeviceFactory
    {
        public DroidBluetoothDeviceFactory(DroidBluetoothConnectionManager connectionManager)
        {
            _connectionManager = connectionManager;
        }

        public List<DroidBluetoothDevice> GetBondedDevices()
        {
            var list = new List<DroidBluetoothDevice>();

            try
            {
                var adapter = BluetoothAdapter.DefaultAdapter;
                if (adapter != null)
                {
                    foreach (var device in adapter.BondedDevices)
                    {
                        var bdevice = CreateFromBluetoothDevice(device);
                        bool isPTT = false;
                        // A name containing APTT in any letter case, e.g. "aptt-one", marks a PTT
                        // candidate; a null name is treated as empty.
                        if( (bdevice.Name ?? "").ToUpper().Contains("APTT"))
                        {
                            isPTT = true;
                        }
                        bool valid = false;
                        if (isPTT && bdevice.NeedsSCOLink)
                        {
                            valid = true;
                        }

                        // override valid setting by user preference
                        if (TurboVUIClient.Instance.ClientPreferences.UseBluetoothPtt && bdevice.Address == TurboVUIClient.Instance.ClientPreferences.BluetoothPttUuid)
                        {
                            valid = true;
                        }

                        if (valid) list.Add(bdevice);
                    }
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }

            return list;
        }

        public DroidBluetoothDevice CreateFromBluetoothDevice(BluetoothDevice device)
        {
            // Lookup is linear over the static cache and matches on both address and name, so a
            // renamed device gets a new wrapper.
            foreach (var dbd in DroidBluetoothDeviceList)
            {
                if (device.Address == dbd.Address && device.Name == dbd.Name)
                {
                    return dbd;
                }

            }
            var droidBd = new DroidBluetoothDevice(device);
            // Cached wrappers return early above, so each wrapper is subscribed to the connection
            // manager's events exactly once.
            _connectionManager.OnConnected += droidBd.doConnected;
            _connectionManager.OnDisconnected += droidBd.doDisconnected;
            DroidBluetoothDeviceList.Add(droidBd);
            return droidBd;
        }

        /// <summary>
        /// Static, so the cache is shared by every factory instance, even ones given a different
        /// connection manager.
        /// </summary>
        static List<DroidBluetoothDevice> DroidBluetoothDeviceList = new List<DroidBluetoothDevice>();
        DroidBluetoothConnectionManager _connectionManager;
    }
}
