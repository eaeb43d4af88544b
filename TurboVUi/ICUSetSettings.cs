/*
 * Defines a settings payload that includes login and admin credentials, plus the smaller record
 * types that it and the settings response embed for RTP, accounts and zones. ICUSetSettings
 * carries seventy-one ordered fields. It repeats most response fields at shifted indices, leaves
 * out the response's status and capability fields, and adds login password, destination MAC, admin
 * password, update and restart values. Each embedded type numbers its own FieldOrder from zero.
 */
using CustomSerializer;
using System;

namespace TurboVUi
{
	public class ICUSetSettings
	{
		[CustomSerializer.FieldOrder(0)] public ushort CTIProtocolId;
		[CustomSerializer.FieldOrder(1)] public byte CTIProtocolVersion;
		/// <summary>
		/// Unlike most strings here, LoginPassword, DestMac, Name, AdminPassword, UserPassword and
		/// NTPServer have no initializer, so they are null until assigned.
		/// </summary>
		[CustomSerializer.FieldOrder(2)] public string LoginPassword;
		[CustomSerializer.FieldOrder(3)] public string DestMac;
		[CustomSerializer.FieldOrder(4)] public string Name;
		[CustomSerializer.FieldOrder(5)] public string AdminPassword;
		[CustomSerializer.FieldOrder(6)] public string UserPassword;
		[CustomSerializer.FieldOrder(7)] public NetworkInfo NetworkInfo = new NetworkInfo();
		[CustomSerializer.FieldOrder(8)] public string NTPServer;
		/// <summary>
		/// RadioId sits at index 9 here but at 8 in ICUGetSettingsResponse. Three fields are added
		/// before it (LoginPassword, DestMac, AdminPassword) and two response fields are absent
		/// (SoftwareVersion, RandomId), a net shift of one.
		/// </summary>
		[CustomSerializer.FieldOrder(9)] public uint RadioId;
		[CustomSerializer.FieldOrder(10)] public byte CAINetwork;
		[CustomSerializer.FieldOrder(11)] public byte CAIGroupNetwork;
		[CustomSerializer.FieldOrder(12)] public ushort ARSPort;
		[CustomSerializer.FieldOrder(13)] public ushort TMSPort;
		/// <summary>
		/// Zones is at 14 here but at 13 in the response. The response's error field at 14 has no
		/// place here, so the two classes use identical indices from GPSEnabled at 15 through
		/// RxActiveState at 39.
		/// </summary>
		[CustomSerializer.FieldOrder(14)] public Zone[] Zones = new Zone[0];
		[CustomSerializer.FieldOrder(15)] public bool GPSEnabled = false;
		[CustomSerializer.FieldOrder(16)] public GPS_MODE GPSMode = GPS_MODE.AUTO;
		[CustomSerializer.FieldOrder(17)] public uint[] GPSPollList = new uint[0];
		[CustomSerializer.FieldOrder(18)] public DateTime time;
		[CustomSerializer.FieldOrder(19)] public bool Analog4WireMode = false;
		[CustomSerializer.FieldOrder(20)] public ushort Analog4WireTOT = 60;
		[CustomSerializer.FieldOrder(21)] public byte ARSRefreshRate = 1;
		[CustomSerializer.FieldOrder(22)] public ushort GPSMinPollRate = 10;
		[CustomSerializer.FieldOrder(23)] public ushort ServerPort = 48222;
		[CustomSerializer.FieldOrder(24)] public RadioConnectionType RadioType = RadioConnectionType.None;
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
		[CustomSerializer.FieldOrder(35)] public GenericZone[] NexedgeZones = new GenericZone[0];
		[CustomSerializer.FieldOrder(36)] public string LicenseKey = "";
		[CustomSerializer.FieldOrder(37)] public ICUUserAccount[] Accounts = new ICUUserAccount[0];
		[CustomSerializer.FieldOrder(38)] public IOActiveState TxActiveState = IOActiveState.Low;
		[CustomSerializer.FieldOrder(39)] public IOActiveState RxActiveState = IOActiveState.Low;
		/// <summary>
		/// From Reserved onward the indices sit two below the response's, because its two
		/// solo-license fields are absent here.
		/// </summary>
		[CustomSerializer.FieldOrder(40)] public uint Reserved = 0;
		[CustomSerializer.FieldOrder(41)] public uint HyteraRepeaterGpsReportDistanceMeters = 100;
		[CustomSerializer.FieldOrder(42)] public uint HyteraRepeaterId = 1;
        /// <summary>
        /// In this block the slot type precedes the IP addresses, and the default call type
        /// precedes the default call id, which reverses the response's arrangement. Copying values
        /// between the two classes by index would therefore pair the wrong fields.
        /// </summary>
        [CustomSerializer.FieldOrder(43)] public HyteraRepeaterSlotType HyteraRepeaterGwSlotType = HyteraRepeaterSlotType.SingleSlot;
        [CustomSerializer.FieldOrder(44)] public string HyteraRepeaterIpAddress = "";
        [CustomSerializer.FieldOrder(45)] public string HyteraRepeaterSecondGwIpAddress = "";
        [CustomSerializer.FieldOrder(46)] public RepeaterSlot HyteraRepeaterSlot = RepeaterSlot.Slot1;
        [CustomSerializer.FieldOrder(47)] public HyteraRepeaterType HyteraRepeaterType = HyteraRepeaterType.Digital;
		[CustomSerializer.FieldOrder(48)] public byte HyteraRepeaterCaiNetworkId = 10;
		[CustomSerializer.FieldOrder(49)] public HyteraCallType HyteraRepeaterDefaultCallType = HyteraCallType.Group;
		[CustomSerializer.FieldOrder(50)] public uint HyteraRepeaterDefaultCallId = 10;
		[CustomSerializer.FieldOrder(51)] public uint HyteraMobileId = 1;
		[CustomSerializer.FieldOrder(52)] public byte HyteraMobileCaiNetworkId = 10;
		[CustomSerializer.FieldOrder(53)] public byte HyteraMobileCaiGroupId = 225;
		[CustomSerializer.FieldOrder(54)] public RTPSettings RTPSettings = new RTPSettings();
		/// <summary>
		/// CanConfigRadioAliases is tagged Ignore in the response but is an ordinary field here at
		/// index 55.
		/// </summary>
		[CustomSerializer.FieldOrder(55)] public bool CanConfigRadioAliases = false;
		[CustomSerializer.FieldOrder(56)] public ICURadioAlias[] RadioAliases = new ICURadioAlias[0];
		[CustomSerializer.FieldOrder(57)] public bool MultiSpeakEnabled = false;
		[CustomSerializer.FieldOrder(58)] public string MultiSpeakUrl = "";
		[CustomSerializer.FieldOrder(59)] public string MultiSpeakUserId = "";
		[CustomSerializer.FieldOrder(60)] public string MultiSpeakPass = "";
		[CustomSerializer.FieldOrder(61)] public bool BasicRxTx_TransmitInterrupt = false;
		/// <summary>
		/// PermPatchConnections lands at 62 here and at 68 in the response, where the serial number
		/// and two option flags come before it.
		/// </summary>
		[CustomSerializer.FieldOrder(62)] public string[] PermPatchConnections = new string[0];
		[CustomSerializer.FieldOrder(63)] public MobileMappingMode MobileMappingMode = MobileMappingMode.LowAccuracy;
		[CustomSerializer.FieldOrder(64)] public int ReceivePttIdWaitTimeoutMs = 500;
		/// <summary>
		/// WUDownloadAndInstallUpdates and RestartGateway default to false and have no counterpart
		/// in the response.
		/// </summary>
		[CustomSerializer.FieldOrder(65)] public bool WUDownloadAndInstallUpdates = false;
		[CustomSerializer.FieldOrder(66)] public bool RestartGateway = false;
		[CustomSerializer.FieldOrder(67)] public bool EnableVOX = false;
		[CustomSerializer.FieldOrder(68)] public int VOXActicationLevel = -20;
		[CustomSerializer.FieldOrder(69)] public int VOXDeactivationHangtime = 1000;
        /// <summary>
        /// MultiSpeakVersion at 70 is the last field; the response's later capability, OS, patch
        /// status and SystemType fields have no place here.
        /// </summary>
        [CustomSerializer.FieldOrder(70)] public MultiSpeakVersion MultiSpeakVersion = MultiSpeakVersion.V3;
	}


