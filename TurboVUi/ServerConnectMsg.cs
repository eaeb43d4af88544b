/*
 * Declares two connection messages that both implement IgnoreLoginBaseMessage and
 * AudioOnlyClientModeMessage: one has no fields, and one carries three server version numbers that
 * default to zero.
 */
using CustomSerializer;

namespace TurboVUi
{
	public class ServerConnectMsg : IgnoreLoginBaseMessage, AudioOnlyClientModeMessage
	{
		public ServerConnectMsg() :	base() {}
	}

	public class ServerConnectVersionMsg : IgnoreLoginBaseMessage, AudioOnlyClientModeMessage
	{
		[CustomSerializer.FieldOrder(0)] public int serverMajorVersion = 0;
		[CustomSerializer.FieldOrder(1)] public int serverMinorVersion = 0;
		[CustomSerializer.FieldOrder(2)] public int serverBuildVersion = 0;

		public ServerConnectVersionMsg() :	base() {}
	}
}
