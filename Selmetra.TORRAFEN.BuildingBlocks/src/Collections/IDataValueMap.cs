namespace Selmetra.TORRAFEN.BuildingBlocks.Collections
{
    /// <summary>
    /// Value map of named data values, handed through the steps of a process sequence.
    /// </summary>
    public interface IDataValueMap<TValue> : IValueMap<string, TValue>
    {
    }
}
