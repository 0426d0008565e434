// Stand-in for the SciChart charting library (SciChart.Charting.Visuals), written for TORRAFEN.
using System.Windows.Controls;

namespace SciChart.Charting.Visuals
{
    /// <summary>A scrollbar for an axis; holds its settings only.</summary>
    public class SciChartScrollbar : Control
    {
        /// <summary>Smallest part of the whole range the scrollbar may be zoomed to, e.g. 0.01.</summary>
        public double ZoomLimit { get; set; }
    }
}
