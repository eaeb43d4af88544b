using DrabeLio.Core;
using TurboVUi;

namespace TurboVUiForms
{
    public partial class MappingScreen
    {
        /// <summary>
        /// The subscriber's reported position, time and speed as a route point; the note is the
        /// subscriber's display name.
        /// </summary>
        internal static RoutePoint createRoutePointFromMsg(UserAvailabilityStructV2 msg)
        {
            return new RoutePoint(msg.latitude, msg.longitude, msg.user.ToDisplayString(), msg.lastUpdated, msg.speed, RoutePoint.GetRouteStatusFromUserAvailabilityMsg(msg));
        }
    }
}
