using System;
using System.Collections.Generic;
using System.Linq;
using Selmetra.TORRAFEN.Common;
using SciChart.Charting.ChartModifiers;
using SciChart.Charting.Visuals.Axes;
using SciChart.Core.Extensions;
using SciChart.Data.Model;

namespace Selmetra.TORRAFEN.UserInterface.Components
{
    public class SciWaveformYAxisHelper
    {
        /// <summary>
        /// Get sequence of labels for Y axis of given range.
        /// </summary>
        /// <param name="visibleRange">Range to get labels for</param>
        /// <param name="numberOfYDivisions">Self descriptive</param>
        /// <returns>Ticks values enumeration</returns>
        public IEnumerable<double> GetTicks(DoubleRange visibleRange, int numberOfYDivisions)
        {
            // Yields numberOfYDivisions + 1 ticks including both ends, e.g. range -5..5 with 10
            // divisions gives -5, -4, ..., 5.
            var div = visibleRange.Diff / numberOfYDivisions;
            for (var i = 0; i <= numberOfYDivisions; i++)
            {
                yield return visibleRange.Min + div * i;
            }
        }

        /// <summary>
        /// Scroll Y axis range to show ticks with "round" numbers (divisible by 2 and 5) and close to zero if possible.
        /// </summary>
        /// <param name="range">The range to adjust</param>
        /// <param name="divisions">Number of ticks mark</param>
        /// <param name="scale">Current scale, needed to convert ranges from Value to SiValue</param>
        /// <returns>Modified range</returns>
        public DoubleRange ScrollYForPrettyLabels(DoubleRange range, int divisions, YScale scale)
        {
            // Shifting onto zero is tried first and applies only when the range spans zero;
            // otherwise the ends are rounded.
            return ScrollYToShowZeroLabel(range, divisions) ?? RoundLabels(range, divisions, scale);
        }

        private DoubleRange ScrollYToShowZeroLabel(DoubleRange range, int divisions)
        {
            if (range.Min <= 0 && range.Max >= 0)
            {
                // Holds the signed tick nearest zero; NaN marks that no tick has been seen yet.
                var minDist = double.NaN;
                foreach (var tick in GetTicks(range, divisions))
                {
                    if (minDist.IsNaN() || Math.Abs(tick) < Math.Abs(minDist))
                    {
                        minDist = tick;
                    }
                }

                // Shifting both ends by that tick puts it on zero and keeps the width, e.g.
                // -4.3..5.7 with 10 divisions moves by -0.3 to -4.0..6.0.
                return new DoubleRange(range.Min - minDist, range.Max - minDist);
            }

            return null;
        }

        private DoubleRange RoundLabels(DoubleRange range, int divisions, YScale scale)
        {
            var ticks = GetTicks(range, divisions).ToArray();
            var min = new Number(ticks.First(), scale.Number.Unit, scale.Number.Prefix);
            var max = new Number(ticks.Last(), scale.Number.Unit, scale.Number.Prefix);

            // Both ends are floored in prefixed units, so the width can change, e.g. 1.7..11.2
            // becomes 1..11.
            var minBound = Number.FromPrefixedValue(Math.Floor(min.PrefixedValue), min.Unit, min.Prefix);
            var maxBound = Number.FromPrefixedValue(Math.Floor(max.PrefixedValue), max.Unit, max.Prefix);
            return new DoubleRange(minBound.Value, maxBound.Value);
        }
    }
}
