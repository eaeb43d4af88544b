/*
 * Message types for the gateway's kept history. A client asks for one user's events with
 * QueryHistoryMsg, or for each user's newest event with QueryMostRecentHistoryMsg, and each reply
 * sorts events into audio, text and emergency arrays. A kept call is replayed by its AudioID with
 * HistoryAudioFileStartMsg and stopped with HistoryAudioFileStopMsg;
 * HistoryAudioFileStateChangeMsg and HistoryAudioFileDataMsg carry the stream's state and data
 * chunks. FieldOrder numbers fix each field's place in the CustomSerializer encoding.
 */
using System;
using CustomSerializer;

namespace TurboVUi
{
	/// <summary>
	/// One event the gateway kept; timestamp is gateway time (UTC).
	/// </summary>
	public class GWHistoryEvent
	{
		/// <summary>
		/// The base holds orders 0 and 1, so every subclass numbers its own fields from 2 upward.
		/// </summary>
		[CustomSerializer.FieldOrder(0)] public DateTime timestamp;
		[CustomSerializer.FieldOrder(1)] public User user;

		public GWHistoryEvent() { }
	}

	public class GWAudioHistoryEvent : GWHistoryEvent
	{
		/// <summary>
		/// toUser through event_elaps take orders 2 to 5 and follow timestamp and user.
		/// </summary>
		[CustomSerializer.FieldOrder(2)] public User toUser;
		[CustomSerializer.FieldOrder(3)] public AUDIOEVENT_DIR audio_dir;
		[CustomSerializer.FieldOrder(4)] public int toGroup;
		[CustomSerializer.FieldOrder(5)] public TimeSpan event_elaps;

		public GWAudioHistoryEvent() : base() { }
	}

	/// <summary>
	/// An audio event with the stream id of the call, to replay it by.
	/// </summary>
	public class GWAudioHistoryEventV2 : GWAudioHistoryEvent
	{
		/// <summary>
		/// audio_id takes order 6, after the six numbers its two base classes use.
		/// </summary>
		[CustomSerializer.FieldOrder(6)] public AudioID audio_id;

		public GWAudioHistoryEventV2() : base() { }
	}

	public class GWTextHistoryEvent : GWHistoryEvent
	{
		/// <summary>
		/// A sibling of GWAudioHistoryEvent, so it reuses orders 2 and 3 for its own fields; only
		/// the base's 0 and 1 are shared.
		/// </summary>
		[CustomSerializer.FieldOrder(2)] public User toUser;
		/// <summary>
		/// Starts as "", so a newly built event never holds null text.
		/// </summary>
		[CustomSerializer.FieldOrder(3)] public string text = "";

		public GWTextHistoryEvent() : base() { }
	}

	/// <summary>
	/// Carries only the base's timestamp and user.
	/// </summary>
	public class GWEmergencyHistoryEvent : GWHistoryEvent
	{
		public GWEmergencyHistoryEvent() : base() { }
	}

	/// <summary>
	/// Asks for up to count events of user from start on, backwards unless searchForward; the
	/// reply echoes user, start, searchForward and Filter.
	/// </summary>
	public class QueryHistoryMsg
	{
		[CustomSerializer.FieldOrder(0)] public DateTime start;
		[CustomSerializer.FieldOrder(1)] public User user;
		[CustomSerializer.FieldOrder(2)] public bool searchForward;
		[CustomSerializer.FieldOrder(3)] public int count;
		[CustomSerializer.FieldOrder(4)] public QueryHistoryFilter Filter;

		public QueryHistoryMsg() { }
		/// <summary>
		/// Leaves Filter at its default, QueryHistoryFilter.All (0), so a query built this way asks
		/// for every kind of event.
		/// </summary>
		public QueryHistoryMsg(DateTime start, User user, bool searchForward, int count)
		{
			this.start = start;
			this.user = user;
			this.searchForward = searchForward;
			this.count = count;
		}
	}

	public class QueryHistoryReply
	{
		[CustomSerializer.FieldOrder(0)] public User user;
		[CustomSerializer.FieldOrder(1)] public DateTime start;
		[CustomSerializer.FieldOrder(2)] public bool searchForward;
		[CustomSerializer.FieldOrder(3)] public QueryHistoryFilter Filter;
		/// <summary>
		/// Each array starts empty, so a reply built with no events of a kind holds a zero-length
		/// array, not null. Its audio entries are of the V2 type, each carrying the audio_id a
		/// replay needs.
		/// </summary>
		[CustomSerializer.FieldOrder(4)] public GWAudioHistoryEventV2[] audio = new GWAudioHistoryEventV2[0];
		[CustomSerializer.FieldOrder(5)] public GWTextHistoryEvent[] text = new GWTextHistoryEvent[0];
		[CustomSerializer.FieldOrder(6)] public GWEmergencyHistoryEvent[] emergency = new GWEmergencyHistoryEvent[0];

		public QueryHistoryReply() { }
	}

	/// <summary>
	/// Asks for the newest event of each user, of the kinds Filter names.
	/// </summary>
	public class QueryMostRecentHistoryMsg
	{
		[CustomSerializer.FieldOrder(0)] public QueryHistoryFilter Filter;

		public QueryMostRecentHistoryMsg() { }
	}

	public class QueryMostRecentHistoryReply
	{
		/// <summary>
		/// Holds the same three arrays as QueryHistoryReply, with the same empty start, but echoes
		/// no query fields.
		/// </summary>
		[CustomSerializer.FieldOrder(0)] public GWAudioHistoryEventV2[] audio = new GWAudioHistoryEventV2[0];
		[CustomSerializer.FieldOrder(1)] public GWTextHistoryEvent[] text = new GWTextHistoryEvent[0];
		[CustomSerializer.FieldOrder(2)] public GWEmergencyHistoryEvent[] emergency = new GWEmergencyHistoryEvent[0];

		public QueryMostRecentHistoryReply() { }
	}

	/// <summary>
	/// Plays a kept call from position (0 to 1) on.
	/// </summary>
	public class HistoryAudioFileStartMsg
	{
		[CustomSerializer.FieldOrder(0)] public AudioID aid;
		[CustomSerializer.FieldOrder(1)] public float position;

		public HistoryAudioFileStartMsg() { }
		public HistoryAudioFileStartMsg(AudioID aid, float position)
		{
			this.aid = aid;
			this.position = position;
		}
	}

	/// <summary>
	/// Has no fields; the message type alone is the request.
	/// </summary>
	public class HistoryAudioFileStopMsg
	{
		public HistoryAudioFileStopMsg() { }
	}

	public class HistoryAudioFileStateChangeMsg
	{
		[CustomSerializer.FieldOrder(0)] public PCMAudioFormat audioFormat;
		[CustomSerializer.FieldOrder(1)] public AudioID audioId;
		[CustomSerializer.FieldOrder(2)] public FILESTREAMERSTATE state;

		public HistoryAudioFileStateChangeMsg() { }
	}

	public class HistoryAudioFileDataMsg
	{
		[CustomSerializer.FieldOrder(0)] public AudioID aid;
		[CustomSerializer.FieldOrder(1)] public byte[] data;
		[CustomSerializer.FieldOrder(2)] public float pos;

		public HistoryAudioFileDataMsg() { }
	}
}
