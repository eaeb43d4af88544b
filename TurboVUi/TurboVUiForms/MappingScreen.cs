/*
 * Shows subscriber positions as routes on a map or, when mapping is not licensed or no located
 * mobile subscriber exists, a single explanatory label. The constructor picks one of these modes
 * once, and every later handler repeats the same licence-and-GPS check. Positions flow from the
 * client controller's subscriber statuses through addorupdateRoute into pageRoutes, the collection
 * handed to the map view. Routes are filled when the map reports loading and again on each
 * Appearing; Disappearing empties them and detaches the live status listeners that Appearing
 * attached.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Sockets;

using Xamarin.Forms;

using ValneTia.XamarinFormsUI;

using DrabeLio;
using DrabeLio.Core;
using DrabeLio.Core.Client;
using DrabeLio.Core.Client.Managers;

using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;

using TurboVUi;
using TurboVUiAppController;


namespace TurboVUiForms
{
    public partial class MappingScreen : UIContentPage
    {
        private TurboVUIClient client;

        private ObservableCollection<Route> pageRoutes;
        private bool mapLoaded;

        
        private CTIGoogleMapView ctimapView;
        bool gpsAvailable;

        
        private const double centerLat = 0;
        private const double centerLong = 0;
        private ToolbarItem tbResetBounds;
        private const string resetImg = "resetmap.png";

        private ToolbarItem tbShowHideInactive;        
        private OverlayText overlay;

        private const string overlaytext_inactivehidden = "Inactive/current devices hidden ";
        private const string overlaytext_inactivevisible = "Inactive/current devices visible ";
        private const string overlaytext_resetbounds = "Resetting map to show radios";
        
        
        private const string inactiveShownImg = "toggle_on.png"; 
        private const string inactiveHiddenImg = "toggle_off.png";

        public MappingScreen(TurboVUIClient appController, double latitude = 0, double longitude = 0)
        {
            client = appController;
            // The title is read from the shared TurboVUIClient.Instance session rather than from
            // the appController argument.
            Title = TurboVUIClient.Instance.ClientController.Session.GatewayName;

            // Evaluated only here, so positions that arrive after construction do not switch a
            // label page into map mode.
            gpsAvailable = isGpsDataAvailable();
            if (client.ClientController.Session.MobileMappingEnabled && gpsAvailable)
            {
                pageRoutes = new ObservableCollection<Route>();

                Appearing += mapScreen_Appearing;
                Disappearing += page_Disappearing;

                ctimapView = new CTIGoogleMapView();
                // A point counts as given if either coordinate is nonzero, e.g. (0, 12.5) still
                // centers the map there; only (0, 0) falls back to the defaults.
                if ((latitude != 0) || (longitude != 0))
                {
                    ctimapView.CurLat = latitude;
                    ctimapView.CurLong = longitude;
                    ctimapView.CenterOnInitialPoint = true;
                }
                else
                {
                    ctimapView.CurLat = centerLat;
                    ctimapView.CurLong = centerLong;
                }
                ctimapView.Zoom = 10.0f;
                ctimapView.AutoResetBoundary = false;
                // The map holds this same collection instance, so the later Add, Remove and Clear
                // calls on pageRoutes act on the map's routes.
                ctimapView.Routes = pageRoutes;

                // The starting icon, InactiveRoutesVisible = true and the overlay text set below
                // must agree, because the toggle derives all three from the flipped flag.
                tbShowHideInactive = new ToolbarItem("", inactiveShownImg, toggleInactiveRoutes_Click);
                ToolbarItems.Add(tbShowHideInactive);
                ctimapView.InactiveRoutesVisible = true;

                tbResetBounds = new ToolbarItem("", resetImg, resetbounds_Click);
                ToolbarItems.Add(tbResetBounds);

                // Routes are added only after the map reports loading, through mapIsLoaded.
                ctimapView.MapLoadEvent += mapIsLoaded;

                AbsoluteLayout MasterLayout = new AbsoluteLayout();
                overlay = new OverlayText();

                overlay.Text = overlaytext_inactivevisible;
                overlay.Placeholder = overlaytext_inactivevisible;
                overlay.Effect = OverlayTextEffect.Fade;
                overlay.EffectTime = 2300;


                AbsoluteLayout.SetLayoutFlags(overlay, AbsoluteLayoutFlags.PositionProportional);
                // With proportional position, x 0.5 centers the overlay horizontally and y 0 puts
                // it at the top, sized to its content.
                AbsoluteLayout.SetLayoutBounds(overlay, new Rectangle(0.5, 0, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));

                // The map fills the whole layout; the overlay is added after it so it lies on top.
                MasterLayout.Children.Add(ctimapView, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
                MasterLayout.Children.Add(overlay);

                Content = MasterLayout;
            }
            else
            {
                string message = "";
                // The licence check wins: a licensed gateway without positions gets the GPS
                // message.
                if (!client.ClientController.Session.MobileMappingEnabled)
                {
                    message = "Mapping feature has not been licensed. Please contact your 2-way radio dealer for further information.";
                }
                else
                {
                    message = "GPS information is not being received for radio locations.";
                }
                StackLayout m = new StackLayout();
                m.Children.Add(new Label { Text = message, TextColor = Color.Blue });
                Content = m;
            }
        }

        /// <summary>
        /// Redraws every subscriber from the current statuses with speed ignored when the app
        /// returns to the foreground.
        /// </summary>
        public override void OnAppForeground()
        {
            if (client.ClientController.Session.MobileMappingEnabled && gpsAvailable)
            {
                foreach (UserAvailabilityStructV2 s in client.ClientController.Statuses.GetAllSubscriberStatus())
                {
                    addorupdateRoute(s, true);
                }
            }
        }

        /// <summary>
        /// True as soon as one non-group radio or client has both coordinates nonzero; a status
        /// with latitude 0 and longitude 5 counts as having no position, and an empty status list
        /// gives false.
        /// </summary>
        private bool isGpsDataAvailable()
        {
            bool data = false;
            
            foreach (UserAvailabilityStructV2 s in client.ClientController.Statuses.GetAllSubscriberStatus())
            {
                if ((s.user.isMototrboRadio && !s.user.isGroup) || s.user.isClient)
                {
                    if (s.latitude != 0.00f && s.longitude != 0.00f)
                    {
                        data = true;
                        break;
                    }
                }
            }

            return data;
        }

        /// <summary>
        /// Stored statuses are drawn with ignoreSpeed set, so a subscriber whose last speed is -1
        /// is still shown here although live updates would skip it.
        /// </summary>
        private void mapIsLoaded()
        {
            mapLoaded = true;
            if (client.ClientController.Session.MobileMappingEnabled && gpsAvailable)
            {
                foreach (UserAvailabilityStructV2 s in client.ClientController.Statuses.GetAllSubscriberStatus())
                {
                    addorupdateRoute(s, true);
                }
            }
        }

        private void mapScreen_Appearing(object sender1, EventArgs e2)
        {
            

            App.CurrentPage = App.AppPage.MappingPage;

            if (client.ClientController.Session.MobileMappingEnabled && gpsAvailable)
            {
                // Paired with unregisterClientListeners in page_Disappearing, so the handlers are
                // attached once per visible period.
                registerClientListeners();
                // On a return the map is loaded already; the routes cleared on leaving are drawn again.
                if (mapLoaded) mapIsLoaded();
            }
        }

        private void page_Disappearing(object sender, EventArgs e)
        {
            if (client.ClientController.Session.MobileMappingEnabled && gpsAvailable)
            {
                // Routes lose their collected points here; the next Appearing rebuilds each one
                // from the latest status only.
                pageRoutes.Clear();

                unregisterClientListeners();
            }
        }

        private void resetbounds_Click()
        {
            Analytics.TrackEvent("Reset Map Bounds");

            ctimapView.ResetBounds();
            // The overlay change is posted to the main thread.
            Device.BeginInvokeOnMainThread(() => { overlay.DisplayText = overlaytext_resetbounds; });
        }

        private void toggleInactiveRoutes_Click()
        {
            Analytics.TrackEvent("Toggle Inactive Routes");

            // All three changes run together on the main thread, so the map flag, toolbar icon and
            // overlay text always match the new state.
            Device.BeginInvokeOnMainThread(
                    () =>
                    {                        
                        ctimapView.InactiveRoutesVisible = !ctimapView.InactiveRoutesVisible;
                        tbShowHideInactive.Icon = ctimapView.InactiveRoutesVisible ? inactiveShownImg : inactiveHiddenImg;
                        overlay.DisplayText = ctimapView.InactiveRoutesVisible ? overlaytext_inactivevisible : overlaytext_inactivehidden;
                    });            
        }

        /// <summary>
        /// Each handler must be removed with the same method reference in
        /// unregisterClientListeners, or it stays attached after the page leaves.
        /// </summary>
        private void registerClientListeners()
        {
            ClientController c = client.ClientController;

            c.Statuses.SubscriberStatusUpdate += Control_Statuses_SubscriberStatusUpdate;
            c.Statuses.SubscriberStatusCleared += Control_Statuses_SubscriberStatusCleared;
            c.Statuses.SubscriberStatusRemoved += Control_Statuses_SubscriberStatusRemove;
        }

        private void unregisterClientListeners()
        {
            ClientController c = client.ClientController;

            c.Statuses.SubscriberStatusUpdate -= Control_Statuses_SubscriberStatusUpdate;
            c.Statuses.SubscriberStatusCleared -= Control_Statuses_SubscriberStatusCleared;
            c.Statuses.SubscriberStatusRemoved -= Control_Statuses_SubscriberStatusRemove;
        }

        private void Control_Statuses_SubscriberStatusCleared(ClientSubscriberStatusManager manager)
        {
        }

        

        

        private void Control_Statuses_SubscriberStatusUpdate(ClientSubscriberStatusManager manager, UserAvailabilityStructV2 msg)
        {
            // Live updates keep the speed check, so a message with speed -1 is not drawn.
            addorupdateRoute(msg);
        }

        private void Control_Statuses_SubscriberStatusRemove(ClientSubscriberStatusManager manager, UserAvailabilityStructV2 msg)
        {            
            // Routes are keyed by the user's id string, the same ID given to new routes in
            // addorupdateRoute; an unknown id changes nothing.
            Route route = pageRoutes.FirstOrDefault(r => r.ID == msg.user.GetIdString());
            if (route != null)
            {
                pageRoutes.Remove(route);
            }
        }

        /// <summary>
        /// Only non-group radios and clients get a route: a client matching the current user is
        /// Self, any other client is Client, and a radio is Radio. Positions with either coordinate
        /// zero are dropped, as are speed -1 messages unless ignoreSpeed is set. The display name
        /// falls back to the id string when the user has no name.
        /// </summary>
        private void addorupdateRoute(TurboVUi.UserAvailabilityStructV2 msg, bool ignoreSpeed = false)
        {
            if ((msg.user.isMototrboRadio && !msg.user.isGroup) || msg.user.isClient) // is mobile
            {
                RouteType routeType;
                if (msg.user.isClient)
                {
                    if (client.ClientController.Session.CurrentUser.id == msg.user.id)
                    {
                        routeType = RouteType.Self;
                    }
                    else
                    {
                        routeType = RouteType.Client;
                    }
                }
                else
                {
                    routeType = RouteType.Radio;
                }
                if (msg.latitude != 0.00f && msg.longitude != 0.00f)
                {
                    if (ignoreSpeed || msg.speed != -1)
                    {
                        string name = string.IsNullOrEmpty(msg.user.name) ? msg.user.GetIdString() : msg.user.name;
                        bool isNewRoute = false;
                        RoutePoint newRoutePoint = createRoutePointFromMsg(msg);
                        Route route = null;
                        if (pageRoutes != null)
                        {
                            // A failed lookup is reported to Crashes and treated as not found, so
                            // a fresh route is created for the id.
                            try
                            {
                                route = pageRoutes.FirstOrDefault(r => r.ID == msg.user.GetIdString());
                            }
                            catch (Exception e)
                            {
                                Crashes.TrackError(e);
                            }
                        }
                        if (route == null)
                        {
                            isNewRoute = true;
                            route = new Route()
                            {
                                Name = name,
                                ID = msg.user.GetIdString(),
                                RouteType = routeType
                            };
                        }

                        // The point is applied before a new route is added, so it enters the
                        // collection already holding its first position.
                        route.Update(newRoutePoint);

                        if (isNewRoute)
                        {
                            pageRoutes.Add(route);
                        }
                    }
                }
            }
        }
    }
}
