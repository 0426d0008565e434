using System;
using System.Globalization;

namespace Selmetra.TORRAFEN.Common
{
    /// <summary>
    /// ISO 8601 text of a date or time of day, and whether a DateTime holds a value at all.
    /// </summary>
    public static class DateTimeExtension
    {
        /// <summary>
        /// False for default(DateTime), the value of a timestamp never set.
        /// </summary>
        public static bool IsSet(this DateTime dateTime) => dateTime != default(DateTime);

        /// <summary>
        /// e.g. 2019-03-04.
        /// </summary>
        public static string ToIsoDateString(this DateTime dateTime) =>
            dateTime.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);

        /// <summary>
        /// e.g. 09:05:07, or 09:05:07.250 with milliseconds.
        /// </summary>
        public static string ToIsoTimeString(this DateTime dateTime, bool withMilliseconds) =>
            dateTime.ToString(withMilliseconds ? "HH:mm:ss.fff" : "HH:mm:ss", CultureInfo.InvariantCulture);

        /// <summary>
        /// e.g. 2019-03-04T09:05:07, or 2019-03-04T09:05:07.250 with milliseconds.
        /// </summary>
        public static string ToIsoDateTimeString(this DateTime dateTime, bool withMilliseconds) =>
            dateTime.ToIsoDateString() + "T" + dateTime.ToIsoTimeString(withMilliseconds);
    }
}
