using System;
using CustomSerializer;

namespace TurboVUi
{
	/// <summary>
	/// Marks messages the gateway takes before login.
	/// </summary>
	public interface IgnoreLoginBaseMessage { }

	/// <summary>
	/// Marks messages that still flow while the client is in audio-only mode.
	/// </summary>
	public interface AudioOnlyClientModeMessage { }

	/// <summary>
	/// Marks messages only an administrator may send.
	/// </summary>
	public interface AdminBaseMessage { }

	/// <summary>
	/// A radio, group, gateway or phone/desktop client. Two users are equal when id and group flag
	/// are, whatever their name, other flags or runtime type.
	/// </summary>
	public class User
	{
		public const ulong UnknownId = 0;
		public const ulong AllCallId = 0xFFFFFF;

		[CustomSerializer.FieldOrder(0)] public ulong id;
		[CustomSerializer.FieldOrder(1)] public string name = "";
		[CustomSerializer.FieldOrder(2)] public bool isGroup;
		[CustomSerializer.FieldOrder(3)] public bool isBase;
		[CustomSerializer.FieldOrder(4)] public bool isClient;
		[CustomSerializer.FieldOrder(5)] public bool isMototrboRadio;
		[CustomSerializer.FieldOrder(6)] public bool isMDC;
		[CustomSerializer.FieldOrder(7)] public bool isGateway;
		[CustomSerializer.FieldOrder(8)] public bool isAdmin;

		public User() { }
		public User(ulong id, string name)
		{
			this.id = id;
			this.name = name;
		}

		/// <summary>
		/// A new user each time, since callers change the users they get.
		/// </summary>
		public static User CreateUnknownId()
		{
			return new User(UnknownId, "");
		}

		public static User CreateAllCall()
		{
			return new User(AllCallId, "All Call") { isGroup = true };
		}

		public bool IsUnknown { get { return id == UnknownId && !isGroup; } }
		public bool isRadio { get { return isMototrboRadio || isMDC; } }

		public bool IsAllCall()
		{
			return isGroup && id == AllCallId;
		}

		public bool IsEqualTo(User other)
		{
			return Equals(other);
		}

		/// <summary>
		/// The name, or the id when there is no name.
		/// </summary>
		public string ToDisplayString()
		{
			return string.IsNullOrEmpty(name) ? GetIdString() : name;
		}

		public string GetIdString()
		{
			return id.ToString();
		}

		public User Clone()
		{
			return (User)MemberwiseClone();
		}

		public override bool Equals(object obj)
		{
			var other = obj as User;
			return other != null && other.id == id && other.isGroup == isGroup;
		}

		public override int GetHashCode()
		{
			return id.GetHashCode() ^ (isGroup ? 0x40000000 : 0);
		}
	}

	/// <summary>
	/// A logged-in client; computerUser is "Android" or "IOS" for phones.
	/// </summary>
	public class PCUserEx : User
	{
		[CustomSerializer.FieldOrder(9)] public string computerUser = "";

		public PCUserEx() : base() { }
	}

	/// <summary>
	/// The account a login was granted; the client reads none of it.
	/// </summary>
	public class UserAccount
	{
		public UserAccount() { }
	}

	/// <summary>
	/// Names one audio stream: the sending user, its stream counter and its device.
	/// </summary>
	public class AudioID
	{
		[CustomSerializer.FieldOrder(0)] public ulong SourceUserId;
		[CustomSerializer.FieldOrder(1)] public ushort SourceStreamId;
		[CustomSerializer.FieldOrder(2)] public ulong SourceMac;

		public AudioID() { }
		public AudioID(ulong sourceUserId, ushort sourceStreamId, ulong sourceMac)
		{
			SourceUserId = sourceUserId;
			SourceStreamId = sourceStreamId;
			SourceMac = sourceMac;
		}

		public override bool Equals(object obj)
		{
			var other = obj as AudioID;
			return other != null && other.SourceUserId == SourceUserId && other.SourceStreamId == SourceStreamId && other.SourceMac == SourceMac;
		}

		public override int GetHashCode()
		{
			return SourceUserId.GetHashCode() ^ (SourceStreamId << 16) ^ SourceMac.GetHashCode();
		}

