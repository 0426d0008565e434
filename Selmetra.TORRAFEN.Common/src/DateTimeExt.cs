using System;

namespace Selmetra.TORRAFEN.Common
{
    /// <summary>
    /// Date arithmetic on DateTime values.
    /// </summary>
    public static class DateTimeExt
    {
        /// <summary>
        /// The same moment in another year; 29 February becomes 28 February in a year that has no
        /// leap day. Time of day and Kind are kept.
        /// </summary>
        public static DateTime ChangeYear(this DateTime dateTime, int year)
        {
            int day = Math.Min(dateTime.Day, DateTime.DaysInMonth(year, dateTime.Month));
            return new DateTime(year, dateTime.Month, day, 0, 0, 0, dateTime.Kind).Add(dateTime.TimeOfDay);
        }

        /// <summary>
        /// The last tick of the day, e.g. 2019-03-04 23:59:59.9999999 for any time on 2019-03-04.
        /// </summary>
        public static DateTime GetLastMomentOfDay(this DateTime dateTime)
        {
            return dateTime.Date.AddDays(1).AddTicks(-1);
        }
    }
}
