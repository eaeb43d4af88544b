/*
 * Returns the protocol id and version together with one ICU_ERROR value, which is zero by default.
 */
using CustomSerializer;

namespace TurboVUi
{
	public class ICUSetSettingsResponse
	{
		[CustomSerializer.FieldOrder(0)] public ushort CTIProtocolId;
		[CustomSerializer.FieldOrder(1)] public byte CTIProtocolVersion;
		[CustomSerializer.FieldOrder(2)] public ICU_ERROR error;
	}
}
