namespace Selmetra.TORRAFEN.BuildingBlocks.Math
{
    /// <summary>
    /// Calculates the average value of double values
    /// </summary>
    public class Average : ICalculate<double>
    {
        private long count;

        /// <summary>
        /// Gets value, average value
        /// </summary>
        /// <value><c>Value</c>.</value>
        public double Value { get; private set; }
        
        /// <summary>
        /// Calculates the average of all elements that where given.
        /// </summary>
        /// <param name="newValue">The element that is read</param>
        /// <returns>Average value</returns>
        public double Calculate(double newValue)
        {
            // Running mean without storing the values. Example: a mean of 2 over 2 values, then a
            // new value 5, gives (2*2+5)/3 = 3.
            this.Value = ((this.Value * this.count) + newValue) / (++this.count);

            return this.Value;
        }

        /// <summary>
        /// Reset all elements of the average.
        /// </summary>
        public void Reset()
        {
            // After Reset the next value becomes the mean on its own, since count is 0.
            this.count = 0;
            this.Value = 0.0;
        }
    }
}
