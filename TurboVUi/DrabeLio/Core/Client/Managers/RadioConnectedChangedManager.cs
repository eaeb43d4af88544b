/*
 * Delegate type reporting a radio-connected state as a bool, with sender.
 */
using TurboVUi;
using DrabeLio.Core.IO.MessageDispatcher;

namespace DrabeLio.Core.Client.Managers
{
    public delegate void RadioConnectedChangedHandler(object sender, bool state);
}
