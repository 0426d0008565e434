/*
 * Draws a translucent box over a span of samples on a time-domain series and reports that span
 * through the SelectionChangedHandler as the samples, the first and last index, and the y unit.
 * SetWaveform attaches the series and places a fresh span when needed; after a drag, the box edges
 * are mapped back to sample indices. Fit clamps the indices, snaps the box edges to those samples'
 * X values and calls the handler. A double click zooms to the box, and a second one restores the
 * earlier view.
 */
using Selmetra.TORRAFEN.Common;
using Selmetra.TORRAFEN.DatabaseControl;
using Selmetra.TORRAFEN.Logger;
using SciChart.Charting.Visuals.Annotations;
using SciChart.Data.Model;
using System;
using System.Windows;
using System.Windows.Input;

namespace Selmetra.TORRAFEN.UserInterface.Components
{
    public class FftTimeDomain : BoxAnnotation
    {
        private readonly SelectionChangedHandler selectionChangedHandler;
        private FftTimeDomainSeries series;
        private DoubleRange mouseDoubleClickZoomOutRange;
        private Position pos;
        private readonly ILogger log = Logger.Log.ForContext<FftTimeDomain>();

        public delegate void SelectionChangedHandler(SamplesXY samples, int x1, int x2, SelmetraUnit unit);

        public FftTimeDomain(SelectionChangedHandler selectionChangedHandler)
        {
            this.selectionChangedHandler = selectionChangedHandler;

            Name = nameof(FftTimeDomain);
            Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(80, 255, 194, 14));
            BorderThickness = new Thickness(0);
            CoordinateMode = AnnotationCoordinateMode.RelativeY;
            IsEditable = false;
            X1 = 0.0;
            X2 = 0.0;
            Y1 = 0.0;
            Y2 = 0.0;

            DragEnded += OnDragEnded;
            MouseDoubleClick += OnMouseDoubleClick;
        }

        private void OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A saved range means the view is currently zoomed to the box, so this click restores
            // that range and forgets it.
            if (mouseDoubleClickZoomOutRange != null)
            {
                series.SetVisibleRange(mouseDoubleClickZoomOutRange);
                mouseDoubleClickZoomOutRange = null;
                return;
            }

            // Saving the current visible x Range in order to "zoom out" this box with a double click.
            mouseDoubleClickZoomOutRange = series.GetVisibleRange();
            // Zooms to the box's X span, resized with a factor of 1.1.
            series.SetVisibleRange(new DoubleRange(pos.X1, pos.X2).Resize(1.1));
        }

        private void OnDragEnded(object sender, EventArgs e)
        {
            // The box was dragged freely, so its X edges are turned back into sample indices
            // before Fit snaps to them.
            pos.Index1 = series.FindIndex(X1);
            pos.Index2 = series.FindIndex(X2);
            Fit();
        }

        private void Fit()
        {
            // With relative Y coordinates, Y1 and Y2 are fractions of the plot height, so 0.05 and
            // 0.95 keep a 5% margin at the top and bottom.
            Y1 = 0.05;
            Y2 = 0.95;

            if(pos.Index1 < 0)
                pos.Index1 = 0;

            // An out-of-range end index, e.g. 612 on a 600-sample wave, is cut to the last sample,
            // 599.
            if(pos.Index2 < 0 || pos.Index2 >= series.Wave.SamplesXy.Size)
                pos.Index2 = series.Wave.SamplesXy.Size - 1;

            if (pos == null)
                pos = new Position();

            pos.X1 = series.GetX(pos.Index1);
            pos.X2 = series.GetX(pos.Index2);
            X1 = pos.X1;
            X2 = pos.X2;

            // The handler is optional; it receives the inclusive index span together with the
            // waveform's y unit.
            selectionChangedHandler?.Invoke(series.Wave.SamplesXy, pos.Index1, pos.Index2, series.Wave.Waveform.YUnitOrNone());
        }

        public void Hide()
        {
            // Clearing pos makes the next SetWaveform place a new span instead of keeping the old
            // one.
            series = null;
            pos = null;
            base.Hide();
        }
        
        public void SetWaveform(FftTimeDomainSeries timeSeries, string yAxisId, int boxSize, bool reset)
        {
            series = timeSeries ?? throw new ArgumentNullException(nameof(timeSeries));
            YAxisId = yAxisId;

            // The previous span is kept across waveforms unless there is none, it no longer fits
            // the new series, or reset is set.
            if (pos == null || pos.Index1 < 0 || pos.Index2 > series.MaxIndex || reset)
            {
                var visibleRange = series.GetVisibleRange();
                var pos1 = series.FindIndex(visibleRange.Min);
                var pos2 = series.FindIndex(visibleRange.Max);
                // With a positive boxSize, the span starts at the first visible sample and reaches
                // boxSize indices further, e.g. 100 and 512 give 100 to 612; otherwise it covers
                // the whole visible range.
                var pos3 = pos1 + boxSize;
                if (boxSize > 0)
                    pos = new Position
                    {
                        Index1 = pos1,
                        Index2 = pos3
                    };
                else
                    pos = new Position
                    {
                        Index1 = pos1,
                        Index2 = pos2
                    };
            }

            Fit();

            Refresh();
        }

        private class Position
        {
            public int Index1;
            public int Index2;
            public double X1;
            public double X2;

            public double XSize => X2 - X1 + 1.0;

            /// <summary>
            /// Both ends are counted, so indices 100 to 612 span 513 samples.
            /// </summary>
            public int IndexSize => Index2 - Index1 + 1;
        }
    }
}
