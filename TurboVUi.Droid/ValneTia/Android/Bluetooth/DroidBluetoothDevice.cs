/*
 * Wraps one Android Bluetooth device for the app. It reports the device's identity, bond state and
 * advertised service UUIDs, keeps a connected flag, and owns at most one RFCOMM socket opened on
 * the serial port profile UUID. Bytes read from that socket go into a PttAtProcessor, and the
 * processor's AT-command and PTT events are raised again with this object as sender. PTT events
 * pass only while the Bluetooth manager is live or a connection test is running. Socket connect
 * and disconnect events are relayed the same way, while the device-level connected flag is set
 * from outside by SetDeviceIsConnected or by the doConnected/doDisconnected handlers. Dispose
 * closes the socket and unhooks the processor.
 */
using System;
using System.Collections.Generic;
using Android.Bluetooth;
using ValneTia.Bluetooth;
using TurboVUiAppController;
using Microsoft.AppCenter.Crashes;

namespace ValneTia.Android.Bluetooth
{

    public class DroidBluetoothDevice : IBluetoothDevice, IDisposable
    {
        /// <summary>
        /// Assigned only in the constructor, where it is set to false.
        /// </summary>
        private bool _isBle;
        public bool IsBle => _isBle;

        /// <summary>
        /// Set once by the constructor. Name, Address, the bond and type properties and the
        /// doConnected/doDisconnected handlers dereference it without a null check, so a null
        /// device makes them throw.
        /// </summary>
        public BluetoothDevice _bluetoothDevice = null;

        public PttAtProcessor PttProcessor => _pttProcessor;

        /// <summary>
        /// The match list is rebuilt on every read. The property is true when the device advertises
        /// any of the three audio profiles, and false when it advertises none, reports no UUIDs, or
        /// the lookup throws.
        /// </summary>
        public bool NeedsSCOLink
        {
            get
            {
                List<string> matchUuids = new List<string>();
                matchUuids.Add(BluetoothServiceProtocol.HSP); // Headset Profile
                matchUuids.Add(BluetoothServiceProtocol.HFP); // Handsfree Device
                matchUuids.Add(BluetoothServiceProtocol.A2DP); // AudioSink
                return hasAnyOfProfileUUIDs(matchUuids);
            }
        }
        private PttAtProcessor _pttProcessor = new PttAtProcessor();
        /// <summary>
        /// Makes the first SetDeviceIsConnected call raise an event even if the value equals the
        /// current flag, so listeners learn the starting state.
        /// </summary>
        private bool _isInitialConnectedState = true;

        /// <summary>
        /// The processor handlers attached here stay for the object's lifetime; Dispose removes
        /// them.
        /// </summary>
        public DroidBluetoothDevice(BluetoothDevice bluetoothDevice)
        {
            _isBle = false;
            _bluetoothDevice = bluetoothDevice;

            _pttProcessor.OnDeviceSentATCommand += PttProcessorDeviceSentATCommand;
            _pttProcessor.OnPTTDown += PttProcessorPTTDown;
            _pttProcessor.OnPTTUp += PttProcessorPTTUp;
        }

        public string Name => _bluetoothDevice.Name;

        public string Address => _bluetoothDevice.Address;

        public string Title => _bluetoothDevice.Name;

        public string Detail => _bluetoothDevice.Address;

        public bool IsBonded => (_bluetoothDevice.BondState == Bond.Bonded);

        public bool IsBonding => (_bluetoothDevice.BondState == Bond.Bonding);

        /// <summary>
        /// A dual-mode device counts as both classic and low energy, so this and
        /// IsLowEnergyDeviceType can both be true.
        /// </summary>
        public bool IsClassicDeviceType => (_bluetoothDevice.Type == BluetoothDeviceType.Classic || _bluetoothDevice.Type == BluetoothDeviceType.Dual);

        public bool IsLowEnergyDeviceType => (_bluetoothDevice.Type == BluetoothDeviceType.Le || _bluetoothDevice.Type == BluetoothDeviceType.Dual);

