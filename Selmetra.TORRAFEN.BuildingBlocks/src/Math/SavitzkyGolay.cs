using System.Collections.Generic;
using Selmetra.TORRAFEN.BuildingBlocks.Assertion;

namespace Selmetra.TORRAFEN.BuildingBlocks.Math
{
    /// <summary>
    /// The Savitzky-Golay-smoothing (or filtering) technique used to smooth out a signal response data set.
    /// </summary>
    public class SavitzkyGolay : ICalculate<double>
    {
        #region Calculation parameters

        /// <summary>
        /// Z-Offset, Upper Range, Eigth order
        /// </summary>
        public static readonly double[] Coefficients20Left20Right8ThOrder =
        {
            0.020,
            -0.026,
            -0.021,
            0.000,
            0.018,
            0.026,
            0.022,
            0.009,
            -0.008,
            -0.024,
            -0.034,
            -0.035,
            -0.027,
            -0.010,
            0.016,
            0.045,
            0.076,
            0.105,
            0.129,
            0.144,
            0.149,
            0.144,
            0.129,
            0.105,
            0.076,
            0.045,
            0.016,
            -0.010,
            -0.027,
            -0.035,
            -0.034,
            -0.024,
            -0.008,
            0.009,
            0.022,
            0.026,
            0.018,
            0.000,
            -0.021,
            -0.026,
            0.020
        };
        #endregion

        /// <summary>
        /// Holds the last coefficents.Length inputs, oldest first, and starts as zeros.
        /// </summary>
        private readonly List<double> originalYvalues;
        private readonly double[] coefficents;
        private readonly int numberValuesLeft;
        private readonly int numberValuesRight;
        private readonly int actualIndex;

        /// <summary>
        /// Initializes a new instance of the <see cref="SavitzkyGolay"/> class.
        /// </summary>
        /// <param name="coefficents">Coefficients</param>
        /// <param name="numberValuesLeft">Number left values -> bevor the actual ones</param>
        /// <param name="numberValuesRight">Number right values -> after actual ones</param>
        /// <param name="actualIndex">Index to the actual value</param>
        public SavitzkyGolay(double[] coefficents, int numberValuesLeft, int numberValuesRight, int actualIndex)
        {
            Assert.NotNull(coefficents, null);
            Assert.IsPositive(coefficents.Length, null);
            Assert.IsPositiveOrZero(numberValuesLeft, null);
            Assert.IsPositiveOrZero(numberValuesRight, null);
            Assert.IsPositiveOrZero(actualIndex, null);
            // These two checks keep every index of the weighted sum within the coefficients.
            Assert.IsTrue(numberValuesLeft <= actualIndex, null);
            Assert.IsTrue(numberValuesRight < (coefficents.Length - actualIndex), null);

            this.coefficents = coefficents;
            this.numberValuesLeft = numberValuesLeft;
            this.numberValuesRight = numberValuesRight;
            this.actualIndex = actualIndex;

            this.originalYvalues = new List<double>();
            for (int i = 0; i < coefficents.Length; i++)
            {
                this.originalYvalues.Add(0);
            }
        }

        /// <summary>
        /// gets or sets the value
        /// </summary>
        /// <value>Value</value>
        public double Value { get; private set; }

        /// <summary>
        /// Smoothes a data set
        /// </summary>
        /// <param name="newValue">newValue</param>
        /// <returns>Smoothed data set with same data type as input data set</returns>
        public double Calculate(double newValue)
        {
            // The list always keeps its length: the oldest value is dropped and the new one
            // appended.
            if (this.originalYvalues.Count > 0)
            {
                this.originalYvalues.RemoveAt(0);
            }

            this.originalYvalues.Add(newValue);
            this.Value = 0;

            // Weighted sum over positions actualIndex-numberValuesLeft to
            // actualIndex+numberValuesRight. The result belongs to the input at actualIndex, which
            // arrived coefficents.Length-1-actualIndex calls ago.
            for (int index = this.actualIndex - this.numberValuesLeft; index <= this.actualIndex + this.numberValuesRight; index++)
            {
                // Until enough values have arrived, the zeros the list started with take part in
                // the sum.
                if (index < this.coefficents.Length && index < this.originalYvalues.Count)
                {
                    this.Value = this.Value + (this.coefficents[index] * this.originalYvalues[index]);
                }
            }

            return this.Value;
        }

        public void Reset()
        {
        }
    }
}
