using System;
using System.Numerics;

namespace Selmetra.TORRAFEN.BuildingBlocks.FFT
{
    /// <summary>
    /// Base of the FFT calculators: holds the transform size (a power of two) and its depth, log2(size),
    /// makes the twiddle coefficients and lets the concrete calculator run the stages.
    /// </summary>
    public abstract class AbstractFFTCalculator
    {
        protected readonly long size;
        protected readonly int depth;
        private readonly Complex[] coefficients;

        protected AbstractFFTCalculator(long size)
        {
            this.size = size;
            while ((1L << depth) < size)
                depth++;
            coefficients = new Complex[size];
            for (long k = 0; k < size; k++)
                coefficients[k] = Complex.FromPolarCoordinates(1.0, -2.0 * System.Math.PI * k / size);
        }

        /// <summary>
        /// The discrete Fourier transform of size samples.
        /// </summary>
        public Complex[] Calculate(Complex[] samples)
        {
            var result = new Complex[size];
            AbstractFFT(samples, result, coefficients);
            return result;
        }

        protected abstract void AbstractFFT(Complex[] from, Complex[] to, Complex[] coefficient);

        /// <summary>
        /// One stage (depthIndex, from 1 to depth) of the transform for the outputs fromLimit to toLimit - 1,
        /// the same butterflies as the stages of FFTCalculator.
        /// </summary>
        protected void FFTWorker(Complex[] from, Complex[] to, Complex[] coefficient, int depthIndex, long fromLimit, long toLimit)
        {
            var deltaX = 1L << depthIndex;
            var stride = 1L << (depth - depthIndex);
            var mask = stride - 1;
            var index1 = size - 1;

            for (var j = fromLimit; j < toLimit; j++)
            {
                var binOrder = j >> (depth - depthIndex);
                var layer = j & mask;
                var sign = binOrder < deltaX >> 1 ? 1 : -1;
                if (sign < 0)
                    binOrder -= deltaX >> 1;

                var evenPart = from[layer | (binOrder << (depth - depthIndex + 1))];
                var oddPart = from[layer | (binOrder << (depth - depthIndex + 1)) | stride];
                var coef = coefficient[(binOrder << (depth - depthIndex)) & index1];

                to[j] = evenPart + sign * coef * oddPart;
            }
        }
    }
}
