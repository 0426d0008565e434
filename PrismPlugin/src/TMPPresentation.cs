/*
 * Presentation options share one numeric space, so some names alias others.
 */
namespace PrismPlugin
{
    public enum TMPPresentation
    {
        P_ABSOLUTE = 0,
        P_RELATIVE = 1,
        /// <summary>
        /// P_TOTAL and P_FUNDAMENTAL equal P_ABSOLUTE and P_RELATIVE (0 and 1), so stored values
        /// cannot tell them apart.
        /// </summary>
        P_TOTAL = 0,
        P_FUNDAMENTAL = 1,
        P_LOGARITHMIC = 2,
        P_LINEAR = 4,
        P_FAHRENHEIT = 6,
        P_CELSIUS = 8,
        P_BIAS_LEVEL = 9,
        P_HIGH_LEVEL = 10,
        P_LOW_LEVEL = 11,
        P_PKPK_LEVEL = 12,
        P_DONT_CARE = 15,
    }
}
