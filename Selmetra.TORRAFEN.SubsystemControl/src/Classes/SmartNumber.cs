/*
 * Chooses engineering-style unit prefixes for numbers and builds display strings and axis scale
 * values from them. Each SmartNumber wraps one UnitPrefix, and the class keeps one shared static
 * instance per prefix. The FindPrefix, FindOneLevelUp and FindOneLevelDown tables map a base-ten
 * exponent onto those instances. GetExpMantissa splits a value into exponent and mantissa and is
 * the first step of the string and scaling methods, which then pick a prefix and rescale the value
 * with GetMantissaInMyRange or a power of ten. A separate path formats durations as days, hours,
 * minutes and seconds, and picks a time unit and rounded step size for time axes.
 */
using System;
using System.ComponentModel;
using Selmetra.TORRAFEN.BuildingBlocks.Customization;
using Selmetra.TORRAFEN.Common;

namespace Selmetra.TORRAFEN.SubsystemControl.Classes
{
    /// <summary>
    /// The constructor is private, so instances are made only inside this class; callers use the
    /// static fields at the end or get one back from the Find methods.
    /// </summary>
    public class SmartNumber
    {
        /// <summary>
        /// Returns double.Epsilon, the smallest positive double, so a test Math.Abs(x) &lt;
        /// Tolerance holds only for zero and negative zero.
        /// </summary>
        public static double Tolerance
        {
            get
            {
                return double.Epsilon;
            }
        }

        public double StartFrom
        {
            get { return Prefix.GetNumber(1); }
        }

        public int Exponent
        {
            get { return Prefix.Exponent; }
        }

        /// <summary>
        /// Unit labels written by GetBestFitTimeUnitSeconds; Unknown is what it writes for NaN
        /// input.
        /// </summary>
        public enum TimeSigns
        {
            Unknown,
            Sec,
            Min,
            Hour,
            Day,
            Week,
            Month
        };

        /// <summary>
        /// Set once by the constructor and never null; Exponent, StartFrom and PrefixString all
        /// read through it.
        /// </summary>
        public UnitPrefix Prefix
        {
            get;
        }

        /// <summary>
        /// Prefix text that the string methods place in front of postFix.
        /// </summary>
        public string PrefixString => Prefix.ToString();

        /// <summary>
        /// Throws ArgumentNullException for a null prefix, so every instance, including each static
        /// field below, has a usable Prefix.
        /// </summary>
        private SmartNumber(UnitPrefix prefix)
        {
            Prefix = prefix ?? throw new System.ArgumentNullException();
        }

        /// <summary>
        /// Divides rawValue by ten to the power of the prefix's Exponent, one factor of ten per
        /// loop pass, giving the number to print in front of this prefix. For an exponent of 3,
        /// 2500 becomes about 2.5; for -3, 0.004 becomes about 4. Results are approximate because
        /// 0.1 has no exact binary form and the error builds over the passes.
        /// </summary>
        public double GetMantissaInMyRange(double rawValue)
        {
            // Exponent zero leaves the value unchanged and skips both loops.
            if (Exponent == 0)
            {
                return rawValue;
            }
            // The loops count a local copy toward zero; the sign of Exponent picks the direction.
            int exponent = Exponent;
            double rslt = rawValue;
            if (Exponent > 0)
            {
                while (exponent > 0)
                {
                    rslt *= 0.1;
                    exponent--;
                }
            }
            else
                while (exponent < 0)
                {
                    rslt *= 10;
                    exponent++;
                }
            return rslt;
        }

