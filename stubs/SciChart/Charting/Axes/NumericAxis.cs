// Stand-in for the SciChart charting library (SciChart.Charting.Visuals.Axes), written for TORRAFEN.
namespace SciChart.Charting.Visuals.Axes
{
    /// <summary>An axis of double values.</summary>
    public class NumericAxis : AxisBase
    {
    }
}
