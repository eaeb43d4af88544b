/*
 * Delegate types for a ClientSubscriberStatusManager: updates and removals both carry a
 * UserAvailabilityStructV2 message, while clearing passes only the manager.
 */
using TurboVUi;

namespace DrabeLio.Core.Client.Managers
{
    public delegate void SubscriberStatusUpdateHandler(ClientSubscriberStatusManager manager, UserAvailabilityStructV2 msg);
    public delegate void SubscriberStatusRemovedHandler(ClientSubscriberStatusManager manager, UserAvailabilityStructV2 msg);
    public delegate void SubscriberStatusClearedHandler(ClientSubscriberStatusManager manager);
}
