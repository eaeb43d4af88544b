/*
 * Bluetooth manager contract: it is initialised with a context object, tracks one active device,
 * lists bonded devices, goes live or stops, and runs a BLE search that reports each device found
 * and then completion.
 */
using System;
using System.Collections.Generic;

namespace ValneTia.Bluetooth
{
    public interface IBluetoothManager
    {
        IBluetoothDevice ActiveDevice { get; }
        bool BluetoothDeviceNeedsSCOLink { get; }
        /// <summary>
        /// Two events let listeners react both before and after the active device changes.
        /// </summary>
        event EventHandler OnActiveDeviceChanged;
        event EventHandler OnBeforeActiveDeviceChanged;

        void ListenForConnectionChanges();
        void StopListeningForConnectionChanges();
        void Init(object context);
        void OpenBluetoothSettings();
        List<IBluetoothDevice> BondedDeviceList();
        void BluetoothGoLive();
        void BluetoothStopLive();
        void SetAudioToSpeakerPhone();
        string PttProcessorCommandDebugHistory { get; set; }
        void BeginBleSearch();
        void EndBleSearch();
        event EventHandler<IBluetoothDevice> OnBleDeviceFound;
        event EventHandler OnBleSearchComplete;
        bool IsLive { get; }
        void OnAppInForeground();
    }
}
