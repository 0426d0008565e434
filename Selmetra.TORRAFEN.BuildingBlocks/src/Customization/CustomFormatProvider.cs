/*
 * Supplies shared formatting settings as static properties: one en-US culture built with user
 * overrides off, its number format, pass-throughs to the current and invariant cultures, and a
 * fixed date-time pattern string.
 */
#region Using directives

using System.Globalization;
using Selmetra.TORRAFEN.BuildingBlocks.Assertion;

#endregion

namespace Selmetra.TORRAFEN.BuildingBlocks.Customization
{
    public static class CustomFormatProvider
    {
        #region CONST

        /// <summary>
        /// The false argument tells the culture to ignore any user overrides in the machine's
        /// regional settings, so output does not change from one machine to another.
        /// </summary>
        private static readonly CultureInfo DefaultCultureInfo = new CultureInfo("en-US", false);

        #endregion CONST

        #region PROPERTIES

        public static CultureInfo CultureInfo
        {
            get
            {
                Assert.NotNull(DefaultCultureInfo);
                return DefaultCultureInfo;
            }
        }

        public static NumberFormatInfo NumberFormat
        {
            get
            {
                Assert.NotNull(DefaultCultureInfo);
                // Returns the format object owned by the shared culture, not a copy, so every
                // caller gets the same instance.
                return DefaultCultureInfo.NumberFormat;
            }
        }

        public static CultureInfo CurrentCulture
        {
            get
            {
                return CultureInfo.CurrentCulture;
            }
        }

        public static CultureInfo InvariantCulture
        {
            get
            {
                return CultureInfo.InvariantCulture;
            }
        }

        public static string DateFormat
        {
            get
            {
                return "yyy.MM.dd HH:mm:ss";
            }
        }

        #endregion PROPERTIES
    }
}
