/*
 * Turns unit ids, scales and plain numbers into display strings. ConstructLabel picks a metric
 * prefix from the size of the scale, or a larger unit for time, and can put the rounded
 * per-division value in front. NumDecimals counts the digits a resolution needs.
 * CreateFormattedValue formats a number with the pattern from CreateFormatString and then strips
 * leading zeros. CreateTimeLengthFormatedString splits seconds into days, hours and minutes.
 */
using System;
using Selmetra.TORRAFEN.BuildingBlocks.Customization;
using Selmetra.TORRAFEN.Common;
using Selmetra.TORRAFEN.SubsystemControl.Defines;

namespace Selmetra.TORRAFEN.SubsystemControl.Classes
{
    public class UnitConverter
    {
        ///<summary>Funtion will return a correct labelString based on the input</summary>
        public static string ConstructLabel(SelmetraUnitId unitId, double scale, bool addRange = false, int digits = 0, bool addValue = false)
        {
            var returnString = string.Empty;
            var unitString = string.Empty;
            var factor = 0.0;

            // The sign is dropped, so -0.002 and 0.002 give the same label.
            scale = Math.Abs(scale);

            var unitStr = SelmetraUnit.For(unitId).ToString();

            // Non-time units get a metric prefix, and factor is the scale expressed in that
            // prefix. A scale below 1e-9 matches no branch and leaves no prefix and a factor of 0.
            if ((unitId != SelmetraUnitId.U_TIME) && (unitId != SelmetraUnitId.U_HR) && (unitId != SelmetraUnitId.U_DAYS))
            {
                if (scale >= 1e6)
                {
                    unitString = "M";
                    factor = scale / 1e6;
                }
                else if (scale >= 1e3)
                {
                    unitString = "K";
                    factor = scale / 1e3;
                }
                else if (scale >= 1.0)
                {
                    // Between 1 and 1000, a factor above 24.9 is replaced by the highest listed
                    // step it exceeds: 120 becomes 100, 30 becomes 25 and 24.95 becomes 25, while
                    // 24 stays 24.
                    factor = scale / 1;
                    if (factor > 499.9)
                        factor = 500.0;
                    else if (factor > 199.9)
                        factor = 200.0;
                    else if (factor > 99.9)
                        factor = 100.0;
                    else if (factor > 49.9)
                        factor = 50.0;
                    else if (factor > 24.9)
                        factor = 25.0;
                }
                else if (scale >= 1e-3)
                {
                    unitString = "m";
                    factor = scale / 1e-3;
                }
                else if (scale >= 0.9e-6)
                {
                    unitString = "µ";
                    factor = scale / 1e-6;
                }
                else if (scale >= 1.0e-9)
                {
                    unitString = "n";
                    factor = scale / 1e-9;
                }
            }
            else if (unitId == SelmetraUnitId.U_TIME)
            {
                if (scale > 86400)
                {
                    unitStr = SelmetraUnit.For(SelmetraUnitId.U_DAYS).ToString();
                    unitString = "";
                    factor = scale / 86400;
                }
                else if (scale > 3600)
                {
                    unitStr = SelmetraUnit.For(SelmetraUnitId.U_HR).ToString();
                    unitString = "";
                    factor = scale / 3600;
                    digits = 2;
                }
                else if (scale > 60)
                {
                    unitStr = "m";
                    unitString = "";
                    factor = scale / 60;
                }
                else if (scale >= 1.0)
                {
                    factor = scale / 1;
                }
                else if (scale >= 1e-3)
                {
                    unitString = "m";
                    factor = scale / 1e-3;
                    // Millisecond factors above 99 snap: 550 gives 500, 150 gives 100 and 250
                    // gives 200, while 350 and 650 keep their value.
                    if (factor > 99)
                    {
                        if ((factor >= 499.9) && (factor < 599.9))
                            factor = 500.0;
                        else if (factor < 199.9)
                            factor = 100.0;
                        else if (factor < 299.9)
                            factor = 200.0;
                    }
                }
                else if (scale >= 0.9e-6)
                {
                    unitString = "µ";
                    factor = scale / 1e-6;
                }
                else if (scale >= 1.0e-9)
                {
                    unitString = "n";
                    factor = scale / 1e-9;
                    // A factor above 999 in nanoseconds is shown as 1000.
                    if (factor > 999.0)
                        factor = 1000.0;
                }
                else
                {
                    // Time scales below 1e-9 still use the nano prefix, so 5e-10 gives a factor of
                    // 0.5.
                    unitString = "n";
                    factor = scale / 1e-9;
                    if (factor > 999.0)
                        factor = 1000.0;
                }
            }

            // addRange takes precedence over addValue. digits is capped at 4, and a negative value
            // matches no case and leaves the label empty. Math.Round rounds halves to even, so a
            // factor of 2.5 with 0 digits shows 2. Example: a scale of 0.002 with addRange and 0
            // digits gives "2 m" followed by the unit symbol and "/div".
            if (addRange)
            {
                digits = Math.Min(digits, 4);
                switch (digits)
                {
                    case 0:
                        returnString = $"{Math.Round(factor, 0)} {unitString}{unitStr}/div";
                        break;
                    case 1:
                        returnString = $"{Math.Round(factor, 1):0.#} {unitString}{unitStr}/div";
                        break;
                    case 2:
                        returnString = $"{Math.Round(factor, 2):0.##} {unitString}{unitStr}/div";
                        break;
                    case 3:
                        returnString = $"{Math.Round(factor, 3):0.###} {unitString}{unitStr}/div";
                        break;
                    case 4:
                        returnString = $"{Math.Round(factor, 4):0.####} {unitString}{unitStr}/div";
                        break;
                }
            }
            else if (addValue)
            {
                digits = Math.Min(digits, 4);
                switch (digits)
                {
                    case 0:
                        returnString = $"{Math.Round(factor, 0)} {unitString}{unitStr}";
                        break;
                    case 1:
                        returnString = $"{Math.Round(factor, 1):0.#} {unitString}{unitStr}";
                        break;
                    case 2:
                        returnString = $"{Math.Round(factor, 2):0.##} {unitString}{unitStr}";
                        break;
                    case 3:
                        returnString = $"{Math.Round(factor, 3):0.###} {unitString}{unitStr}";
                        break;
                    case 4:
                        returnString = $"{Math.Round(factor, 4):0.####} {unitString}{unitStr}";
                        break;
                }
            }
            else
                returnString = $"{unitString}{unitStr}";

            return returnString;
        }

