// Stand-in for the SciChart charting library (SciChart.Charting.Themes), written for TORRAFEN.
using System.Windows.Controls;

namespace SciChart.Charting.Themes
{
    /// <summary>A canvas laid over an axis; children are placed with the Canvas attached properties.</summary>
    public class AxisCanvas : Canvas
    {
    }
}
