using Selmetra.TORRAFEN.BuildingBlocks.Assertion;

namespace Selmetra.TORRAFEN.BuildingBlocks.Math
{
    /// <summary>
    /// Delay class to buffer elements. The new element goes in and returns the old element of buffer.
    /// </summary>
    /// <typeparam name="TValue">Type of the Buffer</typeparam>
    public class Delay<TValue> : ICalculate<TValue>
    {
        /// <summary>
        /// Ring buffer that hands back the value given bufferSize calls earlier.
        /// </summary>
        private readonly TValue defaultValue;
        private readonly long bufferSize;
        public Delay(long bufferSize, TValue defaultValue)
        {
            this.Buffer = new TValue[bufferSize];
            this.bufferSize = bufferSize;
            this.defaultValue = defaultValue;

            this.Reset();
        }

        /// <summary>
        /// gets the value
        /// </summary>
        /// <value>Value</value>
        public TValue Value { get; private set; }

        /// <summary>
        /// Gets or Sets a Buffer
        /// </summary>
        /// <value>Value</value>
        public TValue[] Buffer { get; set; }

        /// <summary>
        /// gets or sets the index
        /// </summary>
        /// <value>Index</value>
        public long Index { get; set; }
        
        /// <summary>
        /// enters the new element and moves all other elements one order higher
        /// </summary>
        /// <param name="newValue">new element</param>
        /// <returns>old element</returns>
        public TValue Calculate(TValue newValue)
        {
            // The slot is read before it is overwritten. Example with bufferSize 3: inputs 1,2,3,4
            // return d,d,d,1, where d is defaultValue.
            this.Value = this.Buffer[this.Index];
            this.Buffer[this.Index] = newValue;
            // Index wraps, so it always stays within 0..bufferSize-1.
            this.Index = (this.Index + 1) % this.bufferSize;

            return this.Value;
        }

        /// <summary>
        /// Reset the buffer
        /// </summary>
        public void Reset()
        {
            this.Index = 0;
            // A new array is allocated, so a Buffer array taken out earlier keeps its old
            // contents.
            this.Buffer = new TValue[this.bufferSize];

            for (long i = 0; i < this.bufferSize; i++)
            {
                this.Buffer[i] = this.defaultValue;
            }
        }
    }
}
