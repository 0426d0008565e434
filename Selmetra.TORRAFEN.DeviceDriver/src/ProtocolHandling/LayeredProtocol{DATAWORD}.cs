/*
 * Frame protocol whose framing is defined by a LayerControl stack that subclasses fill. Input is
 * judged as a sliding window of exactly LayerControl.Length words. Response frames are assembled
 * by passing the buffer through every layer, and output words are written by the layers in reverse
 * order into OutputDataBuffer.
 */
using Selmetra.TORRAFEN.BuildingBlocks;
using Selmetra.TORRAFEN.BuildingBlocks.Assertion;
using Selmetra.TORRAFEN.BuildingBlocks.Collections;
using Selmetra.TORRAFEN.BuildingBlocks.Exceptions;
using Selmetra.TORRAFEN.BuildingBlocks.Identification;
using Selmetra.TORRAFEN.BuildingBlocks.Logging;
using Selmetra.TORRAFEN.DeviceDriver.FrameHandling;
using Selmetra.TORRAFEN.DeviceDriver.LayerHandling;
using System;
using System.Linq;

namespace Selmetra.TORRAFEN.DeviceDriver.ProtocolHandling
{
    /// <summary>
    /// Class LayeredProtocol
    /// </summary>
    public abstract class LayeredProtocol<DATAWORD> : FrameProtocol<DATAWORD>
    {
        #region Fields

        // Logging
        static ILogger log = Selmetra.TORRAFEN.BuildingBlocks.Logging.Logger.GetLogger();

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public LayeredProtocol() :
            base("LayeredProtocol")
        {
            // Layer control
            this.LayerControl = new Selmetra.TORRAFEN.DeviceDriver.LayerHandling.LayerControl<DATAWORD>();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Starts empty; with no layers Length is 0, so every check returns ShiftInputData and no
        /// frame is ever built.
        /// </summary>
        protected Selmetra.TORRAFEN.DeviceDriver.LayerHandling.LayerControl<DATAWORD> LayerControl { get; private set; }

        #endregion
        #region FrameProtocol implementation

        public override FrameProtocol<DATAWORD>.DataValidity CheckInputData(IDeque<DATAWORD> inputData)
        {
            // Window rule used by FrameProtocol.ProcessInputData, shown for Length 6: five
            // buffered words leave the buffer as is to wait for more, seven words drop the oldest
            // one, and exactly six are checked by the first layer.
            int requiredSize = LayerControl.Length;

            if (inputData.Count < requiredSize) return DataValidity.ExpandInputData;
            if (inputData.Count > requiredSize) return DataValidity.ShiftInputData;
            // The first layer's int result is cast straight to DataValidity, so layers must return
            // values from that enum.
            return (FrameProtocol<DATAWORD>.DataValidity)LayerControl.CheckInputData(inputData);
        }

        public override ResponseFrame ConstructResponseFrame(IDeque<DATAWORD> inputData)
        {
            ResponseFrame receivedFrame = new ResponseFrame();

            // Add received frame by layers (in wrapping order)
            try
            {
                LayerControl.ReceiveFrame(receivedFrame, inputData);
            }
            catch (Exception e)
            {
                // Layer failures surface as an ErrorException, with the original exception kept as
                // the inner exception.
                throw new ErrorException("ConstructResponseFrame failed :: An inner exception was caught", e);
            }

            // A frame is accepted only if its ID is not -1 after all layers have run.
            Assert.IsTrue(receivedFrame.ID != -1);

            // Done
            return receivedFrame;
        }
        public override IDeque<DATAWORD> ConstructOutputData(CommandFrame commandToSend)
        {
            // The same OutputDataBuffer instance is cleared, filled and returned;
            // FrameProtocol.ProcessOutputData then pops its contents as the array to send.
            OutputDataBuffer.Clear();

            // Transmit command by layers (in built order)
            LayerControl.TransmitFrame(commandToSend, OutputDataBuffer);

            // Done
            return OutputDataBuffer;
        }

        #endregion
    }
}
