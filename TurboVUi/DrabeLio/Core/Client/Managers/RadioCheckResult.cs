/*
 * The three outcomes of a radio check: available, unavailable or timed out.
 */
using System.Threading;
using DrabeLio.Core.ApplicationModels.Objects;
using TurboVUi;
using DrabeLio.Core.IO.MessageDispatcher;

namespace DrabeLio.Core.Client.Managers
{
    public enum RadioCheckResult
    {
        Available,
        Unavailable,
        Timeout,
    }
}
