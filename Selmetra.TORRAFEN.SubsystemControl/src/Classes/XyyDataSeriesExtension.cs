/*
 * Extension methods for a series with two Y columns, Y and Y1. They select the samples from the
 * index nearest the window's start to the index nearest its end, both included. The value methods
 * yield lazily, and the range methods start from a NaN range and pass the same index span to
 * DoubleRange.Add.
 */
using System.Collections.Generic;
using Selmetra.TORRAFEN.Common;
using SciChart.Charting.Model.DataSeries;
using SciChart.Data.Model;

namespace Selmetra.TORRAFEN.SubsystemControl.Classes
{
    public static class XyyDataSeriesExtension
    {
        public static IEnumerable<double> GetYValues(this XyyDataSeries<double, double> series, DoubleRange xRange)
        {
            var iMin = series.FindIndex(xRange.Min, SciChart.Charting.Common.Extensions.SearchMode.Nearest);
            var iMax = series.FindIndex(xRange.Max, SciChart.Charting.Common.Extensions.SearchMode.Nearest);

            // If iMin is greater than iMax, as for a window given in reverse, nothing is yielded.
            for (var i = iMin; i <= iMax; i++)
            {
                yield return series.YValues[i];
            }
        }

        public static IEnumerable<double> GetY1Values(this XyyDataSeries<double, double> series, DoubleRange xRange)
        {
            var iMin = series.FindIndex(xRange.Min, SciChart.Charting.Common.Extensions.SearchMode.Nearest);
            var iMax = series.FindIndex(xRange.Max, SciChart.Charting.Common.Extensions.SearchMode.Nearest);

            for (var i = iMin; i <= iMax; i++)
            {
                yield return series.Y1Values[i];
            }
        }

        public static DoubleRange GetYRange(this XyyDataSeries<double, double> series, DoubleRange xRange)
        {
            var iMin = series.FindIndex(xRange.Min, SciChart.Charting.Common.Extensions.SearchMode.Nearest);
            var iMax = series.FindIndex(xRange.Max, SciChart.Charting.Common.Extensions.SearchMode.Nearest);

            // The count includes both ends: iMin 3 and iMax 7 give start 3 and count 5.
            return new DoubleRange(double.NaN, double.NaN).Add(series.YValues, iMin, iMax - iMin + 1);
        }

        public static DoubleRange GetY1Range(this XyyDataSeries<double, double> series, DoubleRange xRange)
        {
            var iMin = series.FindIndex(xRange.Min, SciChart.Charting.Common.Extensions.SearchMode.Nearest);
            var iMax = series.FindIndex(xRange.Max, SciChart.Charting.Common.Extensions.SearchMode.Nearest);

            return new DoubleRange(double.NaN, double.NaN).Add(series.Y1Values, iMin, iMax - iMin + 1);
        }
    }
}