        /// <summary>
        /// Each threshold here is three lower than in FindPrefix, so the result sits one band above
        /// FindPrefix for the same exponent. Exponents 0 to 2 give Kilo rather than None, and -3 to
        /// -1 give None. Exponents of 36 and above give PetaYotta, and anything below -39 gives
        /// FemtoYocto.
        /// </summary>
        public static SmartNumber FindOneLevelUp(int exponent)
        {
            if (exponent >= 36)
            {
                return PetaYotta;
            }
            if (exponent >= 33)
            {
                return TeraYotta;
            }
            if (exponent >= 30)
            {
                return GigaYotta;
            }
            if (exponent >= 27)
            {
                return MegaYotta;
            }
            if (exponent >= 24)
            {
                return KiloYotta;
            }
            if (exponent >= 21)
            {
                return Yotta;
            }
            if (exponent >= 18)
            {
                return Zetta;
            }
            if (exponent >= 15)
            {
                return Exa;
            }
            if (exponent >= 12)
            {
                return Peta;
            }
            if (exponent >= 9)
            {
                return Tera;
            }
            if (exponent >= 6)
            {
                return Giga;
            }
            if (exponent >= 3)
            {
                return Mega;
            }
            if (exponent >= 0)
            {
                return Kilo;
            }
            if (exponent >= -3)
            {
                return None;
            }
            if (exponent >= -6)
            {
                return Milli;
            }
            if (exponent >= -9)
            {
                return Micro;
            }
            if (exponent >= -12)
            {
                return Nano;
            }
            if (exponent >= -15)
            {
                return Piko;
            }
            if (exponent >= -18)
            {
                return Femto;
            }
            if (exponent >= -21)
            {
                return Atto;
            }
            if (exponent >= -24)
            {
                return Zepto;
            }
            if (exponent >= -27)
            {
                return Yocto;
            }
            if (exponent >= -30)
            {
                return MilliYocto;
            }
            if (exponent >= -33)
            {
                return MicroYocto;
            }
            if (exponent >= -36)
            {
                return NanoYocto;
            }
            if (exponent >= -39)
            {
                return PicoYocto;
            }

            return FemtoYocto;
        }

        /// <summary>
        /// Maps an exponent to a lower prefix, but the bands differ by sign. For positive exponents
        /// each threshold is three higher than in FindPrefix: 3 to 5 give None where FindPrefix
        /// gives Kilo, 1 and 2 give Milli, and 42 and above give PetaYotta. For negative exponents
        /// the thresholds run -3, -6, … down to -36, so -3 gives Micro where FindPrefix gives
        /// Milli, while -4 and -5 give Micro in both.
        /// </summary>
        public static SmartNumber FindOneLevelDown(int exponent)
        {
            // Zero is handled first; -1 and -2 also end at Milli through the final return.
            if (exponent == 0)
                return Milli;

            if (exponent > 0)
            {
                if (exponent >= 42)
                {
                    return PetaYotta;
                }
                if (exponent >= 39)
                {
                    return TeraYotta;
                }
                if (exponent >= 36)
                {
                    return GigaYotta;
                }
                if (exponent >= 33)
                {
                    return MegaYotta;
                }
                if (exponent >= 30)
                {
                    return KiloYotta;
                }
                if (exponent >= 27)
                {
                    return Yotta;
                }
                if (exponent >= 24)
                {
                    return Zetta;
                }
                if (exponent >= 21)
                {
                    return Exa;
                }
                if (exponent >= 18)
                {
                    return Peta;
                }
                if (exponent >= 15)
                {
                    return Tera;
                }
                if (exponent >= 12)
                {
                    return Giga;
                }
                if (exponent >= 9)
                {
                    return Mega;
                }
                if (exponent >= 6)
                {
                    return Kilo;
                }
                if (exponent >= 3)
                {
                    return None;
                }
                return Milli;
            }
            // On the negative side the tests start from the most negative band, so the first
            // threshold the exponent is at or below decides.
            if (exponent <= -36)
            {
                return FemtoYocto;
            }
            if (exponent <= -33)
            {
                return PicoYocto;
            }
            if (exponent <= -30)
            {
                return NanoYocto;
            }
            if (exponent <= -27)
            {
                return MicroYocto;
            }
            if (exponent <= -24)
            {
                return MilliYocto;
            }
            if (exponent <= -21)
            {
                return Yocto;
            }
            if (exponent <= -18)
            {
                return Zepto;
            }
            if (exponent <= -15)
            {
                return Atto;
            }
            if (exponent <= -12)
            {
                return Femto;
            }
            if (exponent <= -9)
            {
                return Piko;
            }
            if (exponent <= -6)
            {
                return Nano;
            }
            if (exponent <= -3)
            {
                return Micro;
            }
            return Milli;
        }

