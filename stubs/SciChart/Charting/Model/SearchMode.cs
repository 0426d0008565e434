// Stand-in for the SciChart charting library (SciChart.Charting.Common.Extensions), written for TORRAFEN.
namespace SciChart.Charting.Common.Extensions
{
    /// <summary>How IDataSeries.FindIndex matches an x value.</summary>
    public enum SearchMode
    {
        /// <summary>Only an equal x value; -1 when there is none.</summary>
        Exact,
        /// <summary>The x value closest to the one sought.</summary>
        Nearest,
        /// <summary>The last x value at or below the one sought.</summary>
        RoundDown,
        /// <summary>The first x value at or above the one sought.</summary>
        RoundUp,
    }
}
