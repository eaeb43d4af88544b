/*
 * Delegate type passing the ClientRawDisplayManager whose raw display changed.
 */
using TurboVUi;
using DrabeLio.Core.IO.MessageDispatcher;

namespace DrabeLio.Core.Client.Managers
{
    public delegate void RawDisplayChangedHandler(ClientRawDisplayManager sender);
}