        /// <summary>
        /// Scanning from the top, picks the prefix whose three-wide band holds the exponent: 0 to 2
        /// give None, 3 to 5 Kilo, -3 to -1 Milli, -6 to -4 Micro, and so on. Anything at or above
        /// 39 gives PetaYotta and anything below -36 gives FemtoYocto, so out-of-range exponents
        /// are clamped to the ends rather than rejected.
        /// </summary>
        public static SmartNumber FindPrefix(int exponent)
        {
            if (exponent >= 39)
            {
                return PetaYotta;
            }
            if (exponent >= 36)
            {
                return TeraYotta;
            }
            if (exponent >= 33)
            {
                return GigaYotta;
            }
            if (exponent >= 30)
            {
                return MegaYotta;
            }
            if (exponent >= 27)
            {
                return KiloYotta;
            }
            if (exponent >= 24)
            {
                return Yotta;
            }
            if (exponent >= 21)
            {
                return Zetta;
            }
            if (exponent >= 18)
            {
                return Exa;
            }
            if (exponent >= 15)
            {
                return Peta;
            }
            if (exponent >= 12)
            {
                return Tera;
            }
            if (exponent >= 9)
            {
                return Giga;
            }
            if (exponent >= 6)
            {
                return Mega;
            }
            if (exponent >= 3)
            {
                return Kilo;
            }
            if (exponent >= 0)
            {
                return None;
            }
            if (exponent >= -3)
            {
                return Milli;
            }
            if (exponent >= -6)
            {
                return Micro;
            }
            if (exponent >= -9)
            {
                return Nano;
            }
            if (exponent >= -12)
            {
                return Piko;
            }
            if (exponent >= -15)
            {
                return Femto;
            }
            if (exponent >= -18)
            {
                return Atto;
            }
            if (exponent >= -21)
            {
                return Zepto;
            }
            if (exponent >= -24)
            {
                return Yocto;
            }
            if (exponent >= -27)
            {
                return MilliYocto;
            }
            if (exponent >= -30)
            {
                return MicroYocto;
            }
            if (exponent >= -33)
            {
                return NanoYocto;
            }
            if (exponent >= -36)
            {
                return PicoYocto;
            }

            return FemtoYocto;
        }

        /// <summary>
        /// Uses the plain floor of log10, without the snapping that ignoreExactSign applies. For
        /// 4700 the exponent is 3 and the result is Kilo; for 0.05 it is -2 and the result is
        /// Milli. Zero and NaN both give exponent 0 and so None, because GetExpMantissa takes the
        /// logarithm only when Math.Abs(value) &gt; 0, which is false for NaN.
        /// </summary>
        public static SmartNumber FindPrefix(double val)
        {
            int exp;
            double man;

            GetExpMantissa(val, out exp, out man);

            return FindPrefix(exp);
        }

