using System.Globalization;
using System.Runtime.CompilerServices;
using Selmetra.TORRAFEN.BuildingBlocks.Customization;

namespace Selmetra.TORRAFEN.SubsystemControl.Defines
{
    /// <summary>
    /// Shared among EXP ebconsole, tracedata for exception values
    /// </summary>
    public static class DataExceptions
    {
        /// <summary>
        /// Value indicates dmm read an over load condition
        /// </summary>
        public const double Overload = 99e36;//When tester sees overload condition this value is returned

        /// <summary>
        /// Value indicates dmm read an under load condiiton
        /// </summary>
        public const double Underload = -99e36;//When tester sees undeload condition this value is returned
        /// <summary>
        /// Value indicates dmm read an undetermined condition
        /// </summary>
        public const double Undetermined = 99.1e36; //when tester sees No Read Condition this value is returned
        /// <summary>
        /// Check if valid value is read from dmm
        /// </summary>
        /// <param name="value">value read from dmm</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool CheckValidData(float value)
        {
            //Check if this is not a number
            if (float.IsNaN(value))      
                return false;
            // The sentinels are beyond float's range of about 3.4e38, so a finite float can never
            // reach them; only positive or negative infinity fails this test.
            if (value >= Overload || value <= Underload || value==Undetermined)
                return false;
            else
                return true;
        }
        /// <summary>
        /// Check if valid value is read from dmm
        /// </summary>
        /// <param name="value">value read from dmm</param>
        /// <returns></returns>
        public static bool CheckValidData(int value)
        {
            // Only the exact extremes int.MinValue and int.MaxValue count as invalid.
            if (value <= int.MinValue || value >= int.MaxValue)
                return false;
            else
                return true;
        }

        /// <summary>
        /// A value read as text is valid when it is a number that is not NaN and none of the
        /// overload, underload and undetermined values.
        /// </summary>
        public static bool CheckValidData(string value)
        {
            return double.TryParse(value, NumberStyles.Any, CustomFormatProvider.NumberFormat, out var number)
                && !double.IsNaN(number) && number < Overload && number > Underload && number != Undetermined;
        }

        /// <summary>
        /// The ADC limits are exclusive bounds: a value equal to underloadADC or overloadADC is
        /// already invalid, as is one equal to invalidADC.
        /// </summary>
        public static bool CheckValidData(int value, int invalidADC, int underloadADC, int overloadADC)
        {
            if (value <= int.MinValue || value >= int.MaxValue || value == invalidADC || value <= underloadADC || value >= overloadADC)
				return false;
            else
                return true;
        }

    }
}
