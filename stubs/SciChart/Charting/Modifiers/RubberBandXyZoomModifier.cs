// Stand-in for the SciChart charting library (SciChart.Charting.ChartModifiers), written for TORRAFEN.
using System;
using System.Windows;
using SciChart.Charting.Numerics.CoordinateCalculators;
using SciChart.Charting.Visuals.Axes;
using SciChart.Core.Utility.Mouse;
using SciChart.Data.Model;

namespace SciChart.Charting.ChartModifiers
{
    /// <summary>
    /// Zooms to the rectangle dragged with the left mouse button: on release the x axis and every
    /// y axis are set to the dragged span. Drags shorter than MinDragSensitivity pixels are ignored.
    /// </summary>
    public class RubberBandXyZoomModifier : ChartModifierBase
    {
        private Point? startPoint;

        private const double MinDragSensitivity = 10;

        public override void OnModifierMouseDown(ModifierMouseArgs e)
        {
            if ((e.MouseButtons & MouseButtons.Left) != 0)
            {
                startPoint = e.MousePoint;
                e.Handled = true;
            }
        }

        public override void OnModifierMouseUp(ModifierMouseArgs e)
        {
            if (!(startPoint is Point start))
            {
                return;
            }
            startPoint = null;
            var end = e.MousePoint;
            if (Math.Abs(end.X - start.X) < MinDragSensitivity)
            {
                return;
            }
            e.Handled = true;
            Zoom(XAxis, start.X, end.X);
            if (Math.Abs(end.Y - start.Y) >= MinDragSensitivity)
            {
                foreach (var yAxis in YAxes)
                {
                    Zoom(yAxis, start.Y, end.Y);
                }
            }
        }

        private static void Zoom(IAxis axis, double from, double to)
        {
            if (axis?.VisibleRange == null)
            {
                return;
            }
            var calc = (LinearCoordinateCalculator)axis.GetCurrentCoordinateCalculator();
            double a = calc.GetDataValue(from);
            double b = calc.GetDataValue(to);
            axis.VisibleRange = new DoubleRange(Math.Min(a, b), Math.Max(a, b));
        }
    }
}
