/*
 * Abstracts platform services: device identity, URL and mail launching, network details, volume,
 * vibration, local notifications, app lifecycle events, logs, accessibility and permissions. The
 * client depends on it for notifications, host-name resolution and background handling.
 */
using System;

namespace TurboVUiAppController
{
    public interface IDeviceNativeCalls
    {
        String DeviceVersion { get; }
        /// <summary>
        /// TurboVUIClient compares this with the exact strings "Android" and "IOS" to choose
        /// notification text and location behaviour.
        /// </summary>
        String DevicePlatform { get; }
        String DevicePersonalName { get; }
        void OpenURL(String url);

        void OpenMailClient(String subect, String body, String destinationEmailAddress);

        string GetIPAddress();
        string GetSubnetMask();
        void SetVolume(double volume);
        double GetVolume();

        void VibrateDevice();

        void LocalNotification(int id, string msg);
        void CancelLocalNotification(int id);

        event Action OnAppBackground;
        event Action OnAppForeground;
        /// <summary>
        /// The client calls these last in its own background and foreground handlers, after its
        /// state is updated.
        /// </summary>
        void InvokeOnAppBackground();
        void InvokeOnAppForeground();
        string ApplicationVersion { get; }

        string GetAudioEffects();

        /// <summary>
        /// A null result makes TurboVUIClient.Connect return false without trying to connect.
        /// </summary>
        String GetIPFromDNS(String dnsName);

        String GetLogs();

        String getNetworkDiagnostics();

        bool CellCallInProgress { get; }
        event Action OnConfigHardwarePttButtonComplete;
        void configHardwarePttButton();
        void openAccessibilitySettings();
        bool isAccessibilityEnabled { get; }

        bool GetPermissions(int requestCode, bool AskForMissingPermissions);

        void SetIdleTimerDisabled(bool idleTimerDisabled);
    }
}
