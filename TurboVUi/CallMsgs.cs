/*
 * Message types for asking to talk and for carrying an audio stream: a request and its reply, then
 * begin, data and end messages, all keyed by an AudioID. Each field's FieldOrder number is its
 * position in FieldSerializer's encoding. The public parameterless constructors let the reader
 * create an instance before filling in the fields.
 */
using CustomSerializer;

namespace TurboVUi
{
	/// <summary>
	/// Asks the gateway for the right to talk to target with a new stream id.
	/// </summary>
	public class RequestToSendAudioMsg
	{
		/// <summary>
		/// Fields are encoded in FieldOrder sequence, so renumbering or reordering them changes the
		/// bytes on the wire for whatever reads them.
		/// </summary>
		[CustomSerializer.FieldOrder(0)] public AUDIO_DIRECTION dir;
		[CustomSerializer.FieldOrder(1)] public User target;
		[CustomSerializer.FieldOrder(2)] public AudioID audioId;

		public RequestToSendAudioMsg() { }
		public RequestToSendAudioMsg(AUDIO_DIRECTION dir, User target, AudioID audioId)
		{
			this.dir = dir;
			this.target = target;
			this.audioId = audioId;
		}
	}

	/// <summary>
	/// The answer to RequestToSendAudioMsg; a grant carries the stream id that was asked for.
	/// </summary>
	public class RequestToSendAudioReplyMsg
	{
		[CustomSerializer.FieldOrder(0)] public bool success;
		[CustomSerializer.FieldOrder(1)] public AudioID audioId;
		[CustomSerializer.FieldOrder(2)] public AUDIO_DIRECTION audioDir;
		[CustomSerializer.FieldOrder(3)] public User toUser;

		public RequestToSendAudioReplyMsg() { }
	}

	public class AudioStreamBeginMsg
	{
		[CustomSerializer.FieldOrder(0)] public AudioID aid;
		[CustomSerializer.FieldOrder(1)] public PCMAudioFormat audioFormat;
		[CustomSerializer.FieldOrder(2)] public AudioStreamType streamType;
		[CustomSerializer.FieldOrder(3)] public User toUser;
		[CustomSerializer.FieldOrder(4)] public User fromUser;
		/// <summary>
		/// These fields take one byte each on the wire, so their values run from 0 to 255.
		/// </summary>
		[CustomSerializer.FieldOrder(5)] public byte priority;
		[CustomSerializer.FieldOrder(6)] public byte crossMuteId;

		public AudioStreamBeginMsg() { }
		public AudioStreamBeginMsg(AudioID aid, PCMAudioFormat audioFormat, AudioStreamType streamType, User toUser, User fromUser, byte priority, byte crossMuteId)
		{
			this.aid = aid;
			this.audioFormat = audioFormat;
			this.streamType = streamType;
			this.toUser = toUser;
			this.fromUser = fromUser;
			this.priority = priority;
			this.crossMuteId = crossMuteId;
		}
	}

	public class AudioStreamDataMsg
	{
		[CustomSerializer.FieldOrder(0)] public AudioID aid;
		/// <summary>
		/// This field takes two bytes on the wire and runs from 0 to 65535.
		/// </summary>
		[CustomSerializer.FieldOrder(1)] public ushort index;
		/// <summary>
		/// Written as an Int32 length followed by the bytes; a null array goes out as length -1 and
		/// comes back null.
		/// </summary>
		[CustomSerializer.FieldOrder(2)] public byte[] data;

		public AudioStreamDataMsg() { }
		public AudioStreamDataMsg(AudioID aid, ushort index, byte[] data)
		{
			this.aid = aid;
			this.index = index;
			this.data = data;
		}
	}

	public class AudioStreamEndMsg
	{
		[CustomSerializer.FieldOrder(0)] public AudioID aid;

		public AudioStreamEndMsg() { }
		public AudioStreamEndMsg(AudioID aid)
		{
			this.aid = aid;
		}
	}

	/// <summary>
	/// Who talks to whom on the gateway; a nonzero group makes it a group call.
	/// </summary>
	public class CallStatusChangeMsg
	{
		[CustomSerializer.FieldOrder(0)] public CALL_DIRECTION dir;
		[CustomSerializer.FieldOrder(1)] public User fromUser;
		[CustomSerializer.FieldOrder(2)] public User toUser;
		[CustomSerializer.FieldOrder(3)] public uint group;

		public CallStatusChangeMsg() { }
	}
}
