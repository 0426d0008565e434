// Stand-in for the SciChart charting library (SciChart.Charting.Numerics.CoordinateCalculators), written for TORRAFEN.
using System;

namespace SciChart.Charting.Numerics.CoordinateCalculators
{
    /// <summary>Converts between data values and pixel coordinates along an axis.</summary>
    public interface ICoordinateCalculator<T> where T : IComparable
    {
        /// <summary>Pixel length of the axis the calculator was made for.</summary>
        double ViewportSize { get; }

        double GetCoordinate(T dataValue);
    }

    /// <summary>
    /// Linear mapping of Min..Max onto 0..size pixels; a vertical axis is flipped so Max is at 0.
    /// A size of 0 (an axis never laid out) counts as 1.
    /// </summary>
    internal sealed class LinearCoordinateCalculator : ICoordinateCalculator<double>
    {
        private readonly double min;
        private readonly double max;
        private readonly bool flipped;

        public LinearCoordinateCalculator(double min, double max, double size, bool flipped)
        {
            this.min = min;
            this.max = max;
            this.flipped = flipped;
            ViewportSize = size > 0 && !double.IsNaN(size) ? size : 1;
        }

        public double ViewportSize { get; }

        public double GetCoordinate(double dataValue)
        {
            double diff = max - min;
            double fraction = diff == 0 ? 0 : (dataValue - min) / diff;
            return flipped ? (1 - fraction) * ViewportSize : fraction * ViewportSize;
        }

        public double GetDataValue(double pixelCoordinate)
        {
            double fraction = pixelCoordinate / ViewportSize;
            if (flipped)
            {
                fraction = 1 - fraction;
            }
            return min + fraction * (max - min);
        }
    }
}
