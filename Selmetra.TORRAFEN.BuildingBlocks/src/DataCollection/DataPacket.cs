using Selmetra.TORRAFEN.BuildingBlocks.Collections;

namespace Selmetra.TORRAFEN.BuildingBlocks.DataCollection
{
    /// <summary>
    /// Represents a data packet, that contains different data objects and an identification of them.
    /// </summary>
    /// <typeparam name="TValue">Data type of the data value</typeparam>
    public class DataPacket<TValue> : ValueMap<string, TValue>, IDataPacket<TValue>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Selmetra.TORRAFEN.BuildingBlocks.DataCollection.DataPacket&lt;TValue&gt;"/> class.
        /// </summary>
        /// <param name="identification">Identification</param>
        /// <param name="index">Index</param>
        public DataPacket(string identification, long index = -1)
            : base(identification, index)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Selmetra.TORRAFEN.BuildingBlocks.DataCollection.DataPacket&lt;TValue&gt;"/> class.
        /// </summary>
        /// <param name="identification">Identification</param>
        /// <param name="source">Source value</param>
        public DataPacket(string identification, IDataPacket<TValue> source)
            : base(identification, (IValueMap<string, TValue>)source)
        {
        }
    }
}
