/*
 * Shows a Forms map view as a native Google MapView with one marker per route, and keeps the
 * camera fitted to the visible routes. Setup waits for two events: the map-ready callback and the
 * first layout pass. Whichever comes second runs initializeRoutes once. That step creates the
 * markers, subscribes to route updates and to collection changes, and fits the camera. Later,
 * route updates move or restyle markers, and collection changes add or remove them.
 * bFirstBoundReset records whether the camera has been fitted once. Until then, or while
 * AutoResetBoundary is set, setToBounds refits the camera.
 */
using System;
using Xamarin.Forms;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Android.Content;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.Views;
using Xamarin.Forms.Platform.Android;
using Android.OS;
using ValneTia.XamarinFormsUI.Droid2019;
using Microsoft.AppCenter.Analytics;
using DrabeLio.Core;
using View = Android.Views.View;
using System.Linq;

namespace ValneTia.XamarinFormsUI.Droid
{
    public class CTIGoogleMapViewRendererDroid : ViewRenderer<CTIGoogleMapView, MapView>, IOnMapReadyCallback,
     GoogleMap.IOnMarkerClickListener
    {
        /// <summary>
        /// Null until OnMapReady; code that uses it runs only after the initializeRoutes gate has
        /// opened.
        /// </summary>
        GoogleMap map;
        CTIGoogleMapView curCTIMapView;

        MapView mapView;

        /// <summary>
        /// Last computed bounds. Left unchanged when no route is visible, so a refit falls back to
        /// the previous bounds, or does nothing while still null.
        /// </summary>
        LatLngBounds curbounds;

        LatLngBounds.Builder boundsbuilder;
        /// <summary>
        /// Zoom level used only when centering on the element's initial point.
        /// </summary>
        float defZoom = 10;

        /// <summary>
        /// Set once so that route setup never runs twice, even though OnLayout fires on every
        /// layout pass.
        /// </summary>
        bool isInitialized;
        bool isLayoutComplete;
        /// <summary>
        /// False until setToBounds has animated the camera once; while false, unforced refits are
        /// still allowed.
        /// </summary>
        bool bFirstBoundReset;
        bool isMapReady;

        protected override void OnElementChanged(ElementChangedEventArgs<CTIGoogleMapView> e)
        {
            base.OnElementChanged(e);

            // The native MapView is built only for the first element; later element changes keep
            // it and only move the event subscription below.
            if (Control == null)
            {
                curCTIMapView = e.NewElement;
                mapView = new MapView(Context);

                var bundle = new Bundle();

                if (mapView != null)
                {
                    // OnCreate must run before GetMapAsync. The view is resumed at once so it
                    // starts drawing.
                    mapView.OnCreate(bundle);

                    MapsInitializer.Initialize(Context);

                    mapView.GetMapAsync(this);

                    mapView.OnResume();

                    // An Android view can have only one parent, so it is detached before being
                    // handed to the renderer.
                    var parent = mapView.Parent as ViewGroup;
                    if (parent != null) parent.RemoveView(mapView);

                    SetNativeControl(mapView);
                }
            }

            // Moves the reset-bounds subscription from the old element to the new one, so only the
            // current element can trigger a refit.
            if (e.OldElement != null)
               e.OldElement.ResetBoundsRequested -= OnResetBounds;

            if (e.NewElement != null)
               e.NewElement.ResetBoundsRequested += OnResetBounds;
        }

        public void OnMapReady(GoogleMap googleMap)
        {
            // Stored before initializeRoutes, which uses it.
            map = googleMap;
            map.UiSettings.ZoomControlsEnabled = true;

            isMapReady = true;
            initializeRoutes();
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            // Layout can finish before or after the map callback; both paths call initializeRoutes
            // and the flags decide which one does the work.
            base.OnLayout(changed, l, t, r, b);
            isLayoutComplete = true;
            initializeRoutes();
        }

        /// <summary>
        /// Example: the map becomes ready first while layout is not complete, so nothing happens;
        /// the next OnLayout finds both flags set and runs the setup once.
        /// </summary>
        void initializeRoutes()
        {
            if (isMapReady && isLayoutComplete && !isInitialized)
            {
                isInitialized = true;
                curCTIMapView.MapIsLoaded();

                // Marker creation is posted to the main thread. The call to setToBounds comes
                // after the loop so the bounds cover every marker.
                if (curCTIMapView.Routes != null)
                {
                    if (curCTIMapView.Routes.Count() > 0)
                    {
                        Device.BeginInvokeOnMainThread(
                            () =>
                            {
                                foreach (var rt in curCTIMapView.Routes)
                                {
                                    createRouteMarker(rt);
                                    // Removing before adding keeps a route from being subscribed
                                    // twice.
                                    rt.routeUpdate -= Rt_routeUpdate;
                                    rt.routeUpdate += Rt_routeUpdate;
                                }
                                // Forced so that the first fit happens even when AutoResetBoundary
                                // is off.
                                setToBounds(true);
                            }
                        );
                    }

                    // Subscribed even when the collection is empty, so routes added later still
                    // get markers.
                    curCTIMapView.Routes.CollectionChanged += CurCTIMapView_Routes_CollectionChanged;
                }

                map.SetOnMarkerClickListener(this);
            }
        }

        public bool OnMarkerClick(Marker marker)
        {
            Analytics.TrackEvent("Map Marker Clicked");
            // Returning false leaves the map's default marker-click behaviour in place.
            return false;
        }

        void OnResetBounds(object sender, EventArgs e)
        {
            setToBounds(true);
        }

        /// <summary>
        /// Removes every route marker and drops both subscriptions. Any exception during teardown
        /// is swallowed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                base.Dispose(disposing);

                curCTIMapView.Routes.CollectionChanged -= CurCTIMapView_Routes_CollectionChanged;

                foreach (Route rt in curCTIMapView.Routes)
                {
                    if (rt.MarkerInstance != null)
                    {
                        rt.MarkerInstance.Remove();
                        rt.MarkerInstance = null;
                    }

                    rt.routeUpdate -= Rt_routeUpdate;
                }
            }
            catch (Exception )
            {
            }
        }

        /// <summary>
        /// Updates are posted to the main thread because the collection may change on another
        /// thread.
        /// </summary>
        void CurCTIMapView_Routes_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Device.BeginInvokeOnMainThread(
                () =>
                {
                    switch (e.Action)
                    {
                        case NotifyCollectionChangedAction.Add:

                            foreach (Route rt in e.NewItems)
                            {
                                createRouteMarker(rt);
                                // A route is hidden when inactive routes are not shown and it is
                                // Unavailable or of type Self; otherwise it is shown.
                                rt.Visible = curCTIMapView.InactiveRoutesVisible || !(rt.Status == RouteStatus.Unavailable || rt.RouteType == RouteType.Self);
                                rt.routeUpdate -= Rt_routeUpdate;
                                rt.routeUpdate += Rt_routeUpdate;
                            }

                            // Not forced, so this refits only under AutoResetBoundary or before
                            // the first fit.
                            setToBounds();
                            break;

                        case NotifyCollectionChangedAction.Replace:
                        case NotifyCollectionChangedAction.Remove:

                            foreach (Route rt in e.OldItems)
                            {
                                rt.MarkerInstance.Remove();
                                rt.routeUpdate -= Rt_routeUpdate;
                            }

                            // A replaced route is removed above and its replacement added as new.
                            if (e.Action == NotifyCollectionChangedAction.Replace)
                                goto case NotifyCollectionChangedAction.Add;
                            break;

                        case NotifyCollectionChangedAction.Reset:

                            // A cleared collection names no old routes; their markers are all the
                            // map holds.
                            map.Clear();
                            break;
                    }
                }
            );
        }


        /// <summary>
        /// Any existing marker is removed first, so a route never owns two markers on the map.
        /// </summary>
        void createRouteMarker(Route rt)
        {
            if (rt.MarkerInstance != null)
            {
                rt.MarkerInstance.Remove();
                rt.MarkerInstance = null;
            }

            rt.MarkerInstance = new DroidMapMarker(rt.Name, generateDateTimeTitle(rt.CurrentPoint.TimeStamp), rt.CurrentPoint.LatLong.Latitude, rt.CurrentPoint.LatLong.Longitude, rt.CurrentPoint.Status, rt.RouteType, map);
        }

        void Rt_routeUpdate(Route route)
        {
            DroidMapMarker mm = route.MarkerInstance as DroidMapMarker;

            // The marker title is built from the point's timestamp in local time.
            string title = generateDateTimeTitle(route.CurrentPoint.TimeStamp.ToLocalTime());

            mm.ChangePosition(route.CurrentPoint.LatLong, title);

            mm.ChangeStatus(route.CurrentPoint.Status, route.RouteType, title);

            route.Visible = curCTIMapView.InactiveRoutesVisible || !(route.Status == RouteStatus.Unavailable || route.RouteType == RouteType.Self);

            // Refits only when the updated marker has moved outside the region currently on
            // screen.
            if (curCTIMapView.AutoResetBoundary || !bFirstBoundReset)
            {
                Device.BeginInvokeOnMainThread(
                    () =>
                    {
                        if (map.Projection.VisibleRegion.LatLngBounds.Contains(mm.DroidMarker.Position) == false)
                            setToBounds();

                    }
                );
            }
        }



        /// <summary>
        /// Fits the camera to all visible route points with 100 px padding. On the first fit with
        /// CenterOnInitialPoint set, a second animation is started after it, centering on
        /// CurLat/CurLong at defZoom with no bearing or tilt.
        /// </summary>
        void setToBounds(bool force = false)
        {
            if ((curCTIMapView.AutoResetBoundary || !bFirstBoundReset) || force)
            {
                computeBounds(curCTIMapView.Routes);
                if (curbounds != null)
                {
                    map.AnimateCamera(CameraUpdateFactory.NewLatLngBounds(curbounds, 100));
                    if (!bFirstBoundReset && curCTIMapView.CenterOnInitialPoint)
                    {
                        LatLng latLng = new LatLng(curCTIMapView.CurLat, curCTIMapView.CurLong);
                        CameraPosition.Builder builder = CameraPosition.InvokeBuilder();
                        builder.Target(latLng);
                        builder.Zoom(defZoom);
                        builder.Bearing(0);
                        builder.Tilt(0);
                        CameraUpdate cameraUpdate = CameraUpdateFactory.NewCameraPosition(builder.Build());
                        map.AnimateCamera(cameraUpdate);
                    }
                    // Set only when bounds exist, so a call made while no route is visible lets a
                    // later call try again.
                    bFirstBoundReset = true;
                }
            }
        }

        /// <summary>
        /// Includes the current point of each visible route. If no route counts, curbounds keeps
        /// its earlier value.
        /// </summary>
        void computeBounds(ObservableCollection<Route> routelist)
        {
            if (routelist.Count() > 0)
            {
                int count = 0;
                boundsbuilder = new LatLngBounds.Builder();
                foreach (Route rt in routelist)
                {
                    RoutePoint rp = rt.CurrentPoint;
                    if (rp != null && rt.Visible)
                    {
                        count++;
                        LatLng point = new LatLng(rp.LatLong.Latitude, rp.LatLong.Longitude);
                        boundsbuilder.Include(point);
                    }
                }

                if (count > 0)
                    curbounds = boundsbuilder.Build();
            }
        }

        /// <summary>
        /// Formats the marker title. A time from today gives "Updated:" plus the short time; any
        /// other day also puts the short date before the time. Formats follow the current culture.
        /// If an exception is thrown, the title is empty.
        /// </summary>
        string generateDateTimeTitle(DateTime time)
        {
            string retstr;
            try
            {
                DateTime tm = time.ToLocalTime();
                if (tm.Date != DateTime.Now.Date)
                {
                    retstr = "Updated:" + tm.ToShortDateString() + " " + tm.ToShortTimeString();
                }
                else
                {
                    retstr = "Updated:" + tm.ToShortTimeString();
                }
            }
            catch (Exception)
            {
                retstr = "";
            }

            return retstr;
        }
    }
}
