using System.Collections.Generic;
using System.Numerics;

namespace Selmetra.TORRAFEN.BuildingBlocks.FFT
{
    /// <summary>
    /// Collects samples and turns them into an amplitude spectrum: a transform over each buffer of bufferSize samples,
    /// averaged over the given number of buffers.
    /// </summary>
    public class FFTProcessor
    {
        private readonly int buffers;
        private readonly int bufferSize;
        private readonly List<float> samples = new List<float>();

        public FFTProcessor(int buffers, FFTProcessorBufferSize bufferSize)
        {
            this.buffers = buffers;
            this.bufferSize = (int)bufferSize;
        }

        public void Add(float sample)
        {
            samples.Add(sample);
        }

        /// <summary>
        /// Writes the amplitude of bin k + 1 into spectrum[k] (the constant part, bin 0, is left out), for as many bins
        /// as spectrum holds, up to bufferSize - 1. False while fewer samples than the buffers need were added.
        /// </summary>
        public bool GetFftData(double[] spectrum)
        {
            if (samples.Count < buffers * bufferSize)
                return false;

            var calculator = new FFTCalculator(bufferSize);
            var sum = new double[bufferSize];
            for (var b = 0; b < buffers; b++)
            {
                var input = new Complex[bufferSize];
                for (var i = 0; i < bufferSize; i++)
                    input[i] = samples[b * bufferSize + i];
                var output = calculator.Calculate(input);
                for (var k = 0; k < bufferSize; k++)
                    sum[k] += output[k].Magnitude * 2 / bufferSize;
            }

            for (var k = 0; k < spectrum.Length; k++)
                spectrum[k] = k + 1 < bufferSize ? sum[k + 1] / buffers : 0;
            return true;
        }
    }
}
