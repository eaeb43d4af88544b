namespace TurboVUi
{
	public enum LICENSE_TYPE
	{
		CLIENT_LICENSE,
		LICENSE_TYPE_NETWORK_NO_CAPTURE
	}

	/// <summary>
	/// NONE is 0: a login status starts there and a disconnect resets it. The KEY_USER_LOGIN names
	/// are the same answers as the two approved ones.
	/// </summary>
	public enum LOGIN_REPLY
	{
		NONE = 0,
		LOGIN_REPLY_APPROVED,
		LOGIN_REPLY_ALREADY_LOGGED_IN,
		LOGIN_REPLY_INCORRECT_USERNAME_PASSWORD,
		LOGIN_REPLY_INCORRECT_VERSION,
		LOGIN_REPLY_CONNECTION_FAILED,
		LOGIN_REPLY_NO_RESPONSE,
		KEY_USER_LOGIN = LOGIN_REPLY_APPROVED,
		KEY_USER_LOGIN_LOGGED_IN = LOGIN_REPLY_ALREADY_LOGGED_IN
	}

	public enum ProtocolVersion
	{
		CustomSerializer = 0,
		Protobuf = 1,
		PROTOCOL_VERSION_PB = Protobuf
	}

	public enum AudioFormatCompression
	{
		None = 0,
		INTERNAL_PCM,
		PCM_16,
		GSM,
		OpenGSM,
		IMBE,
		MP3
	}

	/// <summary>
	/// 0 is what a call to no chosen subscriber sends: a transmission on the current channel.
	/// </summary>
	public enum AUDIO_DIRECTION
	{
		DIR_CHANNEL = 0,
		DIR_RXTX,
		DIR_MASTER_MOBILE_RXTX,
		DIR_INTERCOM
	}

	/// <summary>
	/// Seen from the gateway: RECEIVING means the client transmits, TALKING that it receives.
	/// </summary>
	public enum CALL_DIRECTION
	{
		DIR_NONE = 0,
		DIR_SOMEONE_IS_TALKING,
		DIR_REQUESTED_TO_TALK,
		DIR_TALKING,
		DIR_RECEIVING
	}

	public enum AudioStreamType
	{
		Normal_Transmission = 0,
		Intercom
	}

	public enum AUDIOEVENT_DIR
	{
		AUDIODIR_FROM = 0,
		AUDIODIR_TO,
		AUDIODIR_INTERCOM,
		AUDIODIR_PROMISCUOUS,
		GROUP,
		ALLCALL
	}

	/// <summary>
	/// Client is 0, the mode every login announces unless the app sets another.
	/// </summary>
	public enum ClientMode
	{
		Client = 0,
		Server,
		ClientModeDispatch
	}

	public enum MobileMappingMode
	{
		LowAccuracy = 0,
		TX_Only
	}

	public enum MobileGpsStatus
	{
		Disabled = 0,
		Enabled,
		CurrentLocation
	}

	/// <summary>
	/// Available is 0; the subscriber list tests for 0 to mean available.
	/// </summary>
	public enum USER_AVAILABILITY_STATUS
	{
		Available = 0,
		Unavailable
	}

	/// <summary>
	/// Ok is the success answer to a request that waits for a ServerReplyMsg; KEYERR_NONE is the
	/// same answer under the name the emergency manager reads.
	/// </summary>
	public enum SERVER_REPLY
	{
		Ok = 0,
		Failed,
		KEYERR_NONE = Ok
	}

	/// <summary>
	/// All is 0: a query that sets no filter asks for every kind of event.
	/// </summary>
	public enum QueryHistoryFilter
	{
		All = 0,
		Audio,
		Text,
		Emergency
	}

	public enum FILESTREAMERSTATE
	{
		FST_IDLE = 0,
		FST_PLAYING
	}

	public enum IndicatorIdType
	{
		None = 0
	}

	public enum GPS_MODE
	{
		AUTO = 0
	}

	public enum ICU_ERROR
	{
		NONE = 0
	}

	public enum GatewaySettingsReplyEnum
	{
		Ok = 0
	}

	public enum RadioConnectionType
	{
		None = 0
	}

	public enum IOActiveState
	{
		Low = 0
	}

	public enum RepeaterSlot
	{
		Slot1 = 0
	}

	public enum HyteraRepeaterSlotType
	{
		SingleSlot = 0
	}

	public enum HyteraRepeaterType
	{
		Digital = 0
	}

	public enum HyteraCallType
	{
		Group = 0
	}

	public enum RTPEncodingType
	{
		GSM = 0
	}

	public enum ICURadioAliasType
	{
		Private = 0
	}

	public enum MultiSpeakVersion
	{
		V3 = 0
	}

	public enum SystemType
	{
		Windows = 0
	}

	public enum Status_ChannelType
	{
		None = 0
	}

	public enum Status_SystemMode
	{
		None = 0
	}

	public enum TxAniType
	{
		None = 0
	}
}
