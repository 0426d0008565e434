using Selmetra.TORRAFEN.BuildingBlocks.Collections;
using Selmetra.TORRAFEN.BuildingBlocks.Exceptions;
using Selmetra.TORRAFEN.DeviceDriver.FrameHandling;

namespace Selmetra.TORRAFEN.DeviceDriver.LayerHandling
{
  /// <summary>
  /// This class provides access methods for for command code handling
  /// </summary>
  public class CommandLayer : ILayer
  {
    /// <summary>
    /// This property provides the number of bytes the layer needs
    /// </summary>
    public int Length => 1;   // One byte command code needed

    /// <summary>
    /// This method checks if the the input data is valid or not and if more bytes are needed or not.
    /// </summary>
    /// <param name="inputData"></param>
    /// <returns></returns>
    public int CheckInputData(IDeque<byte> inputData)
    {
      // Always valid; a single byte needs no framing check.
      return (int)ProtocolHandling.FrameProtocol.DataValidity.InputDataValid; // Input data is valid
    }

    /// <summary>
    /// This method implements the command error layer for receiving binary data 
    /// frames where the command code is part of the received data.
    /// </summary>
    /// <param name="receivedFrame">ResponseFrame</param>
    /// <param name="inputData">FrameProtocol.InputData</param>
    /// <returns>ResponseFrameData</returns>
    public void ReceiveFrame(ResponseFrame receivedFrame, IDeque<byte> inputData)
    {
      // The first remaining byte is taken as the command code, so the outer layers must already
      // have removed their bytes.
      if (inputData.Count == 0)
      {
        throw new ErrorException("ReceiveFrame failed :: No input data available");
      }

      // Separate the command code and write it into the ResponseFrame object
      receivedFrame.ID = inputData.PopFront();

    }

    /// <summary>
    /// This method implements the command error layer for transmitting binary data
    /// frames where the command code is part of the transmitted data.
    /// </summary>
    /// <param name="frameToSend">CommandFrame</param>
    /// <param name="outputData">DequeByte</param>
    public void TransmitFrame(CommandFrame frameToSend, IDeque<byte> outputData)
    {
      // Add the command code to the output data
      outputData.PushFront((byte)frameToSend.ID);
    }
  }
}
