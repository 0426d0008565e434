using Selmetra.TORRAFEN.BuildingBlocks.Collections;

namespace Selmetra.TORRAFEN.BuildingBlocks.DataCollection
{
    /// <summary>
    /// A data packet: named data objects under one identification.
    /// </summary>
    public interface IDataPacket<TValue> : IValueMap<string, TValue>
    {
    }
}