        public bool IsConnected => _isConnected;

        /// <summary>
        /// The socket sets its connected flag on its reader thread only after the connect
        /// completes, so this reads false during a connect that has just been started.
        /// </summary>
        public bool IsPTTConnected
        {
            get
            {
                bool isPTTConnected = false;
                if (_pttRfCommSocket != null)
                {
                    if (_pttRfCommSocket.IsRfCommConnected)
                    {
                        isPTTConnected = true;
                    }
                }

                return isPTTConnected;
            }
        }

        public event EventHandler<string> OnDeviceConnected;

        public event EventHandler<string> OnDeviceDisconnected;

        public event EventHandler<RfCommConnectionEventArgs> OnDeviceRfCommConnected;

        public event EventHandler<RfCommConnectionEventArgs> OnDeviceRfCommDisconnected;

        public event EventHandler<string> OnDeviceSentATCommand;

        public event EventHandler<string> OnPTTDown;

        public event EventHandler<string> OnPTTUp;

        public event EventHandler<string> OnDeviceVendorSpecificHeadsetEvent;

        public event EventHandler<BleConnectionEventArgs> OnDeviceBleConnected;
        public event EventHandler<BleConnectionEventArgs> OnDeviceBleDisconnected;

        /// <summary>
        /// Each UUID is taken from the device's reported list and converted with ToString. The
        /// result is an empty list when the device reports none or the call throws, and the
        /// exception is swallowed.
        /// </summary>
        public List<string> ServiceClassList
        {
            get
            {
                List<string> serviceClasses = new List<string>();
                try
                {
                    if (_bluetoothDevice.GetUuids() != null)
                    {
                        foreach (global::Android.OS.ParcelUuid uuid in _bluetoothDevice.GetUuids())
                        {
                            serviceClasses.Add(uuid.Uuid.ToString());
                        }
                    }
                }
                catch (Exception)
                {
                }

                return serviceClasses;
            }
        }

        public bool HasSerialPortProfile => (hasProfileUUID(BluetoothServiceProtocol.SPP)); // Serial Port Profile

        public bool HasHeadsetProfile => (hasProfileUUID(BluetoothServiceProtocol.HSP));

