/*
 * Defines the gateway settings messages: one payload class with sixteen ordered fields, two
 * subclasses that reuse it unchanged under the AdminBaseMessage interface, and a reply that
 * carries one enum result.
 */
using System;
using CustomSerializer;

namespace TurboVUi
{
	public class GatewaySettingsReplyMsg
	{
		[CustomSerializer.FieldOrder(0)] public GatewaySettingsReplyEnum response;

		public GatewaySettingsReplyMsg() { }
		public GatewaySettingsReplyMsg(GatewaySettingsReplyEnum response)
		{
			this.response = response;
		}
	}

	/// <summary>
	/// Adds no fields, so a get request and a set request share the exact field layout of
	/// GatewaySettingsMsg and differ only in their type.
	/// </summary>
	public class GetGatewaySettingsMsg : GatewaySettingsMsg, AdminBaseMessage
	{
		public GetGatewaySettingsMsg() : base() { }
	}

	public class SetGatewaySettingsMsg : GatewaySettingsMsg, AdminBaseMessage
	{
		public SetGatewaySettingsMsg() : base() { }
	}

	public class GatewaySettingsMsg
	{
		[CustomSerializer.FieldOrder(0)] public NetworkInfo NetworkInfo = new NetworkInfo();
		[CustomSerializer.FieldOrder(1)] public string RadioIp = "";
		[CustomSerializer.FieldOrder(2)] public int RadioId;
		[CustomSerializer.FieldOrder(3)] public byte CAINetwork;
		[CustomSerializer.FieldOrder(4)] public byte CAIGroupNetwork;
		[CustomSerializer.FieldOrder(5)] public ushort ARSPort;
		[CustomSerializer.FieldOrder(6)] public ushort TMSPort;
		[CustomSerializer.FieldOrder(7)] public float AudioTx;
		[CustomSerializer.FieldOrder(8)] public float AudioRx;
		[CustomSerializer.FieldOrder(9)] public DateTime DateTime;
		[CustomSerializer.FieldOrder(10)] public byte TimeZoneOffset;
		/// <summary>
		/// Arrays start empty rather than null, as the strings start empty, so a freshly built
		/// message holds zero accounts and aliases instead of null references.
		/// </summary>
		[CustomSerializer.FieldOrder(11)] public UserAccount[] accounts = new UserAccount[0];
		[CustomSerializer.FieldOrder(12)] public RadioAlias[] aliases = new RadioAlias[0];
		[CustomSerializer.FieldOrder(13)] public string GatewayVersion = "";
		[CustomSerializer.FieldOrder(14)] public int GatewayLicenses = 0;
		[CustomSerializer.FieldOrder(15)] public string ActivationExpiration = "";

        public GatewaySettingsMsg()
        {

        }
	}
}