        /// <summary>
        /// Picks the largest of week, day, hour, minute and second that fits at least once into the
        /// interval, and writes its length in seconds and its label. Values below one second,
        /// negative values and zero all give one second with Sec. NaN leaves 0 and Unknown.
        /// </summary>
        public static void GetBestFitTimeUnitSeconds(Double timeIntervalInSecs,
            ref Double retInSecs,
            ref TimeSigns retSign)
        {
            // The incoming retSign is checked before it is overwritten, so an out-of-range value
            // cast from an integer raises InvalidEnumArgumentException and neither output is
            // changed.
            if (!Enum.IsDefined(typeof(SmartNumber.TimeSigns), retSign))
                throw new InvalidEnumArgumentException("retSign", (int)retSign,
                    typeof(SmartNumber.TimeSigns));

            // Initialize the output
            retInSecs = 0;
            retSign = SmartNumber.TimeSigns.Unknown;
            // NaN returns here with the zero and Unknown just written, so retInSecs is 0 in this
            // case only.
            if (Double.IsNaN(timeIntervalInSecs)) return;
            // prevents div by zero
            if (Math.Abs(timeIntervalInSecs) < Tolerance)
            {
                retInSecs = 1;
                retSign = SmartNumber.TimeSigns.Sec;
                return;
            }
            if (timeIntervalInSecs >= 1)
            {
                // Definitions in seconds
                double oneMinute = 60;
                // An hour is 60 × 60 seconds, reusing oneMinute as the factor.
                double oneHour = oneMinute * oneMinute;
                double oneDay = oneHour * 24;
                double oneWeek = oneDay * 7;

                double toBeCalculated = timeIntervalInSecs;
                // The interval is broken down like a clock reading, but only the first non-zero
                // part decides. For 200000 s, weeks is 0 and days is 2, so Day and 86400 are
                // returned even though hours and minutes are non-zero too.
                int weeks = (int)(toBeCalculated / oneWeek);
                double restTime1 = toBeCalculated - (weeks * oneWeek);
                int days = (int)(restTime1 / oneDay);
                double restTime2 = restTime1 - (days * oneDay);
                int hours = (int)(restTime2 / oneHour);
                double restTime3 = restTime2 - (hours * oneHour);
                int minutes = (int)(restTime3 / oneMinute);

                // The checks run from the largest unit down. So 691200 s (8 days) returns Week
                // with 604800, and 90 s returns Min with 60.
                if (weeks > 0)
                {
                    retInSecs = oneWeek;
                    retSign = SmartNumber.TimeSigns.Week;
                    return;
                }
                if (days > 0)
                {
                    retInSecs = oneDay;
                    retSign = SmartNumber.TimeSigns.Day;
                    return;
                }
                if (hours > 0)
                {
                    retInSecs = oneHour;
                    retSign = SmartNumber.TimeSigns.Hour;
                    return;
                }
                if (minutes > 0)
                {
                    retInSecs = oneMinute;
                    retSign = SmartNumber.TimeSigns.Min;
                    return;
                }
                retInSecs = 1;
                retSign = SmartNumber.TimeSigns.Sec;
            }
            // Reached for intervals between zero and one second and for negative ones.
            retInSecs = 1;
            retSign = SmartNumber.TimeSigns.Sec;
            return;
        }

        /// <param name="finalDuration">Display time in seconds for howmuch duration, should it display</param>
        /// <param name="numDivisions">Number of matrix division to be taken into account</param>
        /// <returns>Duration per division</returns>
        public static double CalculateTimeScalePerDivision(double finalDuration, int numDivisions)
        {
            // Picks a time unit from the raw step per division, then rounds the step in that unit
            // to a tidy count. For example, 600 s over 10 divisions gives a raw step of 60 s,
            // which fits one minute. So siFraction is 60, divInUnit is 600 / 60 / 10 = 1, and the
            // result is 60 s.
            var rawTime = finalDuration / numDivisions;

            double siFraction = 0;
            SmartNumber.TimeSigns timeUnit = TimeSigns.Unknown;
            GetBestFitTimeUnitSeconds(rawTime, ref siFraction, ref timeUnit);

            // This equals rawTime expressed in the chosen unit; 45 s over 10 divisions gives 4.5
            // with Sec.
            var divInUnit = finalDuration / siFraction / numDivisions; // Division per unit time to find how many divisions in that unit time
            var divCeil = Math.Ceiling(divInUnit);
            // Only seconds and minutes are snapped, to 1 to 5, 10, a multiple of ten or 60; hours,
            // days and weeks keep the plain ceiling. Traced with Sec: a 7 s step becomes 10, 25 s
            // becomes 10 × ceil(2.5) = 30, and 45 s becomes 60. A 0.2 s step rounds up to 1, so
            // the result is 1 s.
            if (timeUnit == SmartNumber.TimeSigns.Min ||
                timeUnit == SmartNumber.TimeSigns.Sec)
            {
                if (divCeil >= 1 && divCeil <= 10) divCeil = divCeil > 5 ? 10 : divCeil;
                else if (divCeil > 39) divCeil = 60;
                else if (divCeil > 10) divCeil = 10 * Math.Ceiling(divInUnit * 0.1);
            }

            // The count is turned back into seconds. A zero duration gives 0, because divCeil
            // stays 0 and none of the snapping branches apply.
            return divCeil * siFraction;
        }

