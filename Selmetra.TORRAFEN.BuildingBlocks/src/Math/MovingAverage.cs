using System;
using Selmetra.TORRAFEN.BuildingBlocks.Assertion;

namespace Selmetra.TORRAFEN.BuildingBlocks.Math
{
    /// <summary>
    /// Calculates the moving average
    /// </summary>
    public class MovingAverage : ICalculate<double>
    {
        private int index;
        private int count;
        private readonly int windowSize;
        private double sum;
        private double[] window;

        /// <summary>
        /// Initializes a new instance of the <see cref="MovingAverage"/> class.
        /// </summary>
        /// <param name="windowSize">Window size</param>
        public MovingAverage(int windowSize)
        {
            Assert.IsPositive(windowSize, null);

            this.window = new double[windowSize];
            this.windowSize = windowSize;
        }

        /// <summary>
        /// gets or sets the value
        /// </summary>
        /// <value>Value</value>
        public double Value { get; private set; }

        /// <summary>
        /// Calculates the moving average
        /// </summary>
        /// <param name="newValue">New value</param>
        /// <returns>Value</returns>
        public double Calculate(double newValue)
        {
            // Until the window has filled, the average is taken over the values seen so far.
            // Example with window 3: inputs 3 and 6 give 4.5.
            this.count = System.Math.Min(this.count + 1, this.windowSize);
            double remove = this.window[this.index];
            this.window[this.index] = newValue;
            this.sum += newValue;

            // Only once the window is full is the overwritten value taken out of the running sum.
            if (this.count == this.windowSize)
            {
                this.sum -= remove;
            }

            this.index = (this.index + 1) % this.windowSize;

            return (this.Value = this.sum / this.count);
        }

        /// <summary>
        /// Reset the moving average
        /// </summary>
        public void Reset()
        {
            this.index = 0;
            this.sum = 0.0;
            this.count = 0;
            this.window = new double[this.windowSize];
        }
    }
}
