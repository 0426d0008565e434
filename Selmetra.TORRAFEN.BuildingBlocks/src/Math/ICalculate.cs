namespace Selmetra.TORRAFEN.BuildingBlocks.Math
{
    /// <summary>
    /// Defines an interface for a generic calculate function.
    /// </summary>
    /// <MetaDataID>{1ac48660-37ab-4164-9fdc-74d0433b2b6a}</MetaDataID>
    public interface ICalculate<TValue>
    {
        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <value>
        /// The value.
        /// </value>
        /// <MetaDataID>{c83abf91-a312-448e-8efd-7b90bbea7dc6}</MetaDataID>
        TValue Value { get; }
        /// <summary>
        /// Calculates the new value based on the formula defined by the executer of the interface.
        /// </summary>
        /// <param name="newValue">The new value to be added to the old number to calculate a new value based on
        /// the old value and the new one.</param>
        /// <MetaDataID>{47334f70-7b93-4835-9a52-15f8abe2840f}</MetaDataID>
        TValue Calculate(TValue newValue);
        /// <summary>
        /// Resets this instance.
        /// </summary>
        /// <MetaDataID>{ccb8acc3-fa62-4d23-9fad-8d7d23fbb66a}</MetaDataID>
        void Reset();
    }
}
