/*
 * Map marker contract with a position, a status and settable visibility; moving and restyling a
 * marker both take a title, and a status change also takes a RouteType to say what the marker
 * stands for.
 */
namespace DrabeLio.Core
{
    public interface IMapMarker
    {
        LatLong LatLong { get; }
        RouteStatus Status { get; }
        bool Visible { get; set; }

        void ChangePosition(LatLong latlong, string title);
        void ChangeStatus(RouteStatus status, RouteType type, string title);

        void Remove();
    }
    public enum RouteStatus
    {
        Moving,
        Stopped,
        Unavailable
    }
    public enum RouteType
    {
        Radio,
        Client,
        Self,
        Other,
    }

    public delegate void RouteUpdatedHandler(Route route);
}
