using System;
using CustomSerializer;

namespace TurboVUi
{
	public class SetClientModeMsg
	{
		[CustomSerializer.FieldOrder(0)] public ClientMode mode;

		public SetClientModeMsg() { }
		public SetClientModeMsg(ClientMode mode)
		{
			this.mode = mode;
		}
	}

	public class GatewayNameMsg
	{
		[CustomSerializer.FieldOrder(0)] public string name = "";

		public GatewayNameMsg() { }
	}

	public class RadioFirmwareVersMsg
	{
		[CustomSerializer.FieldOrder(0)] public FirmwareVersion version;

		public RadioFirmwareVersMsg() { }
	}

	/// <summary>
	/// The gateway's clock, in UTC.
	/// </summary>
	public class UpdateGatewayTimeMsg
	{
		[CustomSerializer.FieldOrder(0)] public DateTime dateTime;

		public UpdateGatewayTimeMsg() { }
	}

	/// <summary>
	/// From the client, the channel it asks for; from the gateway, the channel now set. The
	/// constructor takes the channel first.
	/// </summary>
	public class ChannelZoneStateMsg
	{
		[CustomSerializer.FieldOrder(0)] public ushort zone;
		[CustomSerializer.FieldOrder(1)] public ushort chan;

		public ChannelZoneStateMsg() { }
		public ChannelZoneStateMsg(ushort chan, ushort zone)
		{
			this.chan = chan;
			this.zone = zone;
		}
	}

	public class ChannelZoneNameUpdateMsg
	{
		[CustomSerializer.FieldOrder(0)] public Zone[] zones = new Zone[0];

		public ChannelZoneNameUpdateMsg() { }
	}

	public class EmergencyStateMsg
	{
		[CustomSerializer.FieldOrder(0)] public bool enabled;

		public EmergencyStateMsg() { }
		public EmergencyStateMsg(bool enabled)
		{
			this.enabled = enabled;
		}
	}

	public class EmergencyReceiveMsg
	{
		[CustomSerializer.FieldOrder(0)] public User user;

		public EmergencyReceiveMsg() { }
	}

	/// <summary>
	/// The gateway's answer to a request that waits for one, on the request's uid.
	/// </summary>
	public class ServerReplyMsg
	{
		[CustomSerializer.FieldOrder(0)] public SERVER_REPLY reply;

		public ServerReplyMsg() { }
	}

	/// <summary>
	/// A notice from the gateway, shown to the user.
	/// </summary>
	public class ClientNotifyMsg
	{
		[CustomSerializer.FieldOrder(0)] public string msg = "";

		public ClientNotifyMsg() { }
	}

	public class SendTextMsg
	{
		[CustomSerializer.FieldOrder(0)] public User to;
		[CustomSerializer.FieldOrder(1)] public string text = "";

		public SendTextMsg() { }
		public SendTextMsg(User to, string text)
		{
			this.to = to;
			this.text = text;
		}
	}

	/// <summary>
	/// The gateway's echo of a text this user sent.
	/// </summary>
	public class OnSendTextMsg
	{
		[CustomSerializer.FieldOrder(0)] public User fromUser;
		[CustomSerializer.FieldOrder(1)] public User toUser;
		[CustomSerializer.FieldOrder(2)] public string text = "";
		[CustomSerializer.FieldOrder(3)] public DateTime dateTime;

		public OnSendTextMsg() { }
	}

	public class ReceiveTextMsg
	{
		[CustomSerializer.FieldOrder(0)] public User user;
		[CustomSerializer.FieldOrder(1)] public string text = "";
		[CustomSerializer.FieldOrder(2)] public DateTime dateTime;

		public ReceiveTextMsg() { }
	}

	public class AckTextMsg
	{
		public AckTextMsg() { }
	}

	public class UserStatusChangeMsgV2
	{
		[CustomSerializer.FieldOrder(0)] public UserAvailabilityStructV2[] status = new UserAvailabilityStructV2[0];
		[CustomSerializer.FieldOrder(1)] public bool isDataCurrent;

		public UserStatusChangeMsgV2() { }
	}

	/// <summary>
	/// Clients online, with gpsInfo[i] for users[i]; isCurrent false means the whole list.
	/// </summary>
	public class PCUserExAvailableMsg
	{
		[CustomSerializer.FieldOrder(0)] public PCUserEx[] users = new PCUserEx[0];
		[CustomSerializer.FieldOrder(1)] public MobileGpsInfo[] gpsInfo = new MobileGpsInfo[0];
		[CustomSerializer.FieldOrder(2)] public bool isCurrent;

		public PCUserExAvailableMsg() { }
	}

	public class PCUserExUnavailableMsg
	{
		[CustomSerializer.FieldOrder(0)] public PCUserEx[] users = new PCUserEx[0];

		public PCUserExUnavailableMsg() { }
	}

	public class RemoteCheckRadioMsg
	{
		[CustomSerializer.FieldOrder(0)] public User user;

		public RemoteCheckRadioMsg() { }
		public RemoteCheckRadioMsg(User user)
		{
			this.user = user;
		}
	}

	public class CallAlertMsg
	{
		[CustomSerializer.FieldOrder(0)] public User user;

		public CallAlertMsg() { }
		public CallAlertMsg(User user)
		{
			this.user = user;
		}
	}

	/// <summary>
	/// The client's own position, sent while mobile mapping is on.
	/// </summary>
	public class UpdateMobileGpsInfoMsg : MobileGpsInfo
	{
		public UpdateMobileGpsInfoMsg() : base() { }
	}

	public class RadioDisplay2Msg
	{
		[CustomSerializer.FieldOrder(0)] public RadioDisplayLineMsg[] lines = new RadioDisplayLineMsg[0];

		public RadioDisplay2Msg() { }
	}

	/// <summary>
	/// One line of the radio's display; equal lines leave the display unchanged.
	/// </summary>
	public class RadioDisplayLineMsg
	{
		[CustomSerializer.FieldOrder(0)] public string text = "";

		public RadioDisplayLineMsg() { }

		public override bool Equals(object obj)
		{
			var other = obj as RadioDisplayLineMsg;
			return other != null && other.text == text;
		}

		public override int GetHashCode()
		{
			return text == null ? 0 : text.GetHashCode();
		}
	}

	public class IndicatorsUpdateMsgV2
	{
		[CustomSerializer.FieldOrder(0)] public IndicatorUpdateMsgV2[] Indicators = new IndicatorUpdateMsgV2[0];

		public IndicatorsUpdateMsgV2() { }
	}

	public class IndicatorUpdateMsgV2
	{
		[CustomSerializer.FieldOrder(0)] public IndicatorIdType IndicatorId;
		[CustomSerializer.FieldOrder(1)] public bool IndicatorState;

		public IndicatorUpdateMsgV2() { }
	}

	public class IndicatorGaugesUpdateMsg
	{
		[CustomSerializer.FieldOrder(0)] public IndicatorGaugeUpdateMsg[] IndicatorGauges = new IndicatorGaugeUpdateMsg[0];

		public IndicatorGaugesUpdateMsg() { }
	}

	public class IndicatorGaugeUpdateMsg
	{
		[CustomSerializer.FieldOrder(0)] public IndicatorIdType IndicatorId;
		[CustomSerializer.FieldOrder(1)] public short IndicatorValue;

		public IndicatorGaugeUpdateMsg() { }
	}
}
