/*
 * Declares keyboard show and hide events, each carrying a KeyboardRect.
 */
using System;
using TurboVUiAppController;

namespace Droid
{
	public class DroidKeyboard : IMobileKeyboard
	{
		#region Public Events

		public event Action<KeyboardRect> OnShow;
		public event Action<KeyboardRect> OnHide;
		#endregion

	}
}
