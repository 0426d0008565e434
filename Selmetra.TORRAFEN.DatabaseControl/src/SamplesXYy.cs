/*
 * Turns a stored waveform's decompressed bytes into an evenly spaced X array and one Y array for
 * each value a sample carries, then serves views derived from that data. FromWaveform is the only
 * way to build an instance, since the constructor is private, and the arrays it fills are kept by
 * reference. HasYValues checks that the wanted series exist before use. MinMaxY scans every series
 * once and caches the result, and MergeY folds several series into one SamplesXY by averaging each
 * sample.
 */
using SciChart.Core.Extensions;
using SciChart.Data.Model;
using System;

namespace Selmetra.TORRAFEN.DatabaseControl
{
    public class SamplesXYy
    {
        public readonly double[] XValues;

        /// <summary>
        /// Indexed first by series, then by sample; when built by FromWaveform each inner array has
        /// the same length as XValues.
        /// </summary>
        public readonly double[][] YValues;

        public readonly TraceType TraceType;

        /// <summary>
        /// Throws ArgumentNullException when the waveform lacks a trace type, an X resolution or a
        /// sample count, and NotImplementedException when the trace type gives a value count other
        /// than 1, 2 or 3.
        /// </summary>
        public static SamplesXYy FromWaveform(SlimWaveform waveform, double xZero)
        {
            byte[] rawValues = waveform.GetDecompressedSamples();
            TraceType traceType = waveform.TraceTypeEnum() ?? throw new ArgumentNullException("TraceTypeEnum");
            double xStep = waveform.XResolution ?? throw new ArgumentNullException("XResolution");
            int valuesPerSample = traceType.NumberOfValuesPerSample();
            long numberOfSamples = waveform.NumberOfSamples ?? throw new ArgumentNullException("NumberOfSamples");
            double[] xValues = new double[numberOfSamples];
            // Each X is the previous one plus xStep, so xZero 0 and step 0.5 give 0, 0.5 and 1.0
            // for three samples, with any rounding building up along the array.
            double xValue = xZero;
            for (int i = 0; i < numberOfSamples; ++i)
            {
                xValues[i] = xValue;
                xValue += xStep;
            }
            double[][] yValues = new double[valuesPerSample][];
            for (int k = 0; k < valuesPerSample; ++k)
            {
                yValues[k] = new double[numberOfSamples];
            }
            // The bytes hold samples one after another, each as valuesPerSample consecutive 4-byte
            // floats read by BitConverter in the machine's byte order, so with two values per
            // sample, sample 1's second value starts at byte (1*2+1)*4 = 12.
            switch (valuesPerSample)
            {
                case 1:
                    {
                        int index = 0;
                        double[] v1s = yValues[0];
                        for (int i = 0; i < numberOfSamples; ++i)
                        {
                            v1s[i] = BitConverter.ToSingle(rawValues, index);
                            index += 4;
                        }
                        break;
                    }
                case 2:
                    {
                        int index = 0;
                        double[] v1s = yValues[0];
                        double[] v2s = yValues[1];
                        for (int i = 0; i < numberOfSamples; ++i)
                        {
                            v1s[i] = BitConverter.ToSingle(rawValues, index);
                            index += 4;
                            v2s[i] = BitConverter.ToSingle(rawValues, index);
                            index += 4;
                        }
                        break;
                    }
                case 3:
                    {
                        int index = 0;
                        double[] v1s = yValues[0];
                        double[] v2s = yValues[1];
                        double[] v3s = yValues[2];
                        for (int i = 0; i < numberOfSamples; ++i)
                        {
                            v1s[i] = BitConverter.ToSingle(rawValues, index);
                            index += 4;
                            v2s[i] = BitConverter.ToSingle(rawValues, index);
                            index += 4;
                            v3s[i] = BitConverter.ToSingle(rawValues, index);
                            index += 4;
                        }
                        break;
                    }
                default:
                    throw new NotImplementedException();
            }

            return new SamplesXYy(xValues, yValues, traceType);
        }

        private SamplesXYy(double[] xValues, double[][] yValues, TraceType traceType)
        {
            this.XValues = xValues;
            this.YValues = yValues;
            this.TraceType = traceType;
            // Taken from the X array, or 0 if it is null; the public setter lets callers change it
            // later without touching the arrays.
            this.NumberOfSamples = this.XValues?.Length ?? 0;
        }

