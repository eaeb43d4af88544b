/*
 * Declares events raised when the mobile keyboard shows or hides, each passing its rectangle.
 */
using System;

namespace TurboVUiAppController
{
    #region Keyboard interface
    public interface IMobileKeyboard
    {
        event Action<KeyboardRect> OnShow;
        event Action<KeyboardRect> OnHide;
    }
    #endregion
}
