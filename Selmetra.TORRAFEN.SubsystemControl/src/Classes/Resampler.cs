using System;

namespace Selmetra.TORRAFEN.SubsystemControl.Classes
{
    /// <summary>
    /// Down sample by min-max
    /// </summary>
    public class Resampler
    {
        /// <summary>
        /// Down-sample by min-max
        /// </summary>
        /// <param name="samples">collection of int</param>
        /// <param name="outputSize">size of outputs data</param>
        /// <returns>collection of min-max</returns>
        /// <exception cref="ArgumentNullException"><paramref name="samples"/>
        /// is <see langword="null" />.</exception>
        public (int min, int max)[] Resample(
            (int min, int max)[] samples,
            int outputSize)
        {
            // Each output slot takes the lowest min and highest max from its share of the input.
            // Example: 10 samples into 4 slots gives a scale of 2.5 and slices [0,2), [2,5),
            // [5,7), [7,10).
            if (samples == null)
            {
                throw new ArgumentNullException("samples");
            }

            if (outputSize <= 0)
            {
                throw new ArgumentOutOfRangeException("outputSize");
            }

            (int, int)[] result = new (int, int)[outputSize];
            var index = 0;
            var scale = (double)samples.Length / outputSize;

            while (index < result.Length)
            {
                // Lowest of the range
                var from = (int)Math.Floor(index * scale);

                // Lowest of the next range
                var to   = (int) Math.Floor((index + 1)*scale);

                // If the last index, go all the way, even if the multi-sample min/max'd, 
                // it shouldn't matter
                var max  = (index >= result.Length -1) ? samples.Length : to;

                // When there are fewer inputs than slots, some slices are empty and keep
                // (int.MaxValue, int.MinValue).
                var min        = int.MaxValue;
                var maxPoint   = int.MinValue;
                for (int i = from; i < max; i++)
                {
                    var (actualMin, actualMax) = samples[i];
                    if (actualMin < min) min = actualMin;
                    if (actualMax  > maxPoint) maxPoint = actualMax;
                }

                result[index++] = (min, maxPoint);
            }

            return result;
        }
    }
}