		public override string ToString()
		{
			return SourceUserId + "-" + SourceStreamId + "-" + SourceMac.ToString("X");
		}
	}

	public class FirmwareVersion
	{
		[CustomSerializer.FieldOrder(0)] public int major;
		[CustomSerializer.FieldOrder(1)] public int minor;
		[CustomSerializer.FieldOrder(2)] public int build;

		public FirmwareVersion() { }
		public FirmwareVersion(int major, int minor, int build)
		{
			this.major = major;
			this.minor = minor;
			this.build = build;
		}

		public string DisplayString { get { return ToString(); } }

		public override string ToString()
		{
			return major + "." + minor + "." + build;
		}

		public override bool Equals(object obj)
		{
			var other = obj as FirmwareVersion;
			return other != null && other.major == major && other.minor == minor && other.build == build;
		}

		public override int GetHashCode()
		{
			return (major << 20) ^ (minor << 10) ^ build;
		}
	}

	public class PCMAudioFormat
	{
		[CustomSerializer.FieldOrder(0)] public int sampleRate;
		[CustomSerializer.FieldOrder(1)] public int bitsPerSample;
		[CustomSerializer.FieldOrder(2)] public AudioFormatCompression compression;

		public PCMAudioFormat() { }
		public PCMAudioFormat(int sampleRate, int bitsPerSample, AudioFormatCompression compression)
		{
			this.sampleRate = sampleRate;
			this.bitsPerSample = bitsPerSample;
			this.compression = compression;
		}
	}

	public class Zone
	{
		[CustomSerializer.FieldOrder(0)] public ushort id;
		[CustomSerializer.FieldOrder(1)] public string name = "";
		[CustomSerializer.FieldOrder(2)] public Channel[] channels = new Channel[0];
		[CustomSerializer.FieldOrder(3)] public bool visible = true;

		public Zone() { }
	}

	public class Channel
	{
		[CustomSerializer.FieldOrder(0)] public ushort id;
		[CustomSerializer.FieldOrder(1)] public string name = "";
		[CustomSerializer.FieldOrder(2)] public bool visible = true;

		public Channel() { }
	}

	/// <summary>
	/// A subscriber's availability and last position; lastUpdated is gateway time (UTC). Equal
	/// when every field is, so a repeated report changes nothing.
	/// </summary>
	public class UserAvailabilityStructV2
	{
		[CustomSerializer.FieldOrder(0)] public User user = User.CreateUnknownId();
		[CustomSerializer.FieldOrder(1)] public USER_AVAILABILITY_STATUS status;
		[CustomSerializer.FieldOrder(2)] public DateTime lastUpdated;
		[CustomSerializer.FieldOrder(3)] public float latitude;
		[CustomSerializer.FieldOrder(4)] public float longitude;
		[CustomSerializer.FieldOrder(5)] public float speed;

		public UserAvailabilityStructV2() { }
		public UserAvailabilityStructV2(User user)
		{
			this.user = user;
		}

		public override bool Equals(object obj)
		{
			var other = obj as UserAvailabilityStructV2;
			return other != null && Equals(other.user, user) && other.status == status && other.lastUpdated == lastUpdated
				&& other.latitude == latitude && other.longitude == longitude && other.speed == speed;
		}

		public override int GetHashCode()
		{
			return (user == null ? 0 : user.GetHashCode()) ^ ((int)status << 28) ^ lastUpdated.GetHashCode();
		}
	}

	/// <summary>
	/// A client's position; only CurrentLocation carries one.
	/// </summary>
	public class MobileGpsInfo
	{
		[CustomSerializer.FieldOrder(0)] public MobileGpsStatus Status;
		[CustomSerializer.FieldOrder(1)] public float Lat;
		[CustomSerializer.FieldOrder(2)] public float Lon;
		[CustomSerializer.FieldOrder(3)] public float Speed;

		public MobileGpsInfo() { }
	}

	/// <summary>
	/// The gateway's network settings; the client reads none of them.
	/// </summary>
	public class NetworkInfo
	{
		public NetworkInfo() { }
	}

	/// <summary>
	/// A radio alias of the gateway settings; the client reads none of it.
	/// </summary>
	public class RadioAlias
	{
		public RadioAlias() { }
	}
}
