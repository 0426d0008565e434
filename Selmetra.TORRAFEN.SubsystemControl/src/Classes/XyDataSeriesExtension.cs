/*
 * Extension methods that read a chart series' Y values over an X window. The indices are found by
 * nearest match to the window's two ends, and the range method scans those values for their
 * minimum and maximum.
 */
using System.Collections.Generic;
using Selmetra.TORRAFEN.Common;
using SciChart.Charting.Model.DataSeries;
using SciChart.Data.Model;

namespace Selmetra.TORRAFEN.SubsystemControl.Classes
{
    public static class XyDataSeriesExtension
    {
        public static IEnumerable<double> GetYValues(this XyDataSeries<double, double> series, DoubleRange xRange)
        {
            var iMin = series.FindIndex(xRange.Min, SciChart.Charting.Common.Extensions.SearchMode.Nearest);
            var iMax = series.FindIndex(xRange.Max, SciChart.Charting.Common.Extensions.SearchMode.Nearest);

            for (var i = iMin; i <= iMax; i++)
            {
                yield return series.YValues[i];
            }
        }

        public static DoubleRange GetYRange(this XyDataSeries<double, double> series, DoubleRange xRange)
        {
            // Starts at NaN so the first value fills both ends; an empty window returns NaN, NaN.
            var range = new DoubleRange(double.NaN, double.NaN);

            foreach (var value in GetYValues(series, xRange))
            {
                if (double.IsNaN(range.Min) || value < range.Min)
                    range.Min = value;
                if (double.IsNaN(range.Max) || value > range.Max)
                    range.Max = value;
            }

            return range;
        }
    }
}