        /// <summary>
        /// Returns ten to the minus outExp, the factor that turns a value into its mantissa for the
        /// prefix chosen here, or 0 for NaN. The choice is the same as in GetString2020, so the
        /// factor matches the prefix that method prints. The exponent is snapped first. A prefix
        /// carrying exactly that exponent is kept; otherwise FindOneLevelDown is tried, and
        /// FindPrefix is used when that lower prefix is more than two decades below.
        /// </summary>
        public static double GetScalingFactor2020(double val)
        {
            if (double.IsNaN(val))
            {
                return 0;
            }

            int exp, outExp;
            double man;
            GetExpMantissa(val, out exp, out man, true);

            if (UnitPrefix.BestForExponent(exp).Exponent == exp)
            {
                outExp = exp;
            }
            else
            {
                SmartNumber prfx = FindOneLevelDown(exp);
                // exp minus prfx.Exponent is how many decades the value lies above the lower
                // prefix; above 2, the FindPrefix choice replaces it.
                if ((exp - prfx.Exponent) > 2)
                {
                    prfx = FindPrefix(exp);
                    outExp = prfx.Exponent;
                }
                else
                {
                    outExp = prfx.Exponent;
                }
            }

            return Math.Pow(10, -outExp);
        }


        /// <summary>
        /// Makes the same choice as GetScalingFactor2020, but on the unsnapped floor-of-log10
        /// exponent, so the two can differ wherever UnitPrefix.BestForExponent would move the
        /// exponent. Returns 0 for NaN.
        /// </summary>
        public static double GetMultiplierForLabel(double val)
        {
            if (double.IsNaN(val))
            {
                return 0;
            }
            int exp;
            double man;
            GetExpMantissa(val, out exp, out man);
            // An exponent that a prefix carries exactly is returned at once, without consulting
            // the Find tables.
            if (UnitPrefix.BestForExponent(exp).Exponent == exp)
                return Math.Pow(10, -exp);
            SmartNumber prfx = FindOneLevelDown(exp);
            if ((exp - prfx.Exponent) > 2)
            {
                prfx = FindPrefix(exp);
            }

            return Math.Pow(10, -prfx.Exponent);
        }


        /// <summary>
        /// Time values of one second or more go to GetString with time formatting, value display
        /// and zero trimming forced on, so showValue and cutDummyZeros are ignored on that path.
        /// Everything else, including times below one second, goes to GetString2020.
        /// </summary>
        public static string GetIntervalString2020(double val, bool isItTime, string postFix = "", bool showValue = true, bool cutDummyZeros = false)
        {
            if (isItTime && val >= 1.0)
            {
                return GetString(true, val, postFix, true, true);
            }
            return GetString2020(val, postFix, showValue, cutDummyZeros);
        }

