/*
 * Pairs a waveform with the chart series that draws it and gives index-based access to that
 * series: nearest-point lookup, the X value at an index, the last valid index, and reading or
 * setting the visible X range of the series' axis.
 */
using System;
using SciChart.Charting.Common.Extensions;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Data.Model;

namespace Selmetra.TORRAFEN.UserInterface.Components
{
    public class FftTimeDomainSeries
    {
        public readonly SciWaveform Wave;
        public readonly IRenderableSeries RenderableSeries;

        public FftTimeDomainSeries(SciWaveform wave, IRenderableSeries renderableSeries)
        {
            Wave = wave;
            RenderableSeries = renderableSeries;
        }

        public int FindIndex(IComparable x)
        {
            // Nearest-match search; a negative result is clamped to 0, so callers never receive a
            // negative index.
            int index = RenderableSeries.DataSeries.FindIndex(x, SearchMode.Nearest);

            if (index < 0)
            {
                return 0;
            }

            return index;
        }

        public double GetX(int index)
        {
            // The cast assumes the series stores double X values.
            return (double)RenderableSeries.DataSeries.XValues[index];
        }

        public int MaxIndex
        {
            get
            {
                // Yields -1 when the series holds no points.
                return RenderableSeries.DataSeries.XValues.Count - 1;
            }
        }

        public void SetVisibleRange(DoubleRange range)
        {
            ((IAxisParams)RenderableSeries.XAxis).VisibleRange = range;
        }

        public DoubleRange GetVisibleRange()
        {
            return ((IAxisParams)RenderableSeries.XAxis).VisibleRange.AsDoubleRange();
        }
    }
}
