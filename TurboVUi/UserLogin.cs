/*
 * Defines the login request and reply messages. The request constructor picks how the password is
 * carried from the client major version. The reply constructor fills in server version and mapping
 * details and always sets GPS-from-client support and the Protobuf protocol version. Fields that
 * the constructors leave alone keep their initializers, so the parameterless constructors give
 * CustomSerializer as the protocol version, empty strings and a User from User.CreateUnknownId.
 */
using CustomSerializer;

namespace TurboVUi
{
	public class LoginRequest : IgnoreLoginBaseMessage
	{
		[CustomSerializer.FieldOrder(0)] public LICENSE_TYPE license_type;
		[CustomSerializer.FieldOrder(1)] public string user = "";
		[CustomSerializer.FieldOrder(2)] public string pass = "";
		[CustomSerializer.FieldOrder(3)] public string computerUser = "";
		[CustomSerializer.FieldOrder(4)] public string computerName = "";
		[CustomSerializer.FieldOrder(5)] public string[] ip = new string[0];
		[CustomSerializer.FieldOrder(6)] public string MACAddress = "";
		[CustomSerializer.FieldOrder(7)] public int clientMajorVersion;
		[CustomSerializer.FieldOrder(8)] public int clientMinorVersion;
		[CustomSerializer.FieldOrder(9)] public AudioFormatCompression receiveAudioCompression = AudioFormatCompression.OpenGSM;
		[CustomSerializer.FieldOrder(10)] public ulong patchId = 0;
		[CustomSerializer.FieldOrder(11)] public User lastUserLogin = User.CreateUnknownId();
		[CustomSerializer.FieldOrder(12)] public string SHA256Password = "";
		[CustomSerializer.FieldOrder(13)] public string dispatchLicenseId = "";
		[CustomSerializer.FieldOrder(14)] public ProtocolVersion clientProtocolVersion = ProtocolVersion.CustomSerializer;

		public LoginRequest() :	base() {}
		/// <summary>
		/// Leaves receiveAudioCompression, patchId, lastUserLogin, dispatchLicenseId and
		/// clientProtocolVersion at their initializers.
		/// </summary>
		public LoginRequest(LICENSE_TYPE license_type, string u, string p, string computerUser, string computerName, string[] ip, string MACAddress, int maj, int min ) : base()  
		{
			this.license_type = license_type;
			user = u;
			// For a major version of 8 or more, the plain password is left empty and only its hash
			// is stored. For example, maj 8 gives pass "" with SHA256Password set from p, while
			// maj 7 gives pass p with SHA256Password still "".
			if (maj >= 8)
				pass = "";
			else
				pass = p;
			this.computerUser = computerUser;
			this.computerName = computerName;
			// The ip array is assigned by reference, so the caller's array and this field are the
			// same object.
			this.ip = ip;
			this.MACAddress = MACAddress;
			this.clientMajorVersion = maj;
			this.clientMinorVersion = min;
			if (maj >= 8)
				SHA256Password = Shared.SHA256.GetAsciiHash(p); // new servers use the SHA256Password field (the other password is blank so they know to look at this field instead).
		}
	}

	public class LoginReply : IgnoreLoginBaseMessage, AudioOnlyClientModeMessage
	{
		[CustomSerializer.FieldOrder(0)] public LOGIN_REPLY response;
		[CustomSerializer.FieldOrder(1)] public User user = User.CreateUnknownId();
		[CustomSerializer.FieldOrder(2)] public byte trialTimeout;
		[CustomSerializer.FieldOrder(3)] public UserAccount account = new UserAccount();
		[CustomSerializer.FieldOrder(4)] public int serverMajorVersion;
		[CustomSerializer.FieldOrder(5)] public int serverMinorVersion;
		[CustomSerializer.FieldOrder(6)] public int serverBuildVersion;
		[CustomSerializer.FieldOrder(7)] public bool mobileMappingEnabled;
		[CustomSerializer.FieldOrder(8)] public bool clientToClientEnabled = true;
		[CustomSerializer.FieldOrder(9)] public MobileMappingMode MobileMappingMode = MobileMappingMode.LowAccuracy;
		[CustomSerializer.FieldOrder(10)] public bool GpsFromClientSupported = false;
		[CustomSerializer.FieldOrder(11)] public ProtocolVersion serverProtocolVersion = ProtocolVersion.CustomSerializer;

		public LoginReply() :	base() {}
		/// <summary>
		/// clientToClientEnabled is not a parameter and stays true, and radioType is not stored.
		/// Because GpsFromClientSupported and serverProtocolVersion are fixed below, only a
		/// parameterless LoginReply keeps false and CustomSerializer for them.
		/// </summary>
		public LoginReply( UserAccount account, LOGIN_REPLY response, User user, byte trialTimeout, int maj, int min, int build, RadioConnectionType radioType, bool mobileMappingEnabled, MobileMappingMode mobileMappingMode ) : base() 
		{
			this.account = account;
			this.response = response;
			this.user = user;
			this.trialTimeout = trialTimeout;
			this.serverMajorVersion = maj;
			this.serverMinorVersion = min;
			this.serverBuildVersion = build;
			this.mobileMappingEnabled = mobileMappingEnabled;
			this.MobileMappingMode = mobileMappingMode;
			this.GpsFromClientSupported = true;
			this.serverProtocolVersion= ProtocolVersion.Protobuf;
		}
	}
}
