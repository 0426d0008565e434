using System;
using Selmetra.TORRAFEN.BuildingBlocks.Assertion;

namespace Selmetra.TORRAFEN.BuildingBlocks.Math
{
    public static class Statistics
    {
        /// <summary>
        /// Calculates the standard deviation of a collection of values.
        /// </summary>
        /// <param name="collectionOfValues">Collection of values</param>
        /// <param name="average">Average</param>
        /// <returns>Standard deviation</returns>
        public static double StandardDeviation(double[] collectionOfValues, out double average)
        {
            Assert.NotNull(collectionOfValues, null);
            // Needs at least two values, because the sum is divided by n-1.
            Assert.IsGreater(collectionOfValues.Length, 1, null);
            average = Arithmetic.Average(collectionOfValues);
            double varianceSum = 0.0;

            foreach (double item in collectionOfValues)
            {
                varianceSum += System.Math.Pow(item - average, 2);
            }

            // Sample standard deviation. Example: values 2 and 4 give average 3, squared sum 2 and
            // sqrt(2/1) ≈ 1.414.
            return System.Math.Sqrt(varianceSum / (collectionOfValues.Length - 1));
        }

        /// <summary>
        /// Calculates the variation of a given collection of values.
        /// </summary>
        /// <param name="collectionOfValues">Collection of values</param>
        /// <returns>Variation</returns>
        public static double Variation(double[] collectionOfValues)
        {
            Assert.NotNull(collectionOfValues, null);
            Assert.IsGreater(collectionOfValues.Length, 1, null);
            double average;
            double standardDeviation = Statistics.StandardDeviation(collectionOfValues, out average);
            // The ratio is the standard deviation relative to the mean, so a zero mean is
            // rejected.
            Assert.NotZero(average, null);

            return standardDeviation / average;
        }
    }
}
