using System;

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
        /// Increment the step above the closest one.
        /// </summary>
        public static YScale FromDivSize(double divSize, SelmetraUnitId unit, YScaleBookmarkMode mode)
        {
            return new YScale(Step(ClosestStepIndex(divSize), unit).divSize, unit).Bookmark(mode);
        }

        /// <summary>
        /// The division size with its unit and the prefix it is best shown with.
        /// </summary>
        public Number Number =>
            new Number(divSize, SelmetraUnit.For(unit), UnitPrefix.BestForExponent((int)Math.Floor(Math.Log10(Math.Abs(divSize)))));

        /// <summary>
        /// Closest gives this scale on its nearest step, Increment the next step up.
        /// </summary>
        public YScale Bookmark(YScaleBookmarkMode mode)
        {
            int index = ClosestStepIndex(divSize);
            return Step(mode == YScaleBookmarkMode.Increment ? index + 1 : index, unit);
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
