using System.Collections.ObjectModel;
using Selmetra.TORRAFEN.BuildingBlocks.Assertion;
using Selmetra.TORRAFEN.BuildingBlocks.Collections;
using Selmetra.TORRAFEN.DeviceDriver.FrameHandling;

namespace Selmetra.TORRAFEN.DeviceDriver.LayerHandling
{
    /// <summary>
    /// This class provides access methods for for frame protocol security handling.
    /// Multiple protocol layers can be defined to provide these methods.
    /// </summary>
    public class LayerControl : ILayer
    {
        /// <summary>
        /// This property provides the number of bytes the layer needs
        /// </summary>
        public int Length { get; private set; }
        /// <summary>
        /// This is an index based container which holds all security layer objects.
        /// </summary>
        private Collection<ILayer> layerCollection;

        /// <summary>
        /// Length starts at 0 and grows with each layer added, so an empty control accepts
        /// zero-length frames while CheckInputData asserts that at least one layer exists.
        /// </summary>
        public LayerControl()
        {
            layerCollection = new Collection<ILayer>();
            Length = 0;
        }

        /// <summary>
        /// This method adds a security layer object to the protocol.
        /// </summary>
        /// <param name="index"></param>
        /// <param name="layer"></param>
        public void AddLayer(int index, ILayer layer)
        {
            // Index 0 is the outermost layer; only that layer judges incoming data.
            layerCollection.Insert(index, layer);
            // Length is never reduced because there is no removal; each layer's size counts once
            // per AddLayer call.
            Length += layer.Length;
        }

        /// <summary>
        /// This method checks if the the input data is valid or not and if more bytes are needed or not.
        /// </summary>
        /// <param name="inputData"></param>
        /// <returns></returns>
        public int CheckInputData(IDeque<byte> inputData)
        {
            Assert.IsPositive(layerCollection.Count);
            Assert.NotNull(layerCollection[0]);
            // Inner layers are never consulted here; their checks run only inside ReceiveFrame,
            // which can throw.
            return layerCollection[0].CheckInputData(inputData);
        }

        /// <summary>
        /// This method implements the layer access for receive data.
        /// </summary>
        /// <param name="receivedFrame">ResponseFrame</param>
        /// <param name="inputData">FrameProtocol.InputData</param>
        /// <returns>ResponseFrameData</returns>
        public void ReceiveFrame(ResponseFrame receivedFrame, IDeque<byte> inputData)
        {
            //Apply all layers in sending order
            foreach (ILayer l_Layer in layerCollection)
            {
                Assert.NotNull(l_Layer);
                l_Layer.ReceiveFrame(receivedFrame, inputData);
            }
        }

		/// <summary>
		/// This method implements the layer access for transmitted data.
		/// </summary>
		/// <param name="frameToSend">CommandFrame</param>
		/// <param name="outputData">DequeByte</param>
		public void TransmitFrame(CommandFrame frameToSend, IDeque<byte> outputData)
        {
            //Apply layers in reverse receiving order
            for (int l_Index = layerCollection.Count - 1; l_Index >= 0; l_Index--)
            {
                Assert.NotNull(layerCollection[l_Index]);
                layerCollection[l_Index].TransmitFrame(frameToSend, outputData);
            }
        }
    }
}
