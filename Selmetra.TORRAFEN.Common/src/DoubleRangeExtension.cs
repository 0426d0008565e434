using System.Collections.Generic;
using SciChart.Data.Model;

namespace Selmetra.TORRAFEN.Common
{
    /// <summary>
    /// Arithmetic on value ranges of the charts. An end that is not a number counts as no range.
    /// </summary>
    public static class DoubleRangeExtension
    {
        /// <summary>
        /// The smallest range holding both; a missing or undefined other range gives this one.
        /// </summary>
        public static DoubleRange Merge(this DoubleRange range, DoubleRange other)
        {
            if (other == null || double.IsNaN(other.Min) || double.IsNaN(other.Max))
                return range;
            if (double.IsNaN(range.Min) || double.IsNaN(range.Max))
                return other;
            return new DoubleRange(System.Math.Min(range.Min, other.Min), System.Math.Max(range.Max, other.Max));
        }

        public static double Avg(this DoubleRange range)
        {
            return (range.Min + range.Max) / 2;
        }

        /// <summary>
        /// The range around the same centre, its width times factor.
        /// </summary>
        public static DoubleRange Resize(this DoubleRange range, double factor)
        {
            var half = (range.Max - range.Min) * factor / 2;
            return new DoubleRange(range.Avg() - half, range.Avg() + half);
        }

        public static bool Contains(this DoubleRange range, DoubleRange other)
        {
            return other.Min >= range.Min && other.Max <= range.Max;
        }

        public static bool IsEqual(this DoubleRange range, DoubleRange other)
        {
            return range.Min == other.Min && range.Max == other.Max;
        }

        /// <summary>
        /// The range widened over count values from start on; values that are not a number are skipped.
        /// </summary>
        public static DoubleRange Add(this DoubleRange range, IList<double> values, int start, int count)
        {
            var result = range;
            for (var i = start; i < start + count; i++)
            {
                if (!double.IsNaN(values[i]))
                    result = result.Merge(new DoubleRange(values[i], values[i]));
            }
            return result;
        }
    }
}
