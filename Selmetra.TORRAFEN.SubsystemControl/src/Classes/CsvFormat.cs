/*
 * Converts values to and from CSV cell text: doubles to short scientific notation, dates and times
 * through the ISO helpers, and a separate date cell and time cell back into one DateTime.
 */
using System;
using System.Globalization;
using System.Runtime.CompilerServices;

using Selmetra.TORRAFEN.BuildingBlocks.Customization;
using Selmetra.TORRAFEN.Common;

namespace Selmetra.TORRAFEN.SubsystemControl.Classes
{
    public class CsvFormat
    {
        public CsvFormat()
        {
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public string DoubleToString(double value)
        {
            // The pattern keeps one leading digit, up to six decimals without trailing zeros, and
            // an exponent of at least two digits that is signed only when negative, so 0.00125
            // becomes 1.25E-03 (the decimal mark comes from the custom provider).
            return value.ToString("0.######E-00", CustomFormatProvider.NumberFormat);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public string DateToString(DateTime date)
        {
            return date.ToIsoDateString();
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public string TimeToString(DateTime time)
        {
            return time.ToIsoTimeString(false);
        }

        public DateTime StringToDateTime(string date, string time)
        {
            var dateTimeStr = date + " " + time;
            // The first exact match in array order wins, so a time such as 9:5:7 fails HH:mm:ss
            // but matches the following H:m:s layout.
            foreach (var format in DateFormats)
            {
                if (DateTime.TryParseExact(dateTimeStr, format, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime result))
                {
                    return result;
                }
            }

            throw new ArgumentException("Invalid date or time format in " + date + " " + time);
        }

        private static readonly string[] DateFormats = {
            "MM-dd-yy HH:mm:ss",
            "MM-dd-yy H:m:s",
            "MM/dd/yy HH:mm:ss",
            "MM/dd/yy H:m:s",
            "yyyy-MM-dd HH:mm:ss",
            "yyyy-MM-dd H:m:s"
        };
    }
}
