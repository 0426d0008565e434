/*
 * Numbers measurement units from 0 to 30 without gaps, with U_NONE as the default value.
 */
namespace PrismPlugin
{
    public enum TMPUnits
    {
        U_NONE = 0,
        U_VOLT = 1,
        U_AMPERE = 2,
        U_OHM = 3,
        U_WATT = 4,
        U_FARAD = 5,
        U_KELVIN = 6,
        U_SECOND = 7,
        U_HOUR = 8,
        U_DAY = 9,
        U_HERTZ = 10,
        U_DEGREE = 11,
        U_DEGREE_CELSIUS = 12,
        U_DEGREE_FAHRENHEIT = 13,
        U_PERCENTAGE = 14,
        U_DBM50 = 15,
        U_DBM600 = 16,
        U_DBV = 17,
        U_DBA = 18,
        U_DBW = 19,
        U_PF = 20,
        U_VAR = 21,
        U_VA = 22,
        U_RPM = 23,
        U_K_FACTOR = 24,
        U_THD = 25,
        U_ANGLE = 26,
        U_REL_RMS = 27,
        U_REL_FUND = 28,
        /// <summary>
        /// U_MAX_UNIT at 29 follows the last named unit, U_REL_FUND, so a bound check against it
        /// also excludes U_DONT_CARE at 30.
        /// </summary>
        U_MAX_UNIT = 29,
        U_DONT_CARE = 30,
    }
}
