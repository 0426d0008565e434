using System;
using System.Globalization;

namespace Selmetra.TORRAFEN.Common
{
    /// <summary>
    /// A time span with sub-microsecond resolution (TimeSpan stops at 100 ns): seconds as a double,
    /// made from a value in a unit of time (seconds, hours or days); other units are refused.
    /// </summary>
    public class TimeSpanHiRes
    {
        /// <summary>
        /// How much ToString writes: Unspecified all digits (down to nanoseconds), Short and Minimal
        /// three decimals (Minimal without spaces), Abbreviated at most two decimals.
        /// </summary>
        public enum StringType
        {
            Unspecified,
            Minimal,
            Short,
            Abbreviated
        }

        public TimeSpanHiRes(double value, SelmetraUnit unit)
        {
            switch (unit.Id)
            {
                case SelmetraUnitId.U_TIME:
                    Seconds = value;
                    break;
                case SelmetraUnitId.U_HR:
                    Seconds = value * 3600;
                    break;
                case SelmetraUnitId.U_DAYS:
                    Seconds = value * 86400;
                    break;
                default:
                    throw new ArgumentException($"'{unit}' is not a unit of time", nameof(unit));
            }
        }

        public double Seconds { get; }

        /// <summary>
        /// Below a minute with a prefix, e.g. "1.25 ms" ("1.25ms" Minimal); from a minute on as
        /// days, hours, minutes and seconds, e.g. "01h 02m 05.5s".
        /// </summary>
        public string ToString(StringType type)
        {
            string format = type == StringType.Unspecified ? "0.#########" : type == StringType.Abbreviated ? "0.##" : "0.###";
            string space = type == StringType.Minimal ? string.Empty : " ";
            double abs = Math.Abs(Seconds);

            if (abs < 60)
            {
                var prefix = abs == 0 ? UnitPrefix.For(UnitPrefixId.None) : UnitPrefix.BestForExponent(Math.Min(0, (int)Math.Floor(Math.Log10(abs))));
                return (Seconds / Math.Pow(10, prefix.Exponent)).ToString(format, CultureInfo.InvariantCulture) + space + prefix + "s";
            }

            var whole = TimeSpan.FromSeconds(Math.Floor(abs));
            string text = (whole.Days > 0 ? whole.Days + "d" + space : string.Empty)
                + (whole.TotalHours >= 1 ? whole.Hours.ToString("00") + "h" + space : string.Empty)
                + whole.Minutes.ToString("00") + "m" + space
                + (abs - Math.Floor(abs) + whole.Seconds).ToString("00." + format.Substring(2), CultureInfo.InvariantCulture) + "s";
            return (Seconds < 0 ? "-" : string.Empty) + text;
        }
    }
}
