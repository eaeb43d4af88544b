/*
 * Supplies the current DateTime through one interface property.
 */
using System;

namespace DrabeLio.Core.Client.Managers
{
    public interface ITimeSource
    {
        DateTime DateTime { get; }
    }
}
