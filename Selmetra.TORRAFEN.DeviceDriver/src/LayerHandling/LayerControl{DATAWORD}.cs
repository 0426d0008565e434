/*
 * Composite layer that keeps protocol layers in a list and acts as a single ILayer. Incoming
 * frames visit the layers in list order and outgoing frames in reverse order, so the layer at
 * index 0 reads first and writes last. Length is the sum of the lengths of all added layers.
 */
using Selmetra.TORRAFEN.BuildingBlocks.Assertion;
using Selmetra.TORRAFEN.BuildingBlocks.Collections;
using Selmetra.TORRAFEN.DeviceDriver.FrameHandling;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace Selmetra.TORRAFEN.DeviceDriver.LayerHandling
{
    /// <summary>
    /// Class LayerControl
    /// </summary>
    public class LayerControl<DATAWORD> : ILayer<DATAWORD>
    {
        #region Fields

        /// <summary>
        /// Order matters: the layer at index 0 alone checks input, and it is the first to receive
        /// and the last to transmit.
        /// </summary>
        Collection<ILayer<DATAWORD>> layerCollection;

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public LayerControl()
        {
            this.layerCollection = new Collection<ILayer<DATAWORD>>();
            this.Length = 0;
        }

        #endregion

        #region ILayer implementation

        /// <summary>
        /// A running total updated in AddLayer; with layers of length 2, 4 and 1 it is 7. Layers
        /// cannot be removed, so it only grows.
        /// </summary>
        public int Length
        {
            get;
            private set;
        }

        /// <summary>
        /// Only the first layer judges the input; with no layers the count assertion fails.
        /// </summary>
        public int CheckInputData(IDeque<DATAWORD> inputData)
        {
            Assert.IsPositive(layerCollection.Count);
            Assert.NotNull(layerCollection[0]);

            return layerCollection[0].CheckInputData(inputData);
        }

        public void ReceiveFrame(ResponseFrame receivedFrame, IDeque<DATAWORD> inputData)
        {
            foreach (ILayer<DATAWORD> layer in layerCollection)
            {
                Assert.NotNull(layer);

                layer.ReceiveFrame(receivedFrame, inputData);
            }
        }

        public void TransmitFrame(CommandFrame frameToSend, IDeque<DATAWORD> outputData)
        {
            for (int i = this.layerCollection.Count - 1; i >= 0; i--)
            {
                Assert.NotNull(layerCollection[i]);

                layerCollection[i].TransmitFrame(frameToSend, outputData);
            }
        }

        #endregion
        #region Layer handling

        /// <summary>
        /// index is the insertion position, and later layers shift up. The layer's Length is added
        /// at insertion time, so a later change in that layer's Length is not reflected in the
        /// total.
        /// </summary>
        public void AddLayer(int index, ILayer<DATAWORD> layer)
        {
            this.layerCollection.Insert(index, layer);
            this.Length = this.Length + layer.Length;
        }

        #endregion
    }
}
