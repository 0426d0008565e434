using System;
using Selmetra.TORRAFEN.BuildingBlocks.Assertion;
using Selmetra.TORRAFEN.BuildingBlocks.EventHandling;
using Selmetra.TORRAFEN.BuildingBlocks.Exceptions;
using Selmetra.TORRAFEN.BuildingBlocks.Identification;

namespace Selmetra.TORRAFEN.BuildingBlocks.DataCollection
{
	/// <summary>
	/// Represents a collector for data objects, that can be added. Transferring the objects converted to a data packet to all subscribers.
    /// After transfering a new data packet ist created for saving data oobjects till all needed objects are collected (e.g. each 100 ms).
	/// </summary>
	public sealed class DataCollector<TValue> : IDataCollector<TValue>, IDentifialble
	{
        /// <summary>
        /// Only one packet is active at a time. Values are added to it until DispatchDataPacket
        /// hands it to the observers.
        /// </summary>
        private readonly IObservableEvent newDataPacketEvent;
        private DataPacket<TValue> activeDataPacket;
        private readonly string dataPacketIdentification;
        private long dataIndex;

		/// <summary>
		/// Initializes a new instance of the <see cref="DataCollector{TValue}"/> class.
		/// </summary>
		/// <param name="identification">Identification of the data collector</param>
		/// <param name="dataPacketIdentification">Identification for the created data packets</param>
        public DataCollector(string identification, string dataPacketIdentification)
		{
			Assert.NotNullOrEmpty(identification, "Identification not specified");
			Assert.NotNullOrEmpty(dataPacketIdentification, "DataPacketIdentification not specified");

			this.Identification = identification;
			this.Flawless = true;
			this.dataPacketIdentification = dataPacketIdentification;
			this.newDataPacketEvent = new ObservableEvent(this.Identification + ".NewDataPacketEvent");
			// The first packet gets index 0. Each dispatch increments the index for the packet
			// that follows.
			this.activeDataPacket = new DataPacket<TValue>(this.dataPacketIdentification, this.dataIndex);
		}

		/// <summary>
		/// Identification of collector
		/// </summary>
		public string Identification { get; private set; }

		/// <summary>
		/// True, if all data objects within the return data packet are valid
		/// </summary>
		public bool Flawless { get; set; }

        /// <summary>
        /// True, to not clear last dispatched value.
        /// </summary>
        public bool HoldPreviousValues { get; set; }

		/// <summary>
		/// Occures when a new data packet was created
		/// </summary>
		public IObservableEvent NewDataPacketEvent
		{
            get { return this.newDataPacketEvent; }
		}

		/// <summary>
		/// Gets the number of data values of actuale creating data packet.
		/// </summary>
		public int DataValueCount
		{
            get { return this.activeDataPacket.Count; }
		}

		/// <summary>
		/// Adds a data value to the actual data packet
		/// </summary>
		/// <param name="dataId">Identifier of data value</param>
		/// <param name="dataObject">Data value</param>
		public void AddDataValue(string dataId, TValue dataObject)
		{
			try
			{
                // Adding the same dataId again replaces the earlier value within the current
                // packet.
                this.activeDataPacket.AddOrReplace(dataId, dataObject);
			}
			catch (Exception exc)
			{
				throw new SmartException("AddDataValue failed", exc, this);
			}
		}

		/// <summary>
		/// Dispatches the data packet to all subscribers either to the subscription corresponding to the data packet identification.
		/// </summary>
		public void DispatchDataPacket()
		{
			try
			{
                // The next packet is built before observers are notified. If notifying throws, the
                // active packet stays, but the index has already advanced.
                DataPacket<TValue> newDataPacket = new DataPacket<TValue>(this.dataPacketIdentification, ++this.dataIndex);
                if (this.HoldPreviousValues)
                {
                    // The next packet starts with copies of the values just dispatched, instead of
                    // starting empty.
                    newDataPacket.Merge(this.activeDataPacket, true);
                }

                this.newDataPacketEvent.NotifyObservers(this.Identification, new ParameterEventArgs(this.activeDataPacket));
                // After dispatch the collector no longer writes to the packet the observers
                // received.
                this.activeDataPacket = newDataPacket;
			}
			catch (Exception exc)
			{
				throw new SmartException("DispatchDataPacket failed", exc, this);
			}
		}

		/// <summary>
		/// Resets all data values of actuale creating data packet.
		/// </summary>
		public void ResetDataValues()
		{
            // Starts an empty packet with the same index, so no index is skipped.
            this.activeDataPacket = new DataPacket<TValue>(this.dataPacketIdentification, this.dataIndex); 
		}
	}
}
