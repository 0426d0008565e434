using System;
using System.Globalization;

namespace Selmetra.TORRAFEN.Common
{
    /// <summary>
    /// A moment with sub-microsecond resolution (DateTime stops at 100 ns): a DateTime (e.g. a
    /// waveform's timestamp) and a high-resolution offset from it (e.g. a cursor's X).
    /// </summary>
    public class DateTimeHiRes
    {
        private readonly DateTime dateTime;
        private readonly TimeSpanHiRes offset;

        public DateTimeHiRes(DateTime dateTime, TimeSpanHiRes offset)
        {
            this.dateTime = dateTime;
            this.offset = offset;
        }

        /// <summary>
        /// This moment minus the other one.
        /// </summary>
        public TimeSpanHiRes Sub(DateTimeHiRes other)
        {
            double seconds = (dateTime - other.dateTime).TotalSeconds + (offset.Seconds - other.offset.Seconds);
            return new TimeSpanHiRes(seconds, SelmetraUnit.For(SelmetraUnitId.Second));
        }

        /// <summary>
        /// The time of day with nine decimals, e.g. "09:05:07.250000125", with the date before it
        /// ("2019-03-04 09:05:07.250000125") when withDate is true.
        /// </summary>
        public string ToString(bool withDate)
        {
            var second = new DateTime(dateTime.Ticks - dateTime.Ticks % TimeSpan.TicksPerSecond, dateTime.Kind);
            double fraction = (double)(dateTime.Ticks % TimeSpan.TicksPerSecond) / TimeSpan.TicksPerSecond + offset.Seconds;
            double whole = Math.Floor(fraction);
            fraction = Math.Round(fraction - whole, 9);
            if (fraction >= 1)
            {
                whole++;
                fraction--;
            }

            second = second.AddSeconds(whole);
            return (withDate ? second.ToIsoDateString() + " " : string.Empty) + second.ToIsoTimeString(false)
                + fraction.ToString(".000000000", CultureInfo.InvariantCulture);
        }
    }
}