        //  Method defines appropriate formating and scaling for numeric value
        public static string GetString2020(double val, string postFix = "", bool showValue = true, bool cutDummyZeros = false)
        {
            if (double.IsNaN(val))
            {
                return "---";
            }

            int exp;
            double man;

            // The snapped exponent decides the prefix; man is used only when a prefix matches that
            // exponent exactly.
            GetExpMantissa(val, out exp, out man, true);

            double outMan;
            SmartNumber prfx;
            var prefix = UnitPrefix.BestForExponent(exp);
            if (prefix.Exponent == exp)
            {
                outMan = man;
                // Wraps the matching prefix in a new instance rather than reusing a static field,
                // since BestForExponent returns a UnitPrefix, not a SmartNumber.
                prfx = new SmartNumber(prefix);
            }
            else
            {
                // Uses the lower prefix unless it is more than two decades below, then the
                // FindPrefix one; the mantissa is recomputed from val for whichever prefix wins.
                prfx = FindOneLevelDown(exp);
                if ((exp - prfx.Exponent) > 2)
                {
                    prfx = FindPrefix(exp);
                }

                outMan = prfx.GetMantissaInMyRange(val);
            }

            string unit = prfx.PrefixString;
            string retString;
            if (showValue)
            {
                // F uses the current culture's default number of decimals, while 0.### prints up
                // to three with no trailing zeros. With an empty postFix the prefix text is
                // dropped too, leaving the number followed by one space.
                retString = (cutDummyZeros
                    ? String.Format("{0:0.###}", outMan)
                    : outMan.ToString("F"))
                    + " " + (postFix == "" ? "" : (unit + postFix));
            }
            else
            {
                // Without the value, only the prefix text and postFix are returned, with no space
                // between them.
                retString = unit + postFix;
            }

            return retString;
        }

        /// <summary>
        /// Starts from FindPrefix on the unsnapped exponent and may swap to a neighbouring prefix.
        /// The snapped exponent computed first is used only to send time intervals to
        /// GetTimeIntervalString.
        /// </summary>
        public static string GetString(bool timeInterval, double val, string postFix = "", bool showValue = true, bool cutDummyZeros = false)
        {
            if (double.IsNaN(val))
            {
                return "---";
            }

            string retString;
            int exp;
            SmartNumber ret;
            double retMan;
            SmartNumber upret;
            double upretMan;
            SmartNumber downret;
            double downretMan;
            string unit;
            double showMan;
            double man;
            GetExpMantissa(val, out exp, out man, true);
            // Time intervals whose snapped exponent is zero or more are formatted as days, hours,
            // minutes and seconds instead.
            if (timeInterval && exp >= 0)
            {
                return GetTimeIntervalString(val);
            }
            ret = FindPrefix(val);
            // retMan is val in the FindPrefix prefix, computed with Math.Pow rather than the loop
            // in GetMantissaInMyRange.
            retMan = val * Math.Pow(10, -ret.Exponent);

            upret = FindOneLevelUp(ret.Exponent);
            upretMan = upret.GetMantissaInMyRange(val);

            downret = FindOneLevelDown(ret.Exponent);
            downretMan = downret.GetMantissaInMyRange(val);

            // Values below one in magnitude try the lower neighbour; all others try the upper one.
            unit = Math.Abs(val) < 1.0 ? downret.PrefixString : upret.PrefixString;
            showMan = Math.Abs(val) < 1.0 ? downretMan : upretMan;
            // The neighbouring prefix is kept only when its mantissa is 0.001 or less.
            // Otherwise the value falls back to the prefix that FindPrefix picked.
            if (Math.Abs(showMan) > 0.001)
            {
                showMan = retMan;
                unit = ret.PrefixString;
            }

            // Formatting matches GetString2020, including the trailing space when postFix is
            // empty.
            if (showValue)
            {
                retString = (cutDummyZeros
                    ? string.Format("{0:0.###}", showMan)
                    : showMan.ToString("F"))
                    + " " + (postFix == "" ? "" : (unit + postFix));
            }
            else
            {
                retString = unit + postFix;
            }

            return retString;
        }