        /// <summary>
        /// The unit's symbol, e.g. "V" for Volt.
        /// </summary>
        public static string ConvertUnitToAlias(SelmetraUnitID unitId)
        {
            return SelmetraUnit.For((SelmetraUnitId)unitId).ToString();
        }

        /// <summary>
        /// The unit of a symbol as ConvertUnitToAlias writes it; an unknown symbol gives None.
        /// </summary>
        public static SelmetraUnitID ConvertAliasToUnit(string alias)
        {
            return (SelmetraUnitID)SelmetraUnit.For(alias).Id;
        }

        /// <summary>
        /// Multiplies by ten until the resolution reaches 1, counting the steps: 0.05 becomes 0.5
        /// (2 digits) and then 5, so it returns 2. Values of 1 or more, zero and negatives return
        /// 1.
        /// </summary>
        public static int NumDecimals(double resolution)
        {
            var digits = 1;
            if (resolution < 1 && resolution > 0)
            {
                resolution = resolution * 10;
                while (resolution < 1 && resolution > 0)
                {
                    digits++;
                    resolution = resolution * 10;
                }
            }

            return digits;
        }

        /// <summary>
        ///     This method takes a double (number) and creates a correct string(value).
        /// </summary>
        public static string CreateFormattedValue(double value)
        {
            if (double.IsNaN(value))
                return "---";
            
            // ToString uses the current culture, which is why the second zero-stripping loop also
            // checks for a comma. Leading zeros from patterns such as 000.0 are stripped up to the
            // decimal point: 0.5 formats as 000.5 and ends as 0.5, and 12 formats as 012.0 and
            // ends as 12.0.
            var returnStr = value.ToString(CreateFormatString(value));

            while (returnStr.StartsWith("0") && !returnStr.StartsWith("0.")) returnStr = returnStr.Remove(0, 1);

            var leadingMinus = "";
            // For a negative value the first loop sees the minus sign and strips nothing. The sign
            // is set aside, the zeros are stripped below, and the sign is put back: -5 formats as
            // -005.0 and ends as -5.0.
            if (value < 0.0)
            {
                leadingMinus = returnStr.Substring(0, 1);
                returnStr = returnStr.Substring(1);
            }

            while (returnStr.Length > 2 && returnStr.Substring(0, 1) == "0" &&
                   returnStr.Substring(1, 1) != "," &&
                   returnStr.Substring(1, 1) != ".")
                // Remove leading '0', also check for  '.', because of Format providers.
                returnStr = returnStr.Substring(1);

            returnStr = leadingMinus + returnStr;

            return returnStr;
        }

