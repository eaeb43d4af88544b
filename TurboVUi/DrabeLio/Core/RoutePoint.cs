/*
 * Represents one sample of a route: a position, a note, a time, a speed and a status, all settable
 * only from inside the class. Points are built from raw values or copied from another point.
 * SetFromPoint overwrites an existing point in place, writing into the LatLong object that point
 * already holds. A static helper turns a subscriber availability message into a route status.
 */
using System;
using System.Xml.Serialization;

namespace DrabeLio.Core
{
    public class RoutePoint
    {
        public LatLong LatLong { get; private set; }
        public string Note { get; private set; }
        public DateTime TimeStamp { get; private set; }
        public double Speed { get; private set; }
        public RouteStatus Status { get; private set; }        


        /// <summary>
        /// Leaves every property at its default, so LatLong is null until another path sets it.
        /// </summary>
        public RoutePoint() { }

        public RoutePoint(double latitude, double longitude, string note, DateTime timestamp, double speed, RouteStatus status)
        {
            this.LatLong = new LatLong(latitude, longitude);
            this.Note = note;
            this.TimeStamp = timestamp;
            this.Speed = speed;
            this.Status = status;            
        }

        /// <summary>
        /// Copies the source, coordinates into a new object of its own.
        /// </summary>
        public RoutePoint(RoutePoint rp)
        {
            LatLong = new LatLong(rp.LatLong.Latitude, rp.LatLong.Longitude);
            Note = rp.Note;
            TimeStamp = rp.TimeStamp;
            Speed = rp.Speed;
            Status = rp.Status;
        }

        /// <summary>
        /// Writes into this point's existing LatLong instead of replacing it, so any other holder
        /// of that LatLong object sees the new coordinates. This point's LatLong must not be null.
        /// </summary>
        internal void SetFromPoint(RoutePoint rp)
        {
            LatLong.Latitude = rp.LatLong.Latitude;
            LatLong.Longitude = rp.LatLong.Longitude;
            Note = rp.Note;
            Speed = rp.Speed;
            Status = rp.Status;
            TimeStamp = rp.TimeStamp;
        }

        /// <summary>
        /// An available subscriber is Stopped or Moving by speed; any other status is Unavailable.
        /// </summary>
        public static RouteStatus GetRouteStatusFromUserAvailabilityMsg(TurboVUi.UserAvailabilityStructV2 msg)
        {
            RouteStatus status = RouteStatus.Unavailable;
            if(msg.status == TurboVUi.USER_AVAILABILITY_STATUS.Available )
            {
                // A speed of zero or below counts as stopped. For example, Available with speed 0
                // gives Stopped, and Available with speed 3 gives Moving.
                if( msg.speed <= 0 )
                    status = RouteStatus.Stopped;
                else
                    status = RouteStatus.Moving;
            }
            return status;
        }
    }
}
