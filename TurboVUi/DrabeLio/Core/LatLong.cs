/*
 * Holds a pair of coordinates whose latitude and longitude callers can still change after
 * construction.
 */
namespace DrabeLio.Core
{
    public class LatLong
    {
        public LatLong(double lat, double lon)
        {
            this.Latitude = lat;
            this.Longitude = lon;
        }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }
}
