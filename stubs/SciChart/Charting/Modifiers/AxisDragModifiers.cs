// Stand-in for the SciChart charting library (SciChart.Charting.ChartModifiers), written for TORRAFEN.
using System.Windows;
using SciChart.Charting.Visuals.Axes;
using SciChart.Core.Utility.Mouse;

namespace SciChart.Charting.ChartModifiers
{
    /// <summary>What dragging on an axis does.</summary>
    public enum AxisDragModes
    {
        Scale,
        Pan,
    }

    /// <summary>
    /// Drags one axis with the left mouse button: a press on the axis starts the drag, moves pan
    /// the axis's visible range (in Pan mode) and the release ends it.
    /// </summary>
    public abstract class AxisDragModifierBase : ChartModifierBase
    {
        private Point? lastPoint;

        /// <summary>Id of the axis to drag.</summary>
        public string AxisId { get; set; } = AxisBase.DefaultAxisId;

        public AxisDragModes DragMode { get; set; } = AxisDragModes.Scale;

        /// <summary>Thinner axes count as this many pixels wide when hit-tested.</summary>
        public double MinTouchArea { get; set; } = 30;

        /// <summary>The axis this modifier drags; null when the chart has none with AxisId.</summary>
        protected abstract IAxis GetCurrentAxis();

        public override void OnModifierMouseDown(ModifierMouseArgs e)
        {
            var axis = GetCurrentAxis();
            if (axis == null || (e.MouseButtons & MouseButtons.Left) == 0)
            {
                return;
            }
            var bounds = axis.GetBoundsRelativeTo(RootGrid);
            if (axis.IsHorizontalAxis && bounds.Height < MinTouchArea)
            {
                bounds.Y -= (MinTouchArea - bounds.Height) / 2.0;
                bounds.Height = MinTouchArea;
            }
            if (!axis.IsHorizontalAxis && bounds.Width < MinTouchArea)
            {
                bounds.X -= (MinTouchArea - bounds.Width) / 2.0;
                bounds.Width = MinTouchArea;
            }
            if (bounds.Contains(e.MousePoint))
            {
                lastPoint = e.MousePoint;
                e.Handled = true;
            }
        }

        public override void OnModifierMouseMove(ModifierMouseArgs e)
        {
            var axis = GetCurrentAxis();
            if (!lastPoint.HasValue || axis == null)
            {
                return;
            }
            if (DragMode == AxisDragModes.Pan)
            {
                // The content follows the pointer.
                double pixels = axis.IsHorizontalAxis
                    ? e.MousePoint.X - lastPoint.Value.X
                    : lastPoint.Value.Y - e.MousePoint.Y;
                axis.Scroll(pixels, ClipMode.None);
            }
            lastPoint = e.MousePoint;
            e.Handled = true;
        }

        public override void OnModifierMouseUp(ModifierMouseArgs e)
        {
            if (lastPoint.HasValue)
            {
                e.Handled = true;
            }
            lastPoint = null;
        }
    }

    /// <summary>Drags the x axis.</summary>
    public class XAxisDragModifier : AxisDragModifierBase
    {
        protected override IAxis GetCurrentAxis() => XAxis;
    }

    /// <summary>Drags the y axis whose id is AxisId.</summary>
    public class YAxisDragModifier : AxisDragModifierBase
    {
        protected override IAxis GetCurrentAxis() => GetYAxis(AxisId);
    }
}
