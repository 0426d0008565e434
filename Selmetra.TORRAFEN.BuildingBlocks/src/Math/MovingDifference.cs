using System;
using System.Collections;

namespace Selmetra.TORRAFEN.BuildingBlocks.Math
{
    /// <summary>
    /// Absolute difference between the newest value and the oldest value still kept in the window.
    /// </summary>
    public class MovingDifference : ICalculate<double>
    {
        private readonly int windowSize;
        private readonly Queue window;

        /// <summary>
        /// Initializes a new instance of the <see cref="MovingDifference"/> class.
        /// </summary>
        /// <param name="windowSize">Window size</param>
        public MovingDifference(int windowSize)
        {
            this.window = new Queue(windowSize);
            this.windowSize = windowSize;
        }

        /// <summary>
        /// gets or sets the value
        /// </summary>
        /// <value>Value</value>
        public double Value { get; private set; }

        /// <summary>
        /// Calculates the difference
        /// </summary>
        /// <param name="newValue">New value</param>
        /// <returns>Value</returns>
        public double Calculate(double newValue)
        {
            this.window.Enqueue(newValue);

            // The queue holds at most windowSize values, so the comparison is with the value
            // windowSize-1 calls back.
            if (this.window.Count > this.windowSize)
            {
                this.window.Dequeue();
            }

            // The first call compares the value with itself and returns 0. Example with window 3:
            // inputs 1,4,9,16 give 0,3,8,12.
            double oldvalue = (double)this.window.Peek();

            return (this.Value = System.Math.Abs(oldvalue - newValue));
        }

        /// <summary>
        /// Reset the difference
        /// </summary>
        public void Reset()
        {
            this.window.Clear();
        }
    }
}
