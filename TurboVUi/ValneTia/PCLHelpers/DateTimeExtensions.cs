/*
 * Formats dates and times in a fixed month/day/year and 12-hour style, building the text from the
 * date's parts instead of the culture's patterns.
 */
using System;

namespace ValneTia.PCLHelpers
{
    public static class DateTimeExtensions
    {
        public static string ToShortDateString(this DateTime dateTime)
        {
            string str = "";
            // Parts are not zero-padded: month 3 and day 5 give "3/5/" followed by the year.
            str = str + dateTime.Month.ToString() + "/";
            str = str + dateTime.Day.ToString() + "/";
            str = str + dateTime.Year.ToString();
            return str;
        }

        public static string ToLongDateString(this DateTime dateTime)
        {
            // Month runs from 1 to 12, so it is shifted by one to index the names; the weekday is
            // the DayOfWeek enum name, such as Monday.
            string[] arrMonths = new string[12] { "January", "February", "March", "April", "May", "June", "July", "August", "September", "October", "November", "December" };
            string str = "";
            str = str + dateTime.DayOfWeek.ToString() + ", ";
            str = str + arrMonths[dateTime.Month - 1] + " ";
            str = str + dateTime.Day.ToString() + ", ";
            str = str + dateTime.Year.ToString();
            return str;
        }

        public static string ToShortTimeString(this DateTime dateTime)
        {
            string str = "";
            string period = "AM";
            int hour = dateTime.Hour;
            // Maps hours 0 to 23 onto the 12-hour clock: 13 becomes 1 PM, and 12 becomes 0 after
            // the subtraction, which the next check turns back into 12 PM, just as hour 0 becomes
            // 12 AM.
            if (hour >= 12)
            {
                period = "PM";
                hour = hour - 12;
            }
            if (hour == 0)
            {
                hour = 12;
            }
            str = str + hour.ToString() + ":";
            // Minutes are padded to two digits but the hour is not, so hour 9 and minute 5 give
            // 9:05 AM.
            str = str + dateTime.Minute.ToString("00") + " ";
            str = str + period;
            return str;
        }

        public static string ToLongTimeString(this DateTime dateTime)
        {
            string str = "";
            string period = "AM";
            int hour = dateTime.Hour;
            if (hour >= 12)
            {
                period = "PM";
                hour = hour - 12;
            }
            if (hour == 0)
            {
                hour = 12;
            }
            str = str + hour.ToString() + ":";
            // Uses the same 12-hour conversion plus padded seconds, so hour 13, minute 5 and
            // second 7 give 1:05:07 PM.
            str = str + dateTime.Minute.ToString("00") + ":";
            str = str + dateTime.Second.ToString("00") + " ";
            str = str + period;
            return str;
        }
    }
}
