/*
 * Shows one subscriber's last reported position. Setting TargetUser looks that user up in the
 * client's status store and replaces the page content. The new content is either a text notice,
 * when no position is known, or a map holding a single route for the user and centred on the
 * position. Each assignment rebuilds the content from the status at that moment.
 */
using System.Collections.ObjectModel;
using DrabeLio.Core;
using TurboVUi;
using TurboVUiAppController;
using Xamarin.Forms;

namespace TurboVUiForms
{
    /// <summary>
    /// "Locate On Map": the target subscriber's last reported position on a map, centred on it.
    /// </summary>
    public class LiveMapScreen : UIContentPage
    {
        public enum LiveMapApplicationMode
        {
            ShowingIndividualUserOnMap
        }

        private readonly TurboVUIClient client;
        private User targetUser;

        public LiveMapScreen(TurboVUIClient client, LiveMapApplicationMode mode)
        {
            this.client = client;
            // The title is the gateway name of the current session, read once at construction.
            Title = client.ClientController.Session.GatewayName;
        }

        public User TargetUser
        {
            get { return targetUser; }
            set
            {
                targetUser = value;
                UserAvailabilityStructV2 status = client.ClientController.Statuses.GetSubscriberStatus(value);
                // Latitude and longitude both 0 count as no position, the same as a missing
                // status.
                if (status == null || (status.latitude == 0 && status.longitude == 0))
                {
                    Content = new Label { Text = "No position is known for " + value.ToDisplayString() + ".", TextColor = Color.Blue };
                    return;
                }
                // Client users get a client route, and every other user gets a radio route.
                var route = new Route { ID = value.GetIdString(), Name = value.ToDisplayString(), RouteType = value.isClient ? RouteType.Client : RouteType.Radio };
                route.Update(MappingScreen.createRoutePointFromMsg(status));
                Content = new CTIGoogleMapView
                {
                    CurLat = status.latitude,
                    CurLong = status.longitude,
                    CenterOnInitialPoint = true,
                    Zoom = 10.0f,
                    Routes = new ObservableCollection<Route> { route },
                    InactiveRoutesVisible = true
                };
            }
        }
    }
}
