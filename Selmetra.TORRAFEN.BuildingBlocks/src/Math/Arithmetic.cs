using System;
using Selmetra.TORRAFEN.BuildingBlocks.Assertion;

namespace Selmetra.TORRAFEN.BuildingBlocks.Math
{
    public static class Arithmetic
    {
        /// <summary>
        /// Calculates the sum of all collection items.
        /// </summary>
        /// <param name="collectionOfValues">Collection of values</param>
        /// <returns>Sum</returns>
        public static double Sum(double[] collectionOfValues)
        {
            // An empty array gives a sum of 0.
            Assert.NotNull(collectionOfValues, null);
            double sum = 0.0;

            foreach (double value in collectionOfValues)
            {
                sum += value;
            }
            return sum;
        }

        /// <summary>
        /// Calculates the average of all collection items.
        /// </summary>
        /// <param name="collectionOfValues">Collection of values</param>
        /// <returns>Average</returns>
        public static double Average(double[] collectionOfValues)
        {
            Assert.NotNull(collectionOfValues, null);
            // Rejects an empty array, so the division below never divides by zero.
            Assert.IsPositive(collectionOfValues.Length, null);

            return Sum(collectionOfValues) / collectionOfValues.Length;
        }
    }
}
