/*
 * Gives code that works through the factory interface a new DroidSocket on each CreateInstance
 * call.
 */
using ValneTia.Android;
using ValneTia.IO.Sockets;
using TurboVUiAppController;

namespace Droid
{
	public class DroidSocketFactory : IFactory<ISocket>
	{
		#region IFactory<ISocket> Members

		public ISocket CreateInstance()
		{
			return new DroidSocket();
		}
		#endregion
	}
}
