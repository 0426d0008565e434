using Selmetra.TORRAFEN.BuildingBlocks.Collections;

namespace Selmetra.TORRAFEN.BuildingBlocks.Processing
{

    /// <summary>
    /// Defines an interface for a process sequence.
    /// </summary>
    /// <typeparam name="TValue">
    /// The type of the values the process sequence interface is operating on.
    /// </typeparam>
    /// <MetaDataID>{01c623aa-5e74-4cce-99b5-8b5747926f51}</MetaDataID>
    public interface IProcessSequence<TValue>
    {
        /// <summary>
        /// The number of process steps the process sequence contains.
        /// </summary>
        /// <value>
        /// A non-negative integer value representing the number of process steps
        /// the process sequence contains, if there are no process steps present
        /// zero is returned, never a negative value.
        /// </value>
        int NumberOfProcessSteps { get; }
        /// <summary>
        /// Gets the process steps, which are contained in the process sequence.
        /// </summary>
        /// <value>
        /// An array of reference to <see cref="IProcessStep{TValue}"/> interfaces.
        /// </value>
        IProcessStep<TValue>[] ProcessSteps { get; }
        /// <summary>
        /// Adds a process step to the last position of the process sequence.
        /// </summary>
        /// <param name="processStep">A reference to a <see cref="IProcessStep{TValue}"/> interface.</param>
        void AddProcessStep(IProcessStep<TValue> processStep);
        /// <summary>
        /// Indicates whether a process step is contained in the process sequence or not.
        /// </summary>
        /// <param name="processStep">A reference to the <see cref="IProcessStep{TValue}"/> interface.</param>
        /// <returns>True if the process step is found; false otherwise.</returns>
        bool ContainsProcessStep(IProcessStep<TValue> processStep);
        /// <summary>
        /// Processes the data in the process sequence, where the process sequence encapsulate the concrete
        /// process steps the process sequence contains.
        /// </summary>
        /// <param name="dataValueMap">
        /// The data in which to be processed in, represented in the form of a <see cref="IDataValueMap{TValue}"/>
        /// interface.
        /// </param>
        /// <returns>
        /// True if the process was completed without any errors; false otherwise.
        /// </returns>
        bool ProcessData(IDataValueMap<TValue> dataValueMap);
    }
}
