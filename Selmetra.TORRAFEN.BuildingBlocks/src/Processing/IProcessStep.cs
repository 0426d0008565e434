using Selmetra.TORRAFEN.BuildingBlocks.Collections;

namespace Selmetra.TORRAFEN.BuildingBlocks.Processing
{
    /// <summary>
    /// Public interface of a process step. The implementors of the process step defines its own functionality
    /// when the <see cref="ProcessData"/> is called.
    /// </summary>
    /// <typeparam name="TValue">
    /// The type of the values the process step is processing.
    /// </typeparam>
    /// <MetaDataID>{7d8a1351-52f9-432b-98b1-26e06d5dc509}</MetaDataID>
    public interface IProcessStep<TValue>
    {
        /// <summary>
        /// Processes data in accordance with the implementation of the process step.
        /// </summary>
        /// <param name="dataValueMap">
        /// A reference to the data in the form of a <see cref="IDataValueMap{TValue}"/> interface.
        /// </param>
        bool ProcessData(IDataValueMap<TValue> dataValueMap = null);

        /// <summary>
        /// Resets the process step.
        /// </summary>
        void Reset();
    }
}
