/*
 * Formats latitude and longitude as six-decimal numbers joined by a comma and space, using the
 * current culture.
 */
namespace Shared
{
    public static class GPSFormatter
    {
        public static string FormatGPSCoords(double lat, double lon)
        {
            return FormatGPSValue(lat) + ", " + FormatGPSValue(lon);
        }
        public static string FormatGPSValue(double latOrLon)
        {
            return string.Format("{0:0.000000}", latOrLon);
        }

    }
}
