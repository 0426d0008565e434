/*
 * Declares a protocol that turns received data words into response frames, either by buffering
 * first and parsing later or in one step, and turns a command frame into the data words to send.
 */
namespace Selmetra.TORRAFEN.DeviceDriver.ProtocolHandling {
    using Selmetra.TORRAFEN.BuildingBlocks;
    using Selmetra.TORRAFEN.BuildingBlocks.Identification;
    using Selmetra.TORRAFEN.DeviceDriver.FrameHandling;


    public interface IProtocol<DATAWORD> : IDentifialble {

        ResponseFrame SaveInputData(DATAWORD[] receivedData);   // Save DataWords into buffer
        ResponseFrame ParseInputData();                         // parse saved DataWords (from buffer)
        int InputDataSize { get; }

        ResponseFrame ProcessInputMultiData(DATAWORD[] receivedData, ref int offset);//Store received DataWords and parse it
        ResponseFrame ProcessInputData(DATAWORD[] receivedData);

        DATAWORD[] ProcessOutputData(CommandFrame commandToSend);

        bool IsProcessingInput { get; }

        bool ResetProtocolActivated {get;set;}
    }
}
