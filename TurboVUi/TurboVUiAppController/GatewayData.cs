/*
 * Holds the client's saved data: the gateways it can connect to and the user's preference
 * settings, with Version as a plain major, minor and build triple. Each class has a parameterless
 * constructor that chains to its full constructor with default values. UserPreferencesData
 * overrides Equals to compare every setting, so two instances built from the same values are
 * equal.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TurboVUiAppController
{
    public class ClientData
    {
        public UserPreferencesData UserPreferences { get; set; }
        /// <summary>
        /// Public setter, so the list can be swapped after construction without the constructor's
        /// null checks.
        /// </summary>
        public List<Gateway> Gateways { get; set; }

        /// <summary>
        /// Starts with no gateways and default preferences.
        /// </summary>
        public ClientData()
            : this(new Gateway[0], new UserPreferencesData())
        { }

        /// <summary>
        /// Null preferences, a null gateway sequence or a null entry in it throws
        /// ArgumentNullException before anything is stored.
        /// </summary>
        public ClientData(IEnumerable<Gateway> gateways, UserPreferencesData userPreferences)
        {
            if (userPreferences == null) { throw new ArgumentNullException("userPreferences"); }
            if (gateways == null) { throw new ArgumentNullException("gateways"); }
            if (gateways.Any(s => s == null)) { throw new ArgumentNullException("gateways index"); }

            this.UserPreferences = userPreferences;
            // Copied into a new list, so later changes to the passed sequence don't reach this
            // object.
            this.Gateways = new List<Gateway>(gateways);
        }
    }

    public class Gateway
    {
        /// <summary>
        /// Defaults: empty strings, port -1 and LastConnected at DateTime.MinValue.
        /// </summary>
        public Gateway()
            : this("", "", -1, "", "", "", "", DateTime.MinValue)
        { }

        public Gateway(string alias, string ip, int port, string username, string password, string gwVersion, string radioVersion, DateTime lastConnected)
        {
            this.Alias = alias;
            this.IP = ip;
            // Stored unchecked; the default -1 lies outside the 0 to 65535 port range.
            this.Port = port;
            this.Username = username;
            this.Password = password;
            this.GWVersion = gwVersion;
            this.RadioVersion = radioVersion;
            this.LastConnected = lastConnected;
        }

        public string RadioVersion { get; set; }
        public DateTime LastConnected { get; set; }
        public string GWVersion { get; set; }
        public string Alias { get; set; }
        public string IP { get; set; }
        public int Port { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
    }

    public class UserPreferencesData
    {

        public bool VibrateOnRxCall { get; set; }
        public bool VibrateOnRxText { get; set; }
        public bool CloseConnectionOnAppEnterBackground { get; set; }
        public bool UseNoiseReductionforVoice { get; set; }
        public bool UseMicAutomaticGainControl { get; set; }
        public bool UseAutomaticGainControl { get; set; }
        public bool UseBluetoothPtt { get; set; }
        public string BluetoothPttUuid { get; set; }
        public string BluetoothPttProfileUuid { get; set; }
        public bool BluetoothConnectAsServer { get; set; }
        public bool BluetoothVendorSpecificHeadset { get; set; }
        public bool UseBluetoothBLE { get; set; }
        public string BluetoothBLEServiceUuid { get; set; }
        public string BluetoothBLEDeviceName { get; set; }
        public int RecordGainmB { get; set; }
        public int PlaybackGainmB { get; set; }
        public bool DefaultToSpeaker { get; set; }
        public bool UseDataCompression { get; set; }
        public bool UseVolumeButtonForPtt { get; set; }
        public bool AllowBluetoothHandsfree { get; set; }
        public bool AllowHighQualityBluetooth { get; set; }
        public bool UseBluetoothForAudio { get; set; }
        public bool MaintainRadioConnectionOnAppClose { get; set; }
        public bool BluetoothAudioConnect_UserHasBeenAsked { get; set; }
        public bool InterruptPhoneConversations { get; set; }
        public int HardwarePttButtonId { get; set; }
        public bool LegacyGatewayConnectionAccepted { get; set; }

        /// <summary>
        /// Positional defaults: noise reduction, speaker, Bluetooth handsfree, data compression,
        /// keeping the radio connection on app close and interrupting phone conversations are on.
        /// Every other flag is off, the four UUID and name strings are empty, and both gains and
        /// the PTT button id are 0.
        /// </summary>
        public UserPreferencesData()
            : this(false, false, false,  true, false, false, false,"","", false, false, false,"","", 0, 0, true, true, false, true, false, false, true, false, true, 0, false)
        { }

        /// <summary>
        /// After defaultToSpeaker the parameter order differs from the property order:
        /// allowBluetoothHandsfree and allowHighQualityBluetooth come before useDataCompression and
        /// useVolumeButtonForPtt. Callers must follow this order, not the declaration order.
        /// </summary>
        public UserPreferencesData(bool vibrateRxCall, bool vibrateRxText, bool closeOnEnterBackground, bool useNoiseReductionforVoice, bool useMicAutomaticGainControl, bool useAutomaticGainControl, 
                                  bool useBluetoothPtt, string bluetoothPttUuid, string bluetoothPttProfileUuid, bool bluetoothConnectAsServer, bool bluetoothVendorSpecificHeadset,
                                  Boolean useBluetoothBLE, String bluetoothBLEServiceUuid, string bluetoothBLEDeviceName,
                                  int recordGainmB, int playbackGainmB, bool defaultToSpeaker, bool allowBluetoothHandsfree, bool allowHighQualityBluetooth, bool useDataCompression, bool useVolumeButtonForPtt,
                                  bool useBluetoothForAudio, bool maintainRadioConnectionOnAppClose, bool bluetoothAudioConnect_UserHasBeenAsked, bool interruptPhoneConversations,
                                  int hardwarePttButtonId, bool legacyGatewayConnectionAccepted)
        {
            // Each parameter is stored as given, without checks; null strings are kept.
            this.VibrateOnRxCall = vibrateRxCall;
            this.VibrateOnRxText = vibrateRxText;
            this.CloseConnectionOnAppEnterBackground = closeOnEnterBackground;
            this.UseNoiseReductionforVoice = useNoiseReductionforVoice;
            this.UseMicAutomaticGainControl = useMicAutomaticGainControl;
            this.UseAutomaticGainControl = useAutomaticGainControl;
            this.UseBluetoothPtt = useBluetoothPtt;
            this.BluetoothPttUuid = bluetoothPttUuid;
            this.BluetoothPttProfileUuid = bluetoothPttProfileUuid;
            this.BluetoothConnectAsServer = bluetoothConnectAsServer;
            this.BluetoothVendorSpecificHeadset = bluetoothVendorSpecificHeadset;
            this.UseBluetoothBLE = useBluetoothBLE;
            this.BluetoothBLEServiceUuid = bluetoothBLEServiceUuid;
            this.BluetoothBLEDeviceName = bluetoothBLEDeviceName;
            this.RecordGainmB = recordGainmB;
            this.PlaybackGainmB = playbackGainmB;
            this.DefaultToSpeaker = defaultToSpeaker;
            this.AllowBluetoothHandsfree = allowBluetoothHandsfree;
            this.AllowHighQualityBluetooth = allowHighQualityBluetooth;
            this.UseDataCompression = useDataCompression;
            this.UseVolumeButtonForPtt = useVolumeButtonForPtt;
            this.UseBluetoothForAudio = useBluetoothForAudio;
            this.MaintainRadioConnectionOnAppClose = maintainRadioConnectionOnAppClose;
            this.BluetoothAudioConnect_UserHasBeenAsked = bluetoothAudioConnect_UserHasBeenAsked;
            this.InterruptPhoneConversations = interruptPhoneConversations;
            this.HardwarePttButtonId = hardwarePttButtonId;
            this.LegacyGatewayConnectionAccepted = legacyGatewayConnectionAccepted;
        }

        public override bool Equals(object obj)
        {
            // A subclass instance passes this cast and is compared on these properties alone.
            UserPreferencesData other = obj as UserPreferencesData;

            // Any other type, null included, is unequal.
            if (other == null)
            {
                return false;
            }

            // Covers all 27 properties. A property added to the class must be added here too, or
            // two instances that differ only in it will compare equal. Strings compare by value
            // with ==, so two nulls match but null and an empty string do not.
            return this.VibrateOnRxCall == other.VibrateOnRxCall &&
                this.VibrateOnRxText == other.VibrateOnRxText &&
                this.CloseConnectionOnAppEnterBackground == other.CloseConnectionOnAppEnterBackground &&
                this.UseNoiseReductionforVoice == other.UseNoiseReductionforVoice &&
                this.UseMicAutomaticGainControl == other.UseMicAutomaticGainControl &&
                this.UseAutomaticGainControl == other.UseAutomaticGainControl &&
                this.UseBluetoothPtt == other.UseBluetoothPtt &&
                this.BluetoothPttUuid == other.BluetoothPttUuid &&
                this.BluetoothPttProfileUuid == other.BluetoothPttProfileUuid &&
                this.BluetoothConnectAsServer == other.BluetoothConnectAsServer &&
                this.BluetoothVendorSpecificHeadset == other.BluetoothVendorSpecificHeadset &&
                this.UseBluetoothBLE == other.UseBluetoothBLE &&
                this.BluetoothBLEServiceUuid == other.BluetoothBLEServiceUuid &&
                this.BluetoothBLEDeviceName == other.BluetoothBLEDeviceName &&
                this.RecordGainmB == other.RecordGainmB &&
                this.PlaybackGainmB == other.PlaybackGainmB &&
                this.DefaultToSpeaker == other.DefaultToSpeaker &&
                this.AllowBluetoothHandsfree == other.AllowBluetoothHandsfree &&
                this.AllowHighQualityBluetooth == other.AllowHighQualityBluetooth &&
                this.UseDataCompression == other.UseDataCompression &&
                this.UseVolumeButtonForPtt == other.UseVolumeButtonForPtt &&
                this.UseBluetoothForAudio == other.UseBluetoothForAudio &&
                this.MaintainRadioConnectionOnAppClose == other.MaintainRadioConnectionOnAppClose &&
                this.BluetoothAudioConnect_UserHasBeenAsked == other.BluetoothAudioConnect_UserHasBeenAsked &&
                this.InterruptPhoneConversations == other.InterruptPhoneConversations &&
                this.HardwarePttButtonId == other.HardwarePttButtonId &&
                this.LegacyGatewayConnectionAccepted == other.LegacyGatewayConnectionAccepted;
        }
    }

    /// <summary>
    /// Declared in this namespace, so inside TurboVUiAppController the name Version resolves to
    /// this class rather than System.Version.
    /// </summary>
    public class Version
    {
        public int Major { get; private set; }

        public int Minor { get; private set; }

        public int Build { get; private set; }

        /// <summary>
        /// Defaults to 0.0.0.
        /// </summary>
        public Version()
            : this(0, 0, 0)
        {
        }

        public Version(int major, int minor, int build)
        {
            // The parts are stored unchecked; negative values are kept.
            Major = major;
            Minor = minor;
            Build = build;
        }
    }
}