        public long NumberOfSamples { get; set; }

        public int YSeriesCount
        {
            get
            {
                return this.YValues?.Length ?? 0;
            }
        }

        /// <summary>
        /// Both bounds are inclusive, and true needs a non-empty X array plus a non-null, non-empty
        /// Y array at every index in the range; if minYSeriesIndex exceeds maxYSeriesIndex the loop
        /// does not run and only the X check decides.
        /// </summary>
        public bool HasYValues(int minYSeriesIndex, int maxYSeriesIndex)
        {
            if (!ArrayHasValues(this.XValues))
            {
                return false;
            }
            for (int i = minYSeriesIndex; i <= maxYSeriesIndex; ++i)
            {
                if (this.YValues == null || i >= this.YValues.Length || !ArrayHasValues(this.YValues[i]))
                {
                    return false;
                }
            }
            return true;
        }

        private static bool ArrayHasValues(double[] array)
        {
            return array != null && array.Length > 0;
        }

        /// <summary>
        /// Filled on the first MinMaxY read and returned unchanged on every later read.
        /// </summary>
        private WaveformMinMax minMaxY;

        public WaveformMinMax MinMaxY
        {
            get
            {
                if (this.minMaxY == null)
                {
                    float minY = float.MaxValue;
                    float maxY = float.MinValue;
                    float minN = float.MaxValue;
                    float maxN = float.MinValue;
                    int minIndex = 0;
                    int maxIndex = 0;
                    int yCount = this.YSeriesCount;
                    for (int i = 0; i < yCount; ++i)
                    {
                        double[] yValues = this.YValues[i];
                        if (yValues != null)
                        {
                            for (int j = 0, n = yValues.Length; j < n; ++j)
                            {
                                double yValue = yValues[j];
                                // One NaN anywhere makes Min and Max NaN for good, because the
                                // later check on minY stops them from being updated again, while
                                // MinNumber and MaxNumber skip the NaN and keep tracking.
                                if (double.IsNaN(yValue))
                                {
                                    minY = float.NaN;
                                    maxY = float.NaN;
                                }
                                else
                                {
                                    float fValue = (float)yValue;
                                    if(fValue < minN)
                                    {
                                        // The index is the position within its own series, so with
                                        // several series it does not tell which series held the
                                        // extreme.
                                        minN = fValue; minIndex = j;
                                    }
                                    if(fValue > maxN)
                                    {
                                        maxN = fValue; maxIndex = j;
                                    }
                                    if (!float.IsNaN(minY))
                                    {
                                        if (fValue < minY)
                                        {
                                            minY = fValue;
                                        }
                                        if (fValue > maxY)
                                        {
                                            maxY = fValue;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // If no non-NaN value was seen, MinNumber stays float.MaxValue, MaxNumber
                    // stays float.MinValue and both indexes stay 0.
                    this.minMaxY = new WaveformMinMax(minY, maxY, minN, maxN, minIndex, maxIndex);
                }
                return this.minMaxY;
            }
        }

        public SamplesXY MergeY()
        {
            int yCount = this.YSeriesCount;
            int count = this.XValues.Length;
            // A single series is passed to SamplesXY as it is, with no averaging.
            if (yCount == 1)
            {
                return new SamplesXY(this.XValues, this.YValues[0]);
            }
            double min = double.NaN;
            double max = double.NaN;
            double[] yValues = new double[count];
            for (int j = 0; j < count; ++j)
            {
                double yAvgValue = 0;
                int avgCount = 0;
                // Averages only the values at this index that IsRealNumber accepts, so 1 and 3
                // give 2; an index where none is accepted, or where there are no series at all,
                // becomes NaN.
                for (int i = 0; i < yCount; ++i)
                {
                    double yValue = this.YValues[i][j];
                    if (yValue.IsRealNumber())
                    {
                        yAvgValue += yValue;
                        ++avgCount;
                        if (min.IsNaN() || yValue < min)
                        {
                            min = yValue;
                        }
                        if (max.IsNaN() || yValue > max)
                        {
                            max = yValue;
                        }
                    }
                }
                if (avgCount > 0)
                {
                    yAvgValue /= avgCount;
                }
                else
                {
                    yAvgValue = double.NaN;
                }
                yValues[j] = yAvgValue;
            }
            return new SamplesXY(this.XValues, yValues);
        }
    }
}
