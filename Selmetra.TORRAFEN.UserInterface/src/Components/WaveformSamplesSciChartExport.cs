using Selmetra.TORRAFEN.DatabaseControl;
using SciChart.Charting.Model.DataSeries;

namespace Selmetra.TORRAFEN.UserInterface.Components
{
    /// <summary>
    /// Turns a waveform's samples into chart data series: one value per sample gives a line
    /// (XyDataSeries); two or more give a band of the first two values (XyyDataSeries, Y the
    /// first, Y1 the second), and a third value (the average of min/max/avg traces) a second line.
    /// </summary>
    public static class WaveformSamplesSciChartExport
    {
        public static void CreateSciChartDataSeries(SamplesXYy samples, out IDataSeries dataSeries1, out IDataSeries dataSeries2)
        {
            dataSeries2 = null;

            if (samples.YSeriesCount < 2)
            {
                var line = new XyDataSeries<double, double>();
                line.Append(samples.XValues, samples.YValues[0]);
                dataSeries1 = line;
                return;
            }

            var band = new XyyDataSeries<double, double>();
            band.Append(samples.XValues, samples.YValues[0], samples.YValues[1]);
            dataSeries1 = band;

            if (samples.YSeriesCount > 2)
            {
                var average = new XyDataSeries<double, double>();
                average.Append(samples.XValues, samples.YValues[2]);
                dataSeries2 = average;
            }
        }
    }
}
