using System;
using System.Collections;
using System.Linq;
using System.Windows.Media;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals.Annotations;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.RenderableSeries;

namespace Selmetra.TORRAFEN.UserInterface.Components.Annotations
{
    /// <summary>
    /// One of the two measuring cursors of the analyse chart: a vertical line the user drags along
    /// X, or moves to the edges of the visible range or to the minimum or maximum of the selected
    /// series. After every move the cursor block is refreshed.
    /// </summary>
    public class VerticalCursorAnnotation : VerticalLineAnnotation
    {
        private readonly IAxis xAxis;
        private readonly AxisCollection yAxes;
        private readonly Action refresh;
        private readonly Func<IRenderableSeries> getSelectedSeries;

        private VerticalCursorAnnotation(Side side, IAxis xAxis, AxisCollection yAxes, Action refresh, Func<IRenderableSeries> getSelectedSeries)
        {
            Side = side;
            this.xAxis = xAxis;
            this.yAxes = yAxes;
            this.refresh = refresh;
            this.getSelectedSeries = getSelectedSeries;

            Stroke = new SolidColorBrush(side == Side.Left ? Colors.Red : Colors.Blue);
            IsEditable = true;
            X1 = 0.0;
            DragEnded += (s, e) => refresh?.Invoke();
        }

        /// <summary>The left cursor is cursor 1, the right one cursor 2.</summary>
        public Side Side { get; }

        public double XDouble => X1 == null ? 0.0 : Convert.ToDouble(X1);

        public static VerticalCursorAnnotation Create(Side side, IAxis xAxis, AxisCollection yAxes, Action refresh, Func<IRenderableSeries> getSelectedSeries)
        {
            return new VerticalCursorAnnotation(side, xAxis, yAxes, refresh, getSelectedSeries);
        }

        public void MoveToTheLeft()
        {
            MoveTo(Convert.ToDouble(xAxis.VisibleRange.Min));
        }

        public void MoveToTheRight()
        {
            MoveTo(Convert.ToDouble(xAxis.VisibleRange.Max));
        }

        public void MoveToTheMax()
        {
            MoveToExtreme(true);
        }

        public void MoveToTheMin()
        {
            MoveToExtreme(false);
        }

        /// <summary>
        /// Looks in the visible X range of the selected series for its largest (or smallest) value;
        /// for a band the upper edge (Y1) counts for the maximum and the lower edge (Y) for the
        /// minimum. Nothing moves when no series is selected or no sample is visible.
        /// </summary>
        private void MoveToExtreme(bool max)
        {
            var dataSeries = getSelectedSeries?.Invoke()?.DataSeries;
            if (dataSeries == null)
                return;

            IList xValues = dataSeries.XValues;
            IList yValues = max && dataSeries is IXyyDataSeries band ? band.Y1Values : dataSeries.YValues;
            double xMin = Convert.ToDouble(xAxis.VisibleRange.Min);
            double xMax = Convert.ToDouble(xAxis.VisibleRange.Max);

            double? bestX = null;
            double bestY = 0;
            for (int i = 0; i < xValues.Count && i < yValues.Count; i++)
            {
                double x = Convert.ToDouble(xValues[i]);
                double y = Convert.ToDouble(yValues[i]);
                if (x < xMin || x > xMax || double.IsNaN(y))
                    continue;
                if (bestX == null || (max ? y > bestY : y < bestY))
                {
                    bestX = x;
                    bestY = y;
                }
            }

            if (bestX.HasValue)
                MoveTo(bestX.Value);
        }

        private void MoveTo(double x)
        {
            // The line is drawn against a Y axis of the chart, the first one there is.
            var yAxis = yAxes?.FirstOrDefault();
            if (yAxis != null)
                YAxisId = yAxis.Id;
            X1 = x;
            refresh?.Invoke();
        }
    }
}