        /// <summary>
        /// Create and return a string with a nice format of the input value
        /// </summary>
        public static string CreateTimeLengthFormatedString(double seconds)
        {
            // Example: 3725.5 seconds gives 0 days, 1 hour, 2 minutes and 5.5 seconds, printed as
            // 01h 02m 05.500s with the decimal separator of CustomFormatProvider. Under 60 seconds
            // only the seconds part is returned, for example 05.500s.
            double millis = 60;
            double minutes = millis * 60;
            double days = minutes * 24;
            var totalSeconds = seconds;
            // Calculate place values.

            var wholeDays = (int) (totalSeconds / days);
            var remainingDaySeconds = totalSeconds - wholeDays * days;
            var wholeHours = (int) (remainingDaySeconds / minutes);
            var remainingHourSeconds = remainingDaySeconds - wholeHours * minutes;

            var wholeMinutes = (int) (remainingHourSeconds / millis);
            var remainingMinuteSeconds = remainingHourSeconds - wholeMinutes * millis;

            // Format string.
            var fracSeconds = remainingMinuteSeconds.ToString("00.000s", CustomFormatProvider.NumberFormat);
            var time = fracSeconds;
            if (wholeDays > 0)
                time = wholeDays.ToString("00") + "d " + wholeHours.ToString("00") + "h " + wholeMinutes.ToString("00")
                       + "m " + fracSeconds;
            else if (wholeHours > 0)
                time = wholeHours.ToString("00") + "h " + wholeMinutes.ToString("00") + "m " + fracSeconds;
            else if (wholeMinutes > 0)
                time = wholeMinutes.ToString("00") + "m " + fracSeconds;
            return time;
        }

        /// <summary>
        /// Return a correct string which can be used to format the 'value' correctly.
        /// </summary>
        public static string CreateFormatString(double value)
        {
            // The magnitude picks the decimals: below double.Epsilon gives 0.0, below 0.001 five
            // decimals, below 0.01 three and below 0.1 two. Any larger magnitude gives 000.0.
            var formatString = "0.000";

            if (Math.Abs(value) < double.Epsilon )
                return "0.0";

            if (value < 0.001 && value > -0.001)
                formatString = "0.00000";
            else if (value < 0.01 && value > -0.01)
                formatString = "0.000";
            else if (value < 0.1 && value > -0.1)
                formatString = "0.00";
            else if (value >= -100 || value <= 100)
                formatString = "000.0";
            else if (value >= -10 || value <= 10)
                formatString = "00.00";
            else if (value >= -1000 || value <= 1000)
                formatString = "0000";

            return formatString;
        }
    }
}
