// Stand-in for the SciChart charting library (SciChart.Core.Extensions), written for TORRAFEN.
namespace SciChart.Core.Extensions
{
    public static class DoubleExtensions
    {
        public static bool IsNaN(this double value) => double.IsNaN(value);

        /// <summary>True for a number that is neither NaN nor infinite.</summary>
        public static bool IsRealNumber(this double value) => !double.IsNaN(value) && !double.IsInfinity(value);
    }
}
