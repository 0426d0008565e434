/*
 * Tracks the Y-axis layout of one data series. Reset sets a symmetric range of one unit per
 * division. Recalculate widens the tracked minimum and maximum as values arrive; on a new extreme
 * it chooses whether the axis shows positive, negative or both sides and fits a division size
 * through Scaling. It then splits that size's exponent into a label exponent and a tick multiplier
 * exponent and rebuilds VisibleRange. GetData copies this layout from another instance.
 */
using Selmetra.TORRAFEN.Common;
using Selmetra.TORRAFEN.SubsystemControl.Defines;
using SciChart.Data.Model;
using System;

namespace Selmetra.TORRAFEN.SubsystemControl.Classes
{
    public class SerieInfo
    {
        public int NumDivisions;
        public double MinValue;
        public double MaxValue;
        public YScale YScale;
        public double OneDivSize;
        public int OneDivisionExponent;
        // The chart numerical keypad handler cannot handle the use of 1/2 and 1/5 division sizes.
        // Setting a different exponent for ticks than the division allows to bypass this
        // limitation.
        public int OneDivsionTickMultiplierExponent;
        /// <summary>
        /// Bottom edge of the visible range, not the zero line.
        /// </summary>
        public double Yat0 => VisibleRange.Min;
        public DoubleRange VisibleRange;
        public ChartView ChartViewFormat;

        /// <summary>
        /// MinValue and MaxValue start at the opposite extremes, so the first value passed to
        /// Recalculate always triggers a layout. Example: 10 divisions give -5 to 5, and an odd 9
        /// gives -4 to 4 through integer division.
        /// </summary>
        public void Reset(int nDivisions)
        {
            NumDivisions        = nDivisions;
            MinValue            = double.MaxValue;
            MaxValue            = double.MinValue;
            OneDivSize          = 1;
            OneDivisionExponent = 0;
            OneDivsionTickMultiplierExponent = 0;
            int divCrossingZero = NumDivisions/2;
            VisibleRange        = new DoubleRange(-divCrossingZero,
                                                   divCrossingZero);
            ChartViewFormat     = ChartView.PositiveAndNegative;
        }

        public SerieInfo() {
            this.Reset(10);
        }

        public SerieInfo(int nDivisions) {
            this.Reset(nDivisions);
        }

        /// <summary>
        /// Copies every layout field except YScale.
        /// </summary>
        public void GetData(SerieInfo other) {
            NumDivisions     = other.NumDivisions;
            MinValue         = other.MinValue;
            MaxValue         = other.MaxValue;
            OneDivSize       = other.OneDivSize;
            OneDivisionExponent = other.OneDivisionExponent;
            OneDivsionTickMultiplierExponent = other.OneDivsionTickMultiplierExponent;

            VisibleRange     = other.VisibleRange;
            ChartViewFormat  = other.ChartViewFormat;
        }

        public bool Recalculate(double val) {
            var recalc = false;

            // Values inside the tracked span change nothing and return false; only a new extreme
            // rebuilds the layout.
            if (val < MinValue || val > MaxValue)
            {
                MinValue = Math.Min(val, MinValue);
                MaxValue = Math.Max(val, MaxValue);

                // Near-zero means within double.Epsilon. Example: Min -2 and Max 3 give
                // PositiveAndNegative; Min 0 and Max 3 give OnlyPositive; Min -4 and Max 0 give
                // OnlyNegative; Min 1 and Max 4 give OnlyPositive.
                var valueAtZero  = Math.Abs(MinValue) < double.Epsilon;
                var valueAtFull  = Math.Abs(MaxValue) < double.Epsilon;
                if (valueAtZero)
                {
                    ChartViewFormat = valueAtFull ? ChartView.PositiveAndNegative
                                                  : MaxValue < 0 ? ChartView.OnlyNegative
                                                                 : ChartView.OnlyPositive;        // Stay there.
                }
                else if (MinValue < 0)
                {
                    ChartViewFormat = valueAtFull ? ChartView.OnlyNegative
                                                  : MaxValue < 0 ? ChartView.OnlyNegative
                                                                 : ChartView.PositiveAndNegative;
                }
                else
                {
                    ChartViewFormat = valueAtFull ? ChartView.OnlyPositive
                                                  : MaxValue < 0 ? ChartView.PositiveAndNegative
                                                                 : ChartView.OnlyPositive;
                }

                var actualMax = Math.Max(Math.Abs(MinValue), Math.Abs(MaxValue));
                var rangeHalf    = NumDivisions/2;
                // With both sides shown, each side gets half the divisions; a one-sided view
                // spreads the largest magnitude over all but one division.
                var divsOnlyHalf = ChartViewFormat == ChartView.PositiveAndNegative ? rangeHalf : NumDivisions - 1; // last division bounds ((NumDivisions - 1) * oneDiv
                OneDivSize = Scaling.FindBestFitOneYDivisionSize(actualMax, divsOnlyHalf);

                SmartNumber.GetExpMantissa(OneDivSize, out var exp, out var val1e3, true);
                SmartNumber oneDivSizePrefix;
                // When the exponent has its own unit prefix, it labels divisions directly.
                // Otherwise it is split into the exponent of the prefix one level down plus a tick
                // multiplier exponent, unless that gap exceeds 2; in that case the prefix returned
                // by FindPrefix is used with no multiplier.
                if (UnitPrefix.BestForExponent(exp).Exponent == exp)     // cannot display .5mV... uses full value to ticks
                {
                    OneDivisionExponent = exp;
                    OneDivsionTickMultiplierExponent = 0;
                }
                else
                {
                    oneDivSizePrefix    = SmartNumber.FindOneLevelDown(exp);     // exp2 who's closest to exp but uses another prefix
                    if (exp - oneDivSizePrefix.Exponent > 2)
                    {
                        oneDivSizePrefix    = SmartNumber.FindPrefix(exp);
                        OneDivisionExponent = oneDivSizePrefix.Exponent;
                        OneDivsionTickMultiplierExponent = 0;
                    }
                    else
                    {
                        OneDivisionExponent = oneDivSizePrefix.Exponent;
                        OneDivsionTickMultiplierExponent = exp - oneDivSizePrefix.Exponent;
                    }
                }

                // Example with 10 divisions and division size d: the range starts at -5d to 5d. A
                // one-sided positive view shifts it up by 4d to -1d to 9d, and a one-sided
                // negative view shifts it down to -9d to 1d.
                VisibleRange        = new DoubleRange(-rangeHalf * OneDivSize,
                                                       rangeHalf * OneDivSize);

                switch (ChartViewFormat)
                {
                    case ChartView.OnlyNegative:
                        VisibleRange.Max -= OneDivSize * (rangeHalf - 1); // -1 because it adds 1/2 above zero freely by boundaries interpolation... bug?
                        VisibleRange.Min -= OneDivSize * (rangeHalf - 1); // -1 because it adds 1/2 above zero freely by boundaries interpolation... bug?
                        break;
                    case ChartView.OnlyPositive:
                        VisibleRange.Max += OneDivSize * (rangeHalf - 1); // -1 because it adds 1/2 above zero freely by boundaries interpolation... bug?
                        VisibleRange.Min += OneDivSize * (rangeHalf - 1); // -1 because it adds 1/2 above zero freely by boundaries interpolation... bug?
                        break;
                }
                recalc = true;
            }
            return recalc;
        }
    }
}