	/// <summary>
	/// A default instance has RTPEnabled false and an empty destination array rather than null.
	/// </summary>
	public class RTPSettings
	{
		[CustomSerializer.FieldOrder(0)] public bool RTPEnabled = false;
		[CustomSerializer.FieldOrder(1)] public RTPDestination[] Desintations = new RTPDestination[0];
	}

	public class RTPDestination
	{
		/// <summary>
		/// Chains to the two-argument constructor with an empty address and GSM, which match the
		/// field initializers, so both constructors give the same defaults. The initializers run
		/// first, and the constructor body then overwrites the two fields.
		/// </summary>
		public RTPDestination() : this("", RTPEncodingType.GSM) {}

		public RTPDestination(string ipAndPort, RTPEncodingType encoding)
		{
			DestinationIPAndPort = ipAndPort;
			EncodingType = encoding;
		}

		/// <summary>
		/// Holds the address and the port together in one string; a null passed to the constructor
		/// is stored as is.
		/// </summary>
		[CustomSerializer.FieldOrder(0)] public string DestinationIPAndPort = "";
		[CustomSerializer.FieldOrder(1)] public RTPEncodingType EncodingType = RTPEncodingType.GSM;
		/// <summary>
		/// These five fields keep their fixed defaults and are not set by either constructor.
		/// </summary>
		[CustomSerializer.FieldOrder(2)] public string Reserved1 = "";
		[CustomSerializer.FieldOrder(3)] public string Reserved2 = "";
		[CustomSerializer.FieldOrder(4)] public int Reserved3 = 0;
		[CustomSerializer.FieldOrder(5)] public int Reserved4 = 0;
		[CustomSerializer.FieldOrder(6)] public int Reserved5 = 0;
	}