        /// <summary>
        /// Both sides are lowercased, so the match ignores case. For example, a wanted "AB-CD"
        /// matches a reported "ab-cd". Any exception, including one from a null entry in
        /// matchUuids, is sent to Crashes.TrackError and gives false.
        /// </summary>
        public bool hasAnyOfProfileUUIDs(List<string> matchUuids)
        {
            try
            {
                List<string> lowCaseMatches = new List<string>();
                foreach (string u in matchUuids)
                {
                    lowCaseMatches.Add(u.ToLower());
                }

                if (_bluetoothDevice != null)
                {
                    global::Android.OS.ParcelUuid[] uuids = _bluetoothDevice.GetUuids();
                    if (uuids != null)
                    {
                        foreach (global::Android.OS.ParcelUuid uuid in uuids)
                        {
                            if (uuid != null)
                            {
                                if (lowCaseMatches.Contains(uuid.ToString().ToLower()))
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                Crashes.TrackError(ex);
            }

            return false;
        }


        /// <summary>
        /// Does the same lowercase comparison as hasAnyOfProfileUUIDs, but for one UUID. A null
        /// matchUuid throws inside the try and so returns false after being tracked.
        /// </summary>
        public bool hasProfileUUID(string matchUuid)
        {
            try
            {
                if (_bluetoothDevice != null)
                {
                    global::Android.OS.ParcelUuid[] uuids = _bluetoothDevice.GetUuids();
                    if (uuids != null)
                    {
                        foreach (global::Android.OS.ParcelUuid uuid in uuids)
                        {
                            if (uuid != null)
                            {
                                if (uuid.ToString().ToLower() == matchUuid.ToLower())
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
            return false;
        }



        /// <summary>
        /// Raises an event only when the value changes, or on the very first call. For example, a
        /// first call with false raises OnDeviceDisconnected even though the flag was already
        /// false, and a second false call raises nothing. doConnected and doDisconnected do not
        /// clear _isInitialConnectedState, so the first call here still raises even after they have
        /// run.
        /// </summary>
        public void SetDeviceIsConnected(bool isConnected)
        {
            bool oldIsConnected = _isConnected;
            _isConnected = isConnected;
            if (oldIsConnected != isConnected || _isInitialConnectedState == true)
            {
                _isInitialConnectedState = false;
                if (_isConnected == true && OnDeviceConnected != null)
                {
                    OnDeviceConnected(this, "Device Connected");
                }

                if (_isConnected == false && OnDeviceDisconnected != null)
                {
                    OnDeviceDisconnected(this, "Device Disconnected");
                }
            }
        }

        public bool InConnectionTest => _inConnectionTest;

        private bool _inConnectionTest = false;
        /// <summary>
        /// The flag lets PTT events through while the manager is not live. It stays set until
        /// StopConnectionTest, even if ConnectSpp fails. A true result means a connect was started
        /// or already up, not that the link is ready.
        /// </summary>
        public bool StartConnectionTest()
        {
            _inConnectionTest = true;
            if (ConnectSpp() == true)
            {
                return true;
            }
            return false;
        }

        public bool StopConnectionTest()
        {
            _inConnectionTest = false;
            return true;
        }
        public bool DisconnectSpp()
        {
            bool ret = false;
            try
            {
                detachRfCommSocket();
                ret = true;
            }
            catch (Exception ex)
            {
                ret = false;
            }

            return ret;
        }

        /// <summary>
        /// Returns true when the link is already up or a new connect has been started. The result
        /// of the connect attempt arrives later through OnDeviceRfCommConnected.
        /// </summary>
        public bool ConnectSpp()
        {
            bool ret = false;
            try
            {
                bool isAlreadyConnected = false;
                if (_pttRfCommSocket != null)
                {
                    if(_pttRfCommSocket.IsRfCommConnected == true)
                    {
                        isAlreadyConnected = true;
                    }
                }
                
                if (isAlreadyConnected == false)
                {
                    // A new socket replaces any earlier one that is not connected; the earlier one
                    // is closed and loses its handlers first.
                    detachRfCommSocket();
                    _pttRfCommSocket = new DroidBluetoothRfcommSocket(_bluetoothDevice, BluetoothServiceProtocol.SPP);

                    // The handlers are attached before ConnectRfCommSocketAsClient starts the
                    // reader thread, so the first connected event and the first bytes reach this
                    // object.
                    _pttRfCommSocket.OnByteRead += PTTByteRead;

                    _pttRfCommSocket.OnRfCommConnected += _rfCommSocket_OnRfCommConnected;
                    _pttRfCommSocket.OnRfCommDisconnected += _rfCommSocket_OnRfCommDisconnected;

                    _pttRfCommSocket.ConnectRfCommSocketAsClient();
                }

                ret = true;

            }
            catch (Exception ex)
            {
                ret = false;
            }

            return ret;
        }

        /// <summary>
        /// This runs on the socket's reader thread, so subscribers to OnDeviceRfCommConnected get
        /// it off the UI thread.
        /// </summary>
        private void _rfCommSocket_OnRfCommConnected(object sender, RfCommConnectionEventArgs e)
        {
            if (OnDeviceRfCommConnected != null)
            {
                OnDeviceRfCommConnected(this, e);
            }
        }

        /// <summary>
        /// This is called either from the socket's reader thread or from the Task.Run started in
        /// DisconnectFromRfcommSocket.
        /// </summary>
        private void _rfCommSocket_OnRfCommDisconnected(object sender, RfCommConnectionEventArgs e)
        {
            if (OnDeviceRfCommDisconnected != null)
            {
                OnDeviceRfCommDisconnected(this, e);
            }
        }

        /// <summary>
        /// Does nothing when no socket exists. It clears the field at the end, so the next
        /// ConnectSpp always builds a fresh socket.
        /// </summary>
        private void detachRfCommSocket()
        {
            if (_pttRfCommSocket != null)
            {
                try
                {
                    // Closed and disposed whether connected, still connecting or failed, so a
                    // pending connect cannot hold the link open.
                    _pttRfCommSocket.DisconnectFromRfcommSocket();
                    _pttRfCommSocket.Dispose();
                }
                catch (Exception e)
                {

                }
                try
                {
                    _pttRfCommSocket.OnByteRead -= PTTByteRead;
                    _pttRfCommSocket.OnRfCommConnected -= _rfCommSocket_OnRfCommConnected;
                    _pttRfCommSocket.OnRfCommDisconnected -= _rfCommSocket_OnRfCommDisconnected;

                    _pttRfCommSocket = null;
                }
                catch (Exception ex)
                {

                }
            }
        }


        /// <summary>
        /// Called once per byte on the socket's reader thread. The processor assembles those bytes
        /// into AT commands and raises its events from that same thread.
        /// </summary>
        public void PTTByteRead(object sender, int byteValue)
        {
            _pttProcessor.AddAtCommandByte(byteValue);
        }

        private void PttProcessorDeviceSentATCommand(object sender, string Message)
        {
            if (OnDeviceSentATCommand != null)
            {
                OnDeviceSentATCommand(this, Message);
            }
        }
        /// <summary>
        /// When the manager is not live and no test is running, the event is dropped, not queued.
        /// </summary>
        private void PttProcessorPTTDown(object sender, string Message)
        {
            if (TurboVUIClient.Instance.BluetoothManager.IsLive || _inConnectionTest == true)
            {
                if (OnPTTDown != null)
                {
                    OnPTTDown(this, Message);
                }
            }
        }

        private void PttProcessorPTTUp(object sender, string Message)
        {
            if (TurboVUIClient.Instance.BluetoothManager.IsLive || _inConnectionTest == true)
            {
                if (OnPTTUp != null)
                {
                    OnPTTUp(this, Message);
                }
            }
        }

        public void VendorSpecificHeadsetEventOccured(string msg)
        {
        }

        /// <summary>
        /// The incoming device is matched to this one by both name and address. Unlike
        /// SetDeviceIsConnected, this raises only on an actual change. A null device is ignored.
        /// </summary>
        public void doConnected(object sender, BluetoothDevice device)
        {
            if (device != null)
            {
                if (device.Name == _bluetoothDevice.Name && device.Address == _bluetoothDevice.Address)
                {
                    bool oldIsConnected = _isConnected;
                    _isConnected = true;
                    if (oldIsConnected != _isConnected)
                    {
                        if (OnDeviceConnected != null)
                        {
                            OnDeviceConnected(this, "Device Connected");
                        }
                    }
                }
            }
        }

        public void doDisconnected(object sender, BluetoothDevice device)
        {
            if (device != null)
            {
                if (device.Name == _bluetoothDevice.Name && device.Address == _bluetoothDevice.Address)
                {
                    bool oldIsConnected = _isConnected;
                    _isConnected = false;
                    if (oldIsConnected != _isConnected)
                    {
                        if (OnDeviceDisconnected != null)
                        {
                            OnDeviceDisconnected(this, "Device Disconnected");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only the socket and the processor subscriptions are released. Handlers attached to this
        /// object's own events are left in place.
        /// </summary>
        public void Dispose()
        {
            detachRfCommSocket();
            _pttProcessor.OnDeviceSentATCommand -= PttProcessorDeviceSentATCommand;
            _pttProcessor.OnPTTDown -= PttProcessorPTTDown;
            _pttProcessor.OnPTTUp -= PttProcessorPTTUp;
        }

        /// <summary>
        /// Stays false until SetDeviceIsConnected or doConnected sets it.
        /// </summary>
        private bool _isConnected = false;
        /// <summary>
        /// Null when no link attempt exists. It is replaced in ConnectSpp and cleared by
        /// detachRfCommSocket.
        /// </summary>
        private DroidBluetoothRfcommSocket _pttRfCommSocket = null;
    }
}
