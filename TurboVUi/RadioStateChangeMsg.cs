/*
 * Carries one connected flag, false by default, set by the constructor or directly.
 */
using CustomSerializer;

namespace TurboVUi
{
	public class RadioStateChangeMsg
	{
		[CustomSerializer.FieldOrder(0)] public bool connected = false;

		public RadioStateChangeMsg() { }
		public RadioStateChangeMsg(bool connected)
		{
			this.connected = connected;
		}
	}
}