        /// <summary>
        /// Formats a duration in seconds as text such as 1h 02m 05s, or 0.0 for zero and --- for
        /// NaN. Days are the largest part; weeks are not used.
        /// </summary>
        public static string GetTimeIntervalString(double seconds)
        {
            if (double.IsNaN(seconds))
            {
                return "---";
            }
            if (Math.Abs(seconds) < Tolerance)
            {
                return "0.0";
            }
            var oneMinute = 60.0;
            var oneHour = oneMinute * oneMinute;
            var oneDay = oneHour * 24;
            // Each part is the truncated quotient of what the larger parts leave. For 3725 s that
            // gives 0 days, 1 hour, 2 minutes and 5 seconds.
            int days = (int)(seconds / oneDay);
            var restTime2 = seconds - (days * oneDay);
            int hours = (int)(restTime2 / oneHour);
            var restTime3 = restTime2 - (hours * oneHour);
            int minutes = (int)(restTime3 / oneMinute);
            var restTime4 = restTime3 - (minutes * oneMinute);
            var sec = restTime4;
            // True when the seconds have no fractional part; it picks the two-digit format over
            // the one with three decimals.
            var isSecZero = ((int)restTime4 - sec) == 0;
            // A part is shown if it is non-zero or if a smaller part is shown, so gaps inside the
            // reading become 00. For 90000 s (1 day and 1 hour) minutes and seconds stay hidden,
            // and the text is 1d 01h followed by a space.
            bool showSeconds = sec > 0 || (minutes > 0 && !isSecZero);
            bool showMinutes = minutes > 0 || (hours > 0 && showSeconds);
            bool showHours = hours > 0 || (days > 0 && showMinutes);

            string daysString = days > 0 ? days.ToString(days > 9 ? ("00") : ("0")) + "d " : "";
            string hoursString = showHours ? hours.ToString("00") + "h " : "";
            string minutesString = showMinutes ? minutes.ToString("00") + "m " : "";
            // The separator of the three-decimal form comes from
            // CustomFormatProvider.NumberFormat; the trimming below runs only when that text
            // contains a dot.
            string secondsString = showSeconds ? (isSecZero ? sec.ToString("00", CustomFormatProvider.NumberFormat) : sec.ToString("00.000", CustomFormatProvider.NumberFormat)) : "";
            if (secondsString != "")
            {
                // Cut off "0"s at the end of the number
                if (secondsString.Contains("."))
                {
                    // Trailing zeros are removed first, then a dot left bare. With a dot
                    // separator, 61.25 s becomes 1m 01.25s once the leading zero is also stripped.
                    while (secondsString.EndsWith("0"))
                    {
                        secondsString = secondsString.Remove(secondsString.Length - 1, 1);
                    }

                    if (secondsString.EndsWith("."))
                    {
                        secondsString = secondsString.Remove(secondsString.Length - 1, 1);
                    }
                }
                secondsString += "s";
            }
            string retString = daysString + hoursString + minutesString + secondsString;
            // Only the leading zeros of the whole text are removed, which turns 01h 02m 05s into
            // 1h 02m 05s; zeros inside later parts are kept.
            while (retString.StartsWith("0"))
            {
                retString = retString.Remove(0, 1);
            }
            return retString;
        }

        /// <summary>
        /// Splits value into a base-ten exponent and mantissa = value / 10^exp, where exp is the
        /// floor of log10 of the magnitude: 4700 gives 3 and 4.7, and -0.05 gives -2 and -5. Zero
        /// and NaN get exponent 0 and keep their own value as the mantissa. With ignoreExactSign,
        /// the exponent is replaced by the one from UnitPrefix.BestForExponent before the mantissa
        /// is computed, so the two outputs stay consistent.
        /// </summary>
        public static void GetExpMantissa(double value, out int exp, out double mantissa, bool ignoreExactSign = false)
        {
            // Get exponential and mantissa part of the double value
            if (Math.Abs(value) > 0)
            {
                exp = (int)Math.Floor(Math.Log10(Math.Abs(value)));
            }
            else
            {
                exp = 0;
            }

            if (ignoreExactSign)
            {
                exp = UnitPrefix.BestForExponent(exp).Exponent;
            }

            mantissa = value / Math.Pow(10, exp);
        }

