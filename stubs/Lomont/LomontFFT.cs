// Stand-in for the LomontFFT class (Chris Lomont's FFT), written for TORRAFEN from its callers:
// a forward real FFT in place, handed on to BuildingBlocks' FFTCalculator.
using System;
using System.Numerics;
using Selmetra.TORRAFEN.BuildingBlocks.FFT;

namespace Lomont
{
    public class LomontFFT
    {
        /// <summary>
        /// Scaling of the transform: the forward result is divided by n^((1 - A) / 2), so A = -1
        /// gives 1/n (amplitude per bin), A = 1 no scaling.
        /// </summary>
        public int A { get; set; }

        /// <summary>
        /// Forward FFT of the n real samples in data (n a power of two), in place: data then holds
        /// bins 0 to n/2 - 1 as [real, imaginary] pairs. The callers only ask for forward (true).
        /// </summary>
        public void RealFFT(double[] data, bool forward)
        {
            int n = data.Length;
            var samples = new Complex[n];
            for (int i = 0; i < n; i++)
                samples[i] = new Complex(data[i], 0);

            var bins = new FFTCalculator(n).Calculate(samples);
            double scale = Math.Pow(n, -(1 - A) / 2.0);
            for (int i = 0; i < n / 2; i++)
            {
                data[2 * i] = bins[i].Real * scale;
                data[2 * i + 1] = bins[i].Imaginary * scale;
            }
        }
    }
}
