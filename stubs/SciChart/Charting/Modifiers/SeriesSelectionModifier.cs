// Stand-in for the SciChart charting library (SciChart.Charting.ChartModifiers), written for TORRAFEN.
using System;
using System.Linq;
using SciChart.Charting.Common.Extensions;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Numerics.CoordinateCalculators;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Core.Utility.Mouse;

namespace SciChart.Charting.ChartModifiers
{
    /// <summary>
    /// Selects the series under a left click: the visible series whose point nearest the click is
    /// within HitTestRadius pixels of it becomes the only selected one; a click on no series clears
    /// the selection. SelectionChanged follows every such click.
    /// </summary>
    public class SeriesSelectionModifier : ChartModifierBase
    {
        public event EventHandler SelectionChanged;

        private const double HitTestRadius = 10;

        public override void OnModifierMouseUp(ModifierMouseArgs e)
        {
            var surface = ParentSurface;
            if (surface?.RenderableSeries == null || (e.MouseButtons & MouseButtons.Left) == 0)
            {
                return;
            }
            var hit = surface.RenderableSeries.FirstOrDefault(s => s != null && s.IsVisible && IsHit(s, e));
            foreach (var series in surface.RenderableSeries.Where(s => s != null))
            {
                series.IsSelected = ReferenceEquals(series, hit);
            }
            SelectionChanged?.Invoke(this, EventArgs.Empty);
        }

        private bool IsHit(IRenderableSeries series, ModifierMouseArgs e)
        {
            var xAxis = series.XAxis;
            var yAxis = series.YAxis;
            var data = series.DataSeries;
            if (xAxis?.VisibleRange == null || yAxis?.VisibleRange == null || data == null || data.Count == 0)
            {
                return false;
            }
            double x = ((LinearCoordinateCalculator)xAxis.GetCurrentCoordinateCalculator()).GetDataValue(e.MousePoint.X);
            int index = data.FindIndex(x, SearchMode.Nearest);
            if (index < 0)
            {
                return false;
            }
            var yCalc = yAxis.GetCurrentCoordinateCalculator();
            bool Near(object value) =>
                value is IConvertible && Math.Abs(yCalc.GetCoordinate(Convert.ToDouble(value)) - e.MousePoint.Y) <= HitTestRadius;
            return Near(data.YValues[index]) || (data is IXyyDataSeries xyy && Near(xyy.Y1Values[index]));
        }
    }
}
