/*
 * Declares one layer of a frame stack: it checks incoming data words, builds a received frame from
 * them, and writes an outgoing command frame into an output deque.
 */
namespace Selmetra.TORRAFEN.DeviceDriver.LayerHandling {
    using Selmetra.TORRAFEN.BuildingBlocks.Collections;
    using Selmetra.TORRAFEN.BuildingBlocks.Ports;
    using Selmetra.TORRAFEN.DeviceDriver.FrameHandling;


    public interface ILayer<DATAWORD> {
        int Length { get; }
        int CheckInputData(IDeque<DATAWORD> inputData);
        void ReceiveFrame(ResponseFrame receivedFrame, IDeque<DATAWORD> inputData);

        void TransmitFrame(CommandFrame frameToSend, IDeque<DATAWORD> outputData);
    }
}
