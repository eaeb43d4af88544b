/*
 * Formats a TimeSpan as text in two styles, choosing the largest unit from the total length. The
 * long form lists every smaller unit down to seconds, while the short form shows at most two
 * units.
 */
using System;

namespace ValneTia.Common.Formatting
{
    public class TimeSpanInstanceFormat
    {
        public string ToLongString(TimeSpan time)
        {
            if(time.TotalSeconds < 60)
            {
                // The components are already whole numbers, so Math.Round leaves them as they are.
                // For example, 90.7 seconds gives "1m 30s" in the long form and "1m" in the short
                // form.
                return Math.Round((double)time.Seconds) + "s";
            }
            else if(time.TotalMinutes < 60)
            {
                return Math.Round((double)time.Minutes) + "m " +
                    Math.Round((double)time.Seconds) + "s";
            }
            else if( time.TotalHours < 24 )
            {
                return Math.Round((double)time.Hours) + "h " +
                    Math.Round((double)time.Minutes) + "m " + Math.Round((double)time.Seconds) + "s";
            }
            else
            {
                return Math.Round((double)time.Days) + "d " + Math.Round((double)time.Hours) + "h "
                    + Math.Round((double)time.Minutes) + "m " + Math.Round((double)time.Seconds) + "s";
            }
        }

        public string ToShortString(TimeSpan time)
        {
            if (time.TotalSeconds < 60)
            {
                return Math.Round((double)time.Seconds) + "s";
            }
            else if (time.TotalMinutes < 60)
            {
                return Math.Round((double)time.Minutes) + "m";
            }
            else if (time.TotalHours < 24)
            {
                return Math.Round((double)time.Hours) + "h " +
                    Math.Round((double)time.Minutes) + "m";
            }
            else
            {
                // For example, 1 day, 5 hours and 7 minutes gives "1d 5h", with the minutes
                // dropped.
                return Math.Round((double)time.Days) + "d " + Math.Round((double)time.Hours) + "h";
            }
        }
    }
}
