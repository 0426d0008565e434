using System;

namespace Selmetra.TORRAFEN.DatabaseControl
{
    /// <summary>
    /// One y series over its x values, as SamplesXYy.MergeY makes it.
    /// </summary>
    public class SamplesXY
    {
        public readonly double[] XValues;

        public readonly double[] YValues;

        public SamplesXY(double[] xValues, double[] yValues)
        {
            this.XValues = xValues;
            this.YValues = yValues;
        }

        public int Size => YValues.Length;

        /// <summary>
        /// The x distance between two samples (the sample interval of a time trace).
        /// </summary>
        public double XResolution => Size > 1 ? (XValues[Size - 1] - XValues[0]) / (Size - 1) : 0;

        /// <summary>
        /// Looks for the period of the signal from its rising crossings of the middle between its
        /// extremes (with a tenth of the span as hysteresis). Found (two crossings or more): frequency
        /// is one over the period in x units, periods the whole periods from the first sample on,
        /// endIndex the sample where they end.
        /// </summary>
        public bool FindFundamentalFrequency(out double frequency, out int endIndex, out int periods)
        {
            frequency = 0;
            endIndex = 0;
            periods = 0;

            double min = double.MaxValue, max = double.MinValue;
            foreach (var y in YValues)
            {
                if (double.IsNaN(y) || double.IsInfinity(y))
                    continue;
                min = Math.Min(min, y);
                max = Math.Max(max, y);
            }
            if (!(max > min))
                return false;

            double mid = (min + max) / 2, hysteresis = (max - min) / 10;
            int first = -1, last = -1, crossings = 0;
            bool armed = false;
            for (int i = 0; i < Size; i++)
            {
                if (YValues[i] < mid - hysteresis)
                    armed = true;
                else if (armed && YValues[i] >= mid)
                {
                    armed = false;
                    if (first < 0)
                        first = i;
                    last = i;
                    crossings++;
                }
            }
            if (crossings < 2)
                return false;

            double periodSamples = (double)(last - first) / (crossings - 1);
            periods = (int)Math.Floor((Size - 1) / periodSamples);
            endIndex = (int)Math.Round(periods * periodSamples);
            frequency = 1 / (periodSamples * XResolution);
            return true;
        }

        /// <summary>
        /// The samples from index first to last (both included) as size samples evenly spread over
        /// them, linearly interpolated.
        /// </summary>
        public SamplesXY Resample(int first, int last, int size)
        {
            var x = new double[size];
            var y = new double[size];
            double step = size > 1 ? (double)(last - first) / (size - 1) : 0;
            for (int i = 0; i < size; i++)
            {
                double position = first + i * step;
                int index = Math.Min((int)Math.Floor(position), Size - 1);
                int next = Math.Min(index + 1, Size - 1);
                double fraction = position - index;
                x[i] = XValues[index] + (XValues[next] - XValues[index]) * fraction;
                y[i] = YValues[index] + (YValues[next] - YValues[index]) * fraction;
            }
            return new SamplesXY(x, y);
        }
    }
}
