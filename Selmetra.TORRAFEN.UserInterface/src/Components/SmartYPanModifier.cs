/*
 * Pans one chart Y axis by dragging the mouse over it. A press inside the axis, whose hit area is
 * widened to MinTouchArea, stores the start point. Each later move of at least YStep pixels
 * scrolls the axis by the vertical distance, with chart updates suspended, and then moves the
 * start point. Release clears the start point. isMouseDragActive is set while scrolling and is
 * read and cleared by PopIsMouseDragActive, so a caller can tell whether a press turned into a
 * drag.
 */
using SciChart.Charting;
using SciChart.Charting.ChartModifiers;
using SciChart.Core.Utility.Mouse;
using System;
using System.Windows;

namespace Selmetra.TORRAFEN.UserInterface.Components
{
    public class SmartYPanModifier : YAxisDragModifier
    {
        public int YStep = 5;

        public SmartYPanModifier(SciWaveform waveform)
        {
            AxisId = waveform.YAxisOwned.Id;
            DragMode = AxisDragModes.Pan;
            // Falls back to 10 divisions when the waveform defines none.
            NumDivisions = waveform.Waveform.YDivisions ?? 10;
            // Lets this modifier still get mouse events that other modifiers already marked
            // handled.
            ReceiveHandledEvents = true;
        }


        public int NumDivisions { get; }

        private bool IsCursorInsideMyAxis(Point mousePoint)
        {
            foreach (var yAxis in YAxes)
            {
                if (yAxis.Id == AxisId)
                {
                    var bounds = yAxis.GetBoundsRelativeTo(RootGrid);

                    if (yAxis.IsHorizontalAxis && bounds.Height < MinTouchArea)
                    {
                        bounds.Y -= (MinTouchArea - bounds.Height) / 2.0;
                        bounds.Height = MinTouchArea;
                    }

                    if (!yAxis.IsHorizontalAxis && bounds.Width < MinTouchArea)
                    {
                        // Widens a thin vertical axis evenly on both sides. For example, width 20
                        // with MinTouchArea 30 shifts X left by 5 and sets the width to 30.
                        bounds.X -= (MinTouchArea - bounds.Width) / 2.0;
                        bounds.Width = MinTouchArea;
                    }

                    if (bounds.Contains(mousePoint))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        private Point? lastPoint;
        private volatile bool isMouseDragActive = false;
        public override void OnModifierMouseDown(ModifierMouseArgs e)
        {
            base.OnModifierMouseDown(e);

            if (!IsCursorInsideMyAxis(e.MousePoint))
            {
                return;
            }

            var yAxis = GetYAxis(AxisId);

            if (yAxis == null)
            {
                return;
            }

            e.Handled = true;

            lastPoint = e.MousePoint;

            var totalSize = yAxis.Height;
            var axisSize = (double)yAxis.VisibleRange.Diff;
            var division = axisSize / NumDivisions;
            var oneTenth = division / 10.0;

            var calc = yAxis.GetCurrentCoordinateCalculator();
            var middeOfRange = ((double)yAxis.VisibleRange.Min + (double)yAxis.VisibleRange.Max) / 2;

            var pixel = (int)calc.GetCoordinate(middeOfRange);
            var zero = (int)calc.GetCoordinate(0);

            var mid = (int)e.MousePoint.Y;

            var absZeroToMidDistance = Math.Abs(zero - mid);
            var absCenterToMidDistance = Math.Abs(pixel - mid);

            // Each press resets the pixel threshold that OnModifierMouseMove uses to 2.
            YStep = 2;
        }

        public override void OnModifierMouseUp(ModifierMouseArgs e)
        {
            base.OnModifierMouseUp(e);

            lastPoint = null;
            isMouseDragActive = false;
        }

        /// <summary>
        /// Reads the drag flag and clears it, so each drag is reported once.
        /// </summary>
        public bool PopIsMouseDragActive()
        {
            var result = isMouseDragActive;
            isMouseDragActive = false;
            return result;
        }

        public override void OnModifierMouseMove(ModifierMouseArgs e)
        {

            // Moves are ignored unless a press inside the axis stored a start point.
            if (!lastPoint.HasValue)
            {
                return;
            }

            if (!IsCursorInsideMyAxis(e.MousePoint))
            {
                return;
            }

            var yAxis = GetYAxis(AxisId);

            if (yAxis == null)
            {
                return;
            }

            var currentPoint = e.MousePoint;

            // This is positive when the mouse moves up, because screen Y grows downward.
            var distance = lastPoint.Value.Y - currentPoint.Y;

            // Small moves leave lastPoint unchanged, so they add up until the threshold is passed.
            if (Math.Abs(distance) < YStep)
            {
                return;
            }

            e.Handled = true;

            using (ParentSurface.SuspendUpdates())
            {
                isMouseDragActive = true;

                yAxis.Scroll(distance, ClipMode.None);
            }

            // The next distance is measured from the point where this scroll was applied.
            lastPoint = currentPoint;
        }
    }
}
