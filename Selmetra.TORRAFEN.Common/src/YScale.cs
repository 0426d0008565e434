using System;
using SciChart.Data.Model;

namespace Selmetra.TORRAFEN.Common
{
    /// <summary>
    /// The vertical scale of a trace: the size of one division in a unit. Scales chosen for
    /// display sit on the 1-2-5 steps (..., 0.5, 1, 2, 5, 10, ...).
    /// </summary>
    public class YScale
    {
        private static readonly double[] Mantissas = { 1, 2, 5 };

        private readonly double divSize;
        private readonly SelmetraUnitId unit;

        private YScale(double divSize, SelmetraUnitId unit)
        {
            this.divSize = divSize;
            this.unit = unit;
        }

        public static YScale FromDivSize(double divSize, SelmetraUnitId unit)
        {
            return new YScale(divSize, unit);
        }

        /// <summary>
        /// The division size put on the 1-2-5 steps: Closest takes the nearest step (by ratio),
        /// Increment the step above the closest one (Bookmark tells the other modes).
        /// </summary>
        public static YScale FromDivSize(double divSize, SelmetraUnitId unit, YScaleBookmarkMode mode)
        {
            return new YScale(divSize, unit).Bookmark(mode);
        }

        /// <summary>
        /// The division size with its unit and the prefix it is best shown with.
        /// </summary>
        public Number Number => Number.Beauty(divSize, SelmetraUnit.For(unit));

        /// <summary>
        /// Closest (and Model, Clipboard) gives this scale on its nearest step, Increment (Squeeze)
        /// the next step up, Inflate the next step down, RoundUp the smallest step not below it.
        /// </summary>
        public YScale Bookmark(YScaleBookmarkMode mode)
        {
            int index = ClosestStepIndex(divSize);
            switch (mode)
            {
                case YScaleBookmarkMode.Increment:
                    index++;
                    break;
                case YScaleBookmarkMode.Inflate:
                    index--;
                    break;
                case YScaleBookmarkMode.RoundUp:
                    if (Step(index, unit).divSize < Math.Abs(divSize) * (1 - 1e-9))
                        index++;
                    break;
            }
            return Step(index, unit);
        }

        /// <summary>
        /// Set while the user keeps this scale: range changes then move the trace, not rescale it.
        /// </summary>
        public bool IsLocked { get; set; }

        /// <summary>
        /// A scale that stands for none (no trace selected); its number is not a number.
        /// </summary>
        public static YScale Dummy => new YScale(double.NaN, SelmetraUnitId.FLUKEUNIT_NONE);

        /// <summary>
        /// The scale for showing range over divisions, put on a step by mode; normalized is the
        /// range of that scale around the same centre.
        /// </summary>
        public static YScale FromVisibleRange(DoubleRange range, int divisions, SelmetraUnitId unit, YScaleBookmarkMode mode, out DoubleRange normalized)
        {
            var scale = FromDivSize(range.Diff / divisions, unit, mode);
            double half = scale.divSize * divisions / 2;
            normalized = new DoubleRange(range.Avg() - half, range.Avg() + half);
            return scale;
        }

        /// <summary>
        /// This scale with another division size, given in the prefix it is shown with.
        /// </summary>
        public YScale ChangePrefixedValue(double prefixedValue)
        {
            return new YScale(Number.SetPrefixedValue(prefixedValue).Value, unit);
        }

        /// <summary>
        /// Steps are numbered three per decade: index 0 is 1, 1 is 2, 2 is 5, 3 is 10, -1 is 0.5.
        /// </summary>
        private static int ClosestStepIndex(double divSize)
        {
            double log = Math.Log10(Math.Abs(divSize));
            int decade = (int)Math.Floor(log);
            int best = decade * 3;
            double bestDistance = double.MaxValue;
            for (int index = decade * 3; index <= decade * 3 + 3; index++)
            {
                double distance = Math.Abs(Math.Log10(Step(index, SelmetraUnitId.FLUKEUNIT_NONE).divSize) - log);
                if (distance < bestDistance)
                {
                    best = index;
                    bestDistance = distance;
                }
            }
            return best;
        }

        private static YScale Step(int index, SelmetraUnitId unit)
        {
            int decade = (int)Math.Floor(index / 3.0);
            return new YScale(Mantissas[index - decade * 3] * Math.Pow(10, decade), unit);
        }
    }
}