        /// <summary>
        /// One shared instance per prefix, built when the class is first used; the Find methods
        /// return these same objects. A null from UnitPrefix.For would make the constructor throw,
        /// and the type would fail to initialize.
        /// </summary>
        public static SmartNumber PetaYotta = new SmartNumber(UnitPrefix.For(UnitPrefixId.PetaYotta));
        public static SmartNumber TeraYotta = new SmartNumber(UnitPrefix.For(UnitPrefixId.TeraYotta));
        public static SmartNumber GigaYotta = new SmartNumber(UnitPrefix.For(UnitPrefixId.GigaYotta));
        public static SmartNumber MegaYotta = new SmartNumber(UnitPrefix.For(UnitPrefixId.MegaYotta));
        public static SmartNumber KiloYotta = new SmartNumber(UnitPrefix.For(UnitPrefixId.KiloYotta));
        public static SmartNumber Yotta = new SmartNumber(UnitPrefix.For(UnitPrefixId.Yotta));
        public static SmartNumber Zetta = new SmartNumber(UnitPrefix.For(UnitPrefixId.Zetta));
        public static SmartNumber Exa = new SmartNumber(UnitPrefix.For(UnitPrefixId.Exa));
        public static SmartNumber Peta = new SmartNumber(UnitPrefix.For(UnitPrefixId.Peta));
        public static SmartNumber Tera = new SmartNumber(UnitPrefix.For(UnitPrefixId.Tera));
        public static SmartNumber Giga = new SmartNumber(UnitPrefix.For(UnitPrefixId.Giga));
        public static SmartNumber Mega = new SmartNumber(UnitPrefix.For(UnitPrefixId.Mega));
        public static SmartNumber Kilo = new SmartNumber(UnitPrefix.For(UnitPrefixId.Kilo));
        public static SmartNumber None = new SmartNumber(UnitPrefix.For(UnitPrefixId.None));
        public static SmartNumber Milli = new SmartNumber(UnitPrefix.For(UnitPrefixId.Milli));
        public static SmartNumber Micro = new SmartNumber(UnitPrefix.For(UnitPrefixId.Micro));
        public static SmartNumber Nano = new SmartNumber(UnitPrefix.For(UnitPrefixId.Nano));
        public static SmartNumber Piko = new SmartNumber(UnitPrefix.For(UnitPrefixId.Piko));
        public static SmartNumber Femto = new SmartNumber(UnitPrefix.For(UnitPrefixId.Femto));
        public static SmartNumber Atto = new SmartNumber(UnitPrefix.For(UnitPrefixId.Atto));
        public static SmartNumber Zepto = new SmartNumber(UnitPrefix.For(UnitPrefixId.Zepto));
        public static SmartNumber Yocto = new SmartNumber(UnitPrefix.For(UnitPrefixId.Yocto));
        public static SmartNumber MilliYocto = new SmartNumber(UnitPrefix.For(UnitPrefixId.MilliYocto));
        public static SmartNumber MicroYocto = new SmartNumber(UnitPrefix.For(UnitPrefixId.MicroYocto));
        public static SmartNumber NanoYocto = new SmartNumber(UnitPrefix.For(UnitPrefixId.NanoYocto));
        public static SmartNumber PicoYocto = new SmartNumber(UnitPrefix.For(UnitPrefixId.PicoYocto));
        public static SmartNumber FemtoYocto = new SmartNumber(UnitPrefix.For(UnitPrefixId.FemtoYocto));
    }// End of SmartNumber Class
}
