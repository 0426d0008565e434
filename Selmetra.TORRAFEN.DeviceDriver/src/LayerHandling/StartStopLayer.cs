using Selmetra.TORRAFEN.BuildingBlocks.Collections;
using Selmetra.TORRAFEN.BuildingBlocks.Exceptions;
using Selmetra.TORRAFEN.DeviceDriver.FrameHandling;

namespace Selmetra.TORRAFEN.DeviceDriver.LayerHandling
{
  /// <summary>
  /// This class provides access methods for for start and stop byte handling
  /// </summary>
  public class StartStopLayer : ILayer
  {
    /// <summary>
    /// Both bytes are compared exactly on receive, so they must match what the device sends.
    /// </summary>
    public StartStopLayer(byte startByte, byte stopByte)
    {
      StartByte = startByte;
      StopByte = stopByte;
    }

    /// <summary>
    /// This property provides the number of bytes the layer needs
    /// </summary>
    public int Length => 2;   // Two bytes needed: One start and one stop byte

    /// <summary>
    /// This property holds the start byte.
    /// </summary>
    private byte StartByte { get; set; }

    /// <summary>
    /// This property holds the stop byte.
    /// </summary>
    private byte StopByte { get; set; }

    /// <summary>
    /// This method checks if the the input data is valid or not and if more bytes are needed or not.
    /// </summary>
    /// <param name="inputData"></param>
    /// <returns></returns>
    public int CheckInputData(IDeque<byte> inputData)
    {
      // Check if there are enough bytes in the input buffer for evaluation
      if (inputData.Count == 0)
      {
        // The start byte must come first, so an empty buffer waits.
        return (int)ProtocolHandling.FrameProtocol.DataValidity.ExpandInputData;
      }
      else if (inputData.PeekFront() != StartByte)
      {
        // A leading byte other than the start byte is dropped, which resynchronises the stream.
        return (int)ProtocolHandling.FrameProtocol.DataValidity.ShiftInputData;
      }
      else if (inputData.PeekBack() != StopByte)
      {
        // A correct start with no stop byte yet means the frame is still incomplete.
        return (int)ProtocolHandling.FrameProtocol.DataValidity.ExpandInputData;
      }
      else
      {
        return (int)ProtocolHandling.FrameProtocol.DataValidity.InputDataValid;
      }
    }

    /// <summary>
    /// This method implements the start stop byte handling layer for the receive data.
    /// </summary>
    /// <param name="receivedFrame">ResponseFrame</param>
    /// <param name="inputData">FrameProtocol.InputData</param>
    /// <returns>ResponseFrameData</returns>
    public void ReceiveFrame(ResponseFrame receivedFrame, IDeque<byte> inputData)
    {
      // At least the start byte and the stop byte must be present.
      if (inputData.Count < 2)
      {
        throw new ErrorException("ReceiveFrame failed :: No input data available");
      }

      // Remove start and stop bytes from FrameProtocol.InputData
      byte startByte = inputData.PopFront();
      // The bytes are popped before they are compared, so the buffer is changed even when the
      // check fails.
      byte stopByte = inputData.PopBack();

      if ((startByte != StartByte) || (stopByte != StopByte))
      {
        throw new ErrorException("ReceiveFrame failed :: Invalid start / stop byte");
      }

    }

    /// <summary>
    /// This method implements the start / stop layer for transmitted data.
    /// </summary>
    /// <param name="frameToSend">CommandFrame</param>
    /// <param name="outputData">IDeque<byte></param>
    public void TransmitFrame(CommandFrame frameToSend, IDeque<byte> outputData)
    {
      // Add start / stop byte to transmitted data
      outputData.PushFront(StartByte);
      // Wrapping the frame last means these bytes end up outermost.
      outputData.PushBack(StopByte);
    }
  }
}
