/*
 * Static helpers for Y-axis scaling: quarter-step rounding of a mantissa, snapping up to a 1-2-5
 * step, choosing a display multiplier in powers of 1000, and fitting one division size to the
 * YScale steps.
 */
using System;
using Selmetra.TORRAFEN.Common;
using Selmetra.TORRAFEN.Logger;

namespace Selmetra.TORRAFEN.SubsystemControl.Classes
{
    /// <summary>
    ///     calculate scaling factors for y axis, using unit and prefix of 
    /// </summary>
    public class Scaling
    {
        public static double DefaultRounding(double scale)
        {
            int e; double m;
            SmartNumber.GetExpMantissa(scale, out e, out m, true);
            // Keeps the whole part of the mantissa and snaps the fraction to 0, .25 or .5, or up
            // to 1 above .99; mantissa 3.7 becomes 3.5 and 3.995 becomes 4.
            double rm = Math.Floor(m);
            double r = m - rm;
            if (r > .99)        {r = 1;}
            else if(r > .499)   {r = .5;}            
            else if (r > .249)  {r = .25;}
            else                {r = 0;}
            

            m = rm + r;
            return m * Math.Pow(10, e);
        }

        public static double CalculateClosestHigherScale(double scale)
        {
            // Snaps up to 1, 2, 5 or 10. The small tolerance keeps 5.000001 at 5 rather than 10;
            // values of 10 or more pass through unchanged.
            if (scale >= 10) return scale;
            if(scale > 5.00001) return 10;
            if(scale > 2.00001) return 5;
            if (scale > 1.00001) return 2;
            return 1;
        }

        public static double CalculateScalingFactor(double scale)
        {
            // Steps the absolute value down by thousands from nano units and returns the
            // multiplier matching the first step below 1000: 0.0042 becomes 4,200,000, then 4200,
            // then 4, so 1e3 is returned.
            scale = Math.Abs(scale * 1000*1000 *1000);    // in nano units
            scale = Math.Round(scale);
            if (scale < 1000)
            {
                return 1e9;
            }

            scale = Math.Round(scale / 1000);

            if (scale < 1000)
            {
                return 1e6;
            }

            scale = Math.Round(scale / 1000);
            if (scale < 1000)
            {
                return 1e3;
            }

            scale = Math.Round(scale / 1000);
            if (scale < 1000)
            {
                return 1;
            }

            scale = Math.Round(scale / 1000);
            if (scale < 1000)
            {
                return 1e-3;
            }

            return 1e-6;
        }

        public static double FindBestFitOneYDivisionSize(double maxAbsValue, int nDivs)
        {
            double targetDivSize = maxAbsValue / nDivs;
            YScale scl = YScale.FromDivSize(targetDivSize,
                                            SelmetraUnitId.VOLT,
                                            YScaleBookmarkMode.Closest);

            // To get the best size that encompasses the data, we have to fit,
            // at times, between 1/2 and 1/5 of the next range of exponent
            while (scl.Number.Value < targetDivSize)
            {
                // Steps up one bookmark at a time until one division is at least
                // maxAbsValue/nDivs, so nDivs divisions cover the data.
                scl = scl.Bookmark(YScaleBookmarkMode.Increment);
            }

            return scl.Number.Value;
        }
    }
}
