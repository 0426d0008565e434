using Selmetra.TORRAFEN.BuildingBlocks.EventHandling;
using Selmetra.TORRAFEN.BuildingBlocks.Identification;

namespace Selmetra.TORRAFEN.BuildingBlocks.DataCollection
{
    /// <summary>
    /// Interface for a data collector, which somehow collects data.
    /// </summary>
    /// <MetaDataID>{9f866311-3f50-4d71-abcf-df445843f387}</MetaDataID>
    public interface IDataCollector<in TValue>:IDentifialble
    {
        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="IDataCollector{TValue}"/> 
        /// should hold previous values when adding new values.
        /// </summary>
        /// <value>
        ///   <c>true</c> if hold previous values should be hold; otherwise, <c>false</c>.
        /// </value>
        /// <MetaDataID>{551f4ed2-58da-4c82-8d5e-2606e30289a3}</MetaDataID>
        bool HoldPreviousValues { get; set; }

        /// <summary>
        /// Event that observers subscribe to through IObservableEvent; the name ties it to a packet
        /// dispatch.
        /// </summary>
        IObservableEvent NewDataPacketEvent { get; }
        /// <summary>
        /// Adds the data value to the <see cref="IDataCollector{TValue}"/>.
        /// </summary>
        /// <param name="dataId">The data value id.</param>
        /// <param name="dataValue">A new data value.</param>
        /// <MetaDataID>{da123f4c-a93d-4d29-86bf-0038e4c2fade}</MetaDataID>
        void AddDataValue(string dataId,TValue dataValue);
        /// <summary>
        /// Gets the number of data values.
        /// </summary>
        /// <value>
        /// The number of data values.
        /// </value>
        /// <MetaDataID>{ff651f47-9350-4efc-95ab-efc3930aba86}</MetaDataID>
        int DataValueCount{get;}
        /// <summary>
        /// Dispaches the current data pocket.
        /// </summary>
        /// <MetaDataID>{52e2f1ec-5f95-4cef-a873-9bd57bd15080}</MetaDataID>
        void DispatchDataPacket();
        /// <summary>
        /// Resets the data values.
        /// </summary>
        /// <MetaDataID>{90b2b8a6-7a3b-4b7f-bea7-cefc7511a5fa}</MetaDataID>
        void ResetDataValues();
    }
}
