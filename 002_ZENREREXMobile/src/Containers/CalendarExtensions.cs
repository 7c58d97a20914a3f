/*
 * Converts between a Java Calendar and a .NET DateTime by copying fields one at a time.
 * Milliseconds are dropped, and the DateTime values built here have an unspecified kind.
 */
using System;

using Java.Util;

namespace ZENREREX.Mobile.Containers
{
    public static class CalendarExtensions
    {
        public static DateTime ToDateTime(this Calendar calendar)
        {
            var year = calendar.Get(CalendarField.Year);
            // Calendar months start at 0 and DateTime months at 1, so January arrives as 0 and
            // becomes 1. ToCalendar subtracts the 1 again.
            var month = calendar.Get(CalendarField.Month) + 1;
            var day = calendar.Get(CalendarField.DayOfMonth);
            var hour = calendar.Get(CalendarField.HourOfDay);
            var minute = calendar.Get(CalendarField.Minute);
            var second = calendar.Get(CalendarField.Second);
            return new DateTime(year, month, day, hour, minute, second);
        }

        public static DateTime ToDate(this Calendar calendar)
        {
            var year = calendar.Get(CalendarField.Year);
            var month = calendar.Get(CalendarField.Month) + 1;
            var day = calendar.Get(CalendarField.DayOfMonth);
            // Only the date part is kept, so the result's time is midnight.
            return new DateTime(year, month, day);
        }

        public static Calendar ToCalendar(this DateTime dateTime)
        {
            return new GregorianCalendar(dateTime.Year, dateTime.Month - 1, dateTime.Day, dateTime.Hour, dateTime.Minute, dateTime.Second);
        }
    }
}
