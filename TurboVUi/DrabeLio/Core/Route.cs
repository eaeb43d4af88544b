/*
 * Holds the latest position of one unit and raises routeUpdate on each change. Although Points is
 * a list, it holds at most one RoutePoint, because Update copies new data into that point. Setting
 * Status builds a new point at the current location and sends it through Update.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DrabeLio.Core
{
    public class Route
    {
        public string ID;                   // The Unit ID

        public IMapMarker MarkerInstance; // Refrenece to the corosponding marker

        public event RouteUpdatedHandler routeUpdate;

        private List<RoutePoint> Points = null;
        /// <summary>
        /// Last throws InvalidOperationException until the first Update, and so do LastUpdateTime
        /// and Status.
        /// </summary>
        public RoutePoint CurrentPoint { get { return Points.Last(); } }
        
        public string Name { get; set; }
        private bool _visible = true;
        public RouteType RouteType { get; set; }
        public Route()
        {
            Points = new List<RoutePoint>();
        }

        public DateTime LastUpdateTime
        { get { return CurrentPoint.TimeStamp; } }

        public RouteStatus Status
        {
            get { return CurrentPoint.Status; }
            set { setStatus(value); }
        }

        public bool Visible
        {
            get { return _visible; }
            set
            {
                // The marker is touched only when the value really changes; the flag is stored
                // even when there is no marker.
                if (_visible != value && this.MarkerInstance != null)                
                    this.MarkerInstance.Visible = value;                
                _visible = value;
            }
        }

        public void Update(RoutePoint rp)
        {
            // Only keep the latest route data for lower memory usage
            if (Points.Count > 0)
            {
                Points[0].SetFromPoint(rp);
            }
            else
                this.Points.Add(rp);

            OnUpdate();
        }

        private void setStatus(RouteStatus stat)
        {
            // Setting a status before any point exists does nothing. The new point is stamped with
            // local time, DateTime.Now.
            if (Points.Count > 0)
            {
                RoutePoint r = new RoutePoint(CurrentPoint.LatLong.Latitude, CurrentPoint.LatLong.Longitude, "Inactive", DateTime.Now, 0, stat);

                Update(r);
            }
        }

        protected void OnUpdate()
        {
            if (routeUpdate != null)
            {
                routeUpdate(this);
            }
        }
    }
}
