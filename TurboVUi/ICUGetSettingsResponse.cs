/*
 * Holds a full settings snapshot as ninety-one fields tagged FieldOrder 0 through 90, covering
 * network, radio identity, zones, GPS, repeater and mobile ids, RTP, VOX, update and OS values.
 * Some fields also carry an ImportSettingGroup tag that places them in General, UserAccounts,
 * ZonesChannels, RadioAliases or Ignore, while many carry none. Every reference field is
 * initialised to an empty string, an empty array or a new object, so a default instance has no
 * null members of its own. ICUSetSettings repeats much of this layout, but with shifted indices
 * and a partly different set of fields.
 */
using CustomSerializer;
using System;

namespace TurboVUi
{
	public class ICUGetSettingsResponse
	{
		/// <summary>
		/// Tagged Ignore, like the software version, random id, time, radio type, license key,
		/// serial number and several capability flags. This sets them apart from the values placed
		/// in the other groups.
		/// </summary>
		[CustomSerializer.FieldOrder(0)] [ImportSettingGroup(ImportSettingGroup.Ignore)] public ushort CTIProtocolId;
		[CustomSerializer.FieldOrder(1)] [ImportSettingGroup(ImportSettingGroup.Ignore)] public byte CTIProtocolVersion;
		[CustomSerializer.FieldOrder(2)] [ImportSettingGroup(ImportSettingGroup.General)] public string Name = "";
		[CustomSerializer.FieldOrder(3)] [ImportSettingGroup(ImportSettingGroup.General)] public NetworkInfo NetworkInfo = new NetworkInfo();
		[CustomSerializer.FieldOrder(4)] [ImportSettingGroup(ImportSettingGroup.General)] public string NTPServer = "";
		[CustomSerializer.FieldOrder(5)] [ImportSettingGroup(ImportSettingGroup.Ignore)] public string SoftwareVersion = "";
		[CustomSerializer.FieldOrder(6)] [ImportSettingGroup(ImportSettingGroup.Ignore)] public ushort RandomId;
		/// <summary>
		/// UserPassword and Accounts together form the UserAccounts group.
		/// </summary>
		[CustomSerializer.FieldOrder(7)] [ImportSettingGroup(ImportSettingGroup.UserAccounts)] public string UserPassword = "";
		/// <summary>
		/// Untagged, like many fields from here on; having no tag is not the same as carrying the
		/// explicit Ignore tag. RadioId is a uint here but an int in GatewaySettingsMsg.
		/// </summary>
		[CustomSerializer.FieldOrder(8)] public uint RadioId;
		[CustomSerializer.FieldOrder(9)] public byte CAINetwork;
		[CustomSerializer.FieldOrder(10)] public byte CAIGroupNetwork;
		[CustomSerializer.FieldOrder(11)] public ushort ARSPort;
		[CustomSerializer.FieldOrder(12)] public ushort TMSPort;
		/// <summary>
		/// Zones and NexedgeZones are the two ZonesChannels members; Zones uses the Zone type,
		/// while NexedgeZones uses GenericZone, whose channels are GenericChannel entries.
		/// </summary>
		[CustomSerializer.FieldOrder(13)] [ImportSettingGroup(ImportSettingGroup.ZonesChannels)] public Zone[] Zones = new Zone[0];
		/// <summary>
		/// Like ICUSetSettingsResponse, this carries an ICU_ERROR, which stays the enum's zero
		/// value unless assigned.
		/// </summary>
		[CustomSerializer.FieldOrder(14)] public ICU_ERROR error;
		[CustomSerializer.FieldOrder(15)] public bool GPSEnabled = false;
		[CustomSerializer.FieldOrder(16)] public GPS_MODE GPSMode = GPS_MODE.AUTO;
		[CustomSerializer.FieldOrder(17)] public uint[] GPSPollList = new uint[0];
		[CustomSerializer.FieldOrder(18)] [ImportSettingGroup(ImportSettingGroup.Ignore)] public DateTime time;
		[CustomSerializer.FieldOrder(19)] public bool Analog4WireMode = false;
		[CustomSerializer.FieldOrder(20)] public ushort Analog4WireTOT = 60;
		[CustomSerializer.FieldOrder(21)] public byte ARSRefreshRate = 1;
		[CustomSerializer.FieldOrder(22)] public ushort GPSMinPollRate = 10;
		/// <summary>
		/// ServerPort defaults to 48222 both here and in ICUSetSettings, and it is the only port
		/// tagged General; ARSPort and TMSPort above are untagged.
		/// </summary>
		[CustomSerializer.FieldOrder(23)] [ImportSettingGroup(ImportSettingGroup.General)] public ushort ServerPort = 48222;
		[CustomSerializer.FieldOrder(24)] [ImportSettingGroup(ImportSettingGroup.Ignore)] public RadioConnectionType RadioType = RadioConnectionType.None;
		[CustomSerializer.FieldOrder(25)] public int OwnAnalogFleet = 100;
		[CustomSerializer.FieldOrder(26)] public int OwnAnalogId = 1001;
		[CustomSerializer.FieldOrder(27)] public int OwnDigitalId = 1;
		[CustomSerializer.FieldOrder(28)] public int FleetsyncResetTimer = 10;
		[CustomSerializer.FieldOrder(29)] public int NxdnResetTimer = 10;
		[CustomSerializer.FieldOrder(30)] public int DigitalOnlineStatus = 10;
		[CustomSerializer.FieldOrder(31)] public int DigitalOfflineStatus = 11;
		[CustomSerializer.FieldOrder(32)] public int AnalogOnlineStatus = 10;
		[CustomSerializer.FieldOrder(33)] public int AnalogOfflineStatus = 11;
		[CustomSerializer.FieldOrder(34)] public int DigitalHornAlertStatus = 70;
		[CustomSerializer.FieldOrder(35)] [ImportSettingGroup(ImportSettingGroup.ZonesChannels)] public GenericZone[] NexedgeZones = new GenericZone[0];
		[CustomSerializer.FieldOrder(36)] [ImportSettingGroup(ImportSettingGroup.Ignore)] public string LicenseKey = "";
		[CustomSerializer.FieldOrder(37)] [ImportSettingGroup(ImportSettingGroup.UserAccounts)] public ICUUserAccount[] Accounts = new ICUUserAccount[0];
		[CustomSerializer.FieldOrder(38)] public IOActiveState TxActiveState = IOActiveState.Low;
		[CustomSerializer.FieldOrder(39)] public IOActiveState RxActiveState = IOActiveState.Low;
		/// <summary>
		/// hasSoloLicensesParam and SoloLicenses have no counterpart in ICUSetSettings, so the two
		/// classes' indices diverge after 39: for example, Reserved is 42 here but 40 there.
		/// </summary>
		[CustomSerializer.FieldOrder(40)] [ImportSettingGroup(ImportSettingGroup.Ignore)] public bool hasSoloLicensesParam = false;
		[CustomSerializer.FieldOrder(41)] [ImportSettingGroup(ImportSettingGroup.Ignore)] public int SoloLicenses = 0;
		[CustomSerializer.FieldOrder(42)] public uint Reserved = 0;
		/// <summary>
		/// The repeater block runs from 43 to 55 here. The set message holds the same fields at 41
		/// to 53 but in a different relative order: there the slot type comes before the IP
		/// addresses, and the default call type comes before the default call id.
		/// </summary>
		[CustomSerializer.FieldOrder(43)] public uint HyteraRepeaterGpsReportDistanceMeters = 100;
		[CustomSerializer.FieldOrder(44)] public uint HyteraRepeaterId = 1;
		[CustomSerializer.FieldOrder(45)] public string HyteraRepeaterIpAddress = "";
        [CustomSerializer.FieldOrder(46)] public string HyteraRepeaterSecondGwIpAddress = "";
        [CustomSerializer.FieldOrder(47)] public RepeaterSlot HyteraRepeaterSlot = RepeaterSlot.Slot1;
        [CustomSerializer.FieldOrder(48)] public HyteraRepeaterSlotType HyteraRepeaterGwSlotType = HyteraRepeaterSlotType.SingleSlot;
		[CustomSerializer.FieldOrder(49)] public HyteraRepeaterType HyteraRepeaterType = HyteraRepeaterType.Digital;
		[CustomSerializer.FieldOrder(50)] public byte HyteraRepeaterCaiNetworkId = 10;
		[CustomSerializer.FieldOrder(51)] public uint HyteraRepeaterDefaultCallId = 10;
		[CustomSerializer.FieldOrder(52)] public HyteraCallType HyteraRepeaterDefaultCallType = HyteraCallType.Group;
		[CustomSerializer.FieldOrder(53)] public uint HyteraMobileId = 1;
		[CustomSerializer.FieldOrder(54)] public byte HyteraMobileCaiNetworkId = 10;
		[CustomSerializer.FieldOrder(55)] public byte HyteraMobileCaiGroupId = 225;
		/// <summary>
		/// RTPSettings is a nested object with its own FieldOrder sequence starting at zero,
		/// holding an enabled flag and a destination array.
		/// </summary>
		[CustomSerializer.FieldOrder(56)] public RTPSettings RTPSettings = new RTPSettings();
		[CustomSerializer.FieldOrder(57)] [ImportSettingGroup(ImportSettingGroup.Ignore)] public bool CanConfigRadioAliases = false;
		[CustomSerializer.FieldOrder(58)] [ImportSettingGroup(ImportSettingGroup.RadioAliases)] public ICURadioAlias[] RadioAliases = new ICURadioAlias[0];
		[CustomSerializer.FieldOrder(59)][ImportSettingGroup(ImportSettingGroup.Ignore)] public bool HasMultiSpeakOption = false;
		[CustomSerializer.FieldOrder(60)] public bool MultiSpeakEnabled = false;
		[CustomSerializer.FieldOrder(61)] public string MultiSpeakUrl = "";
		[CustomSerializer.FieldOrder(62)] public string MultiSpeakUserId = "";
		[CustomSerializer.FieldOrder(63)] public string MultiSpeakPass = "";
		[CustomSerializer.FieldOrder(64)] public bool BasicRxTx_TransmitInterrupt = false;
		[CustomSerializer.FieldOrder(65)][ImportSettingGroup(ImportSettingGroup.Ignore)] public string GatewaySerialNumber = "";
		[CustomSerializer.FieldOrder(66)][ImportSettingGroup(ImportSettingGroup.Ignore)] public bool HasRTPOption = false;
		[CustomSerializer.FieldOrder(67)][ImportSettingGroup(ImportSettingGroup.Ignore)] public bool HasPermPatchFeature = false;
		/// <summary>
		/// PermPatchConnections appears in both messages, but PermPatchStatuses at index 89 exists
		/// only here.
		/// </summary>
		[CustomSerializer.FieldOrder(68)] public string[] PermPatchConnections = new string[0];
		[CustomSerializer.FieldOrder(69)] public bool mobileMappingOptionAvailable = false;
		[CustomSerializer.FieldOrder(70)] public bool mobileMappingLicensed = false;
		[CustomSerializer.FieldOrder(71)] public MobileMappingMode MobileMappingMode = MobileMappingMode.LowAccuracy;
		[CustomSerializer.FieldOrder(72)] public int ReceivePttIdWaitTimeoutMs = 500;
		/// <summary>
		/// The five WU fields exist only in this response; the set message instead carries
		/// WUDownloadAndInstallUpdates and RestartGateway.
		/// </summary>
		[CustomSerializer.FieldOrder(73)] public string WUState = "";
		[CustomSerializer.FieldOrder(74)] public DateTime WULastInstallationSuccessDate;
		[CustomSerializer.FieldOrder(75)] public DateTime WULastSearchSuccessDate;
		[CustomSerializer.FieldOrder(76)] public bool WUServiceEnabled = false;
		[CustomSerializer.FieldOrder(77)] public int WUAvailableUpdates = 0;
		[CustomSerializer.FieldOrder(78)] public bool HasVOXOption = false;
		[CustomSerializer.FieldOrder(79)] public bool EnableVOX = false;
		/// <summary>
		/// The VOX level defaults to -20 and the hangtime to 1000, the same defaults that
		/// ICUSetSettings uses.
		/// </summary>
		[CustomSerializer.FieldOrder(80)] public int VOXActicationLevel = -20;
		[CustomSerializer.FieldOrder(81)] public int VOXDeactivationHangtime = 1000;
        [CustomSerializer.FieldOrder(82)] public MultiSpeakVersion MultiSpeakVersion = MultiSpeakVersion.V3;
		[CustomSerializer.FieldOrder(83)] public bool HasMultiSpeakV4Feature = false;
		[CustomSerializer.FieldOrder(84)] public string OsLicenseStatus = "";
		[CustomSerializer.FieldOrder(85)] public string OsProductName = "";
		[CustomSerializer.FieldOrder(86)] public string OsVersion = "";
		[CustomSerializer.FieldOrder(87)] public string MotherboardProduct = "";
		[CustomSerializer.FieldOrder(88)] public string MotherboardVersion = "";
		[CustomSerializer.FieldOrder(89)] public string[] PermPatchStatuses = new string[0];
		/// <summary>
		/// SystemType, at the highest index, has no counterpart in ICUSetSettings and defaults to
		/// Windows.
		/// </summary>
		[CustomSerializer.FieldOrder(90)] public SystemType SystemType = TurboVUi.SystemType.Windows;
	}
}
