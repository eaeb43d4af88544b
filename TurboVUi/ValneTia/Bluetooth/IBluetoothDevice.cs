/*
 * Bluetooth device contract exposing identity strings, capability and connection flags, a
 * connection test that can be started and stopped, and events for device, RFCOMM and BLE connects
 * and disconnects, AT commands, vendor headset events and PTT down and up, plus the device's
 * PttAtProcessor.
 */
using System;
using System.Collections.Generic;

namespace ValneTia.Bluetooth
{
    public interface IBluetoothDevice
    {
        string Name { get; }
        string Address { get; }
        string Title { get; }
        string Detail { get; }
        bool IsBle { get; }
        bool IsBonded { get; }
        bool IsBonding { get; }
        bool IsClassicDeviceType { get; }
        bool IsLowEnergyDeviceType { get; }
        bool IsConnected { get; }
        bool IsPTTConnected { get; }
        bool HasSerialPortProfile { get;  }
        bool HasHeadsetProfile { get;  }

        List<string> ServiceClassList { get; }

        bool StartConnectionTest();
        bool StopConnectionTest();
        void VendorSpecificHeadsetEventOccured(string msg);

        /// <summary>
        /// Plain device events carry a string, while the RFCOMM and BLE events use their own
        /// event-args types.
        /// </summary>
        event EventHandler<string> OnDeviceConnected;
        event EventHandler<string> OnDeviceDisconnected;
        event EventHandler<RfCommConnectionEventArgs> OnDeviceRfCommConnected;
        event EventHandler<RfCommConnectionEventArgs> OnDeviceRfCommDisconnected;
        event EventHandler<BleConnectionEventArgs> OnDeviceBleConnected;
        event EventHandler<BleConnectionEventArgs> OnDeviceBleDisconnected;
        event EventHandler<string> OnDeviceSentATCommand;
        event EventHandler<string> OnDeviceVendorSpecificHeadsetEvent;
        event EventHandler<string> OnPTTDown;
        event EventHandler<string> OnPTTUp;
        PttAtProcessor PttProcessor { get; }
    }
}
