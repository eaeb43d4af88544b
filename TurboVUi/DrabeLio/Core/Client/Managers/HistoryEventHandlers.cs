/*
 * Delegate types a HistoryEventManager raises for one removed GWHistoryEvent, a batch of updated
 * events as an IEnumerable, or clearing all events.
 */
using System.Collections.Generic;
using TurboVUi;

namespace DrabeLio.Core.Client.Managers
{
    public delegate void HistoryEventRemovedHandler(HistoryEventManager sender, GWHistoryEvent historyEvent);
    public delegate void HistoryEventUpdateHandler(HistoryEventManager sender, IEnumerable<GWHistoryEvent> updates);
    public delegate void HistoryEventsClearedHandler(HistoryEventManager sender);
}