	public class ICUUserAccount
	{
		[CustomSerializer.FieldOrder(0)] public string User = "";
		[CustomSerializer.FieldOrder(1)] public string Pass = "";

		/// <summary>
		/// The parameterless constructor keeps both User and Pass as empty strings.
		/// </summary>
		public ICUUserAccount() { }
		public ICUUserAccount(string user, string pass)
		{
			User = user;
			Pass = pass;
		}
	}

	public class GenericZone
	{
		[CustomSerializer.FieldOrder(0)] public int Number = 0;
		[CustomSerializer.FieldOrder(1)] public string Name = "";
		[CustomSerializer.FieldOrder(2)] public GenericChannel[] Channels = new GenericChannel[0];

		public GenericZone() { }
		/// <summary>
		/// Copies the list into a new array with ToArray, so later changes to the list do not reach
		/// Channels. A null list throws NullReferenceException at the ToArray call.
		/// </summary>
		public GenericZone(int number, string name, System.Collections.Generic.List<GenericChannel> channels)
		{
			Number = number;
			Name = name;
			Channels = channels.ToArray();
		}
	}

	public class GenericChannel
	{
		[CustomSerializer.FieldOrder(0)] public int Number = 0;
		[CustomSerializer.FieldOrder(1)] public string Name = "";
		[CustomSerializer.FieldOrder(2)] public Status_ChannelType Type;
		[CustomSerializer.FieldOrder(3)] public Status_SystemMode SystemMode;
		[CustomSerializer.FieldOrder(4)] public bool RequiresCallAcknowlegement;
		[CustomSerializer.FieldOrder(5)] public TxAniType AnalogTransmitAniMode;

		public GenericChannel() { }
		/// <summary>
		/// Assigns every field directly with no checks, so a null name is stored as null and
		/// replaces the empty-string default.
		/// </summary>
		public GenericChannel(int number, string name, Status_ChannelType type, Status_SystemMode system_mode, bool requiresCallAck, TxAniType analog_tx_ani_mode)
		{
			Number = number;
			Name = name;
			Type = type;
			SystemMode = system_mode;
			RequiresCallAcknowlegement = requiresCallAck;
			AnalogTransmitAniMode = analog_tx_ani_mode;
		}
	}

	/// <summary>
	/// Repeats the name, network, CAI and port fields as a separate six-field record numbered from
	/// zero; its Name has no initializer and starts null.
	/// </summary>
	public class GeneralSettings
	{
		[CustomSerializer.FieldOrder(0)] public string Name;
		[CustomSerializer.FieldOrder(1)] public NetworkInfo NetworkInfo = new NetworkInfo();
		[CustomSerializer.FieldOrder(2)] public byte CAINetwork;
		[CustomSerializer.FieldOrder(3)] public byte CAIGroupNetwork;
		[CustomSerializer.FieldOrder(4)] public ushort ARSPort;
		[CustomSerializer.FieldOrder(5)] public ushort TMSPort;
	}
}
