using System.Linq;
using Selmetra.TORRAFEN.BuildingBlocks.Collections;
using Selmetra.TORRAFEN.BuildingBlocks.Exceptions;
using Selmetra.TORRAFEN.DeviceDriver.FrameHandling;

namespace Selmetra.TORRAFEN.DeviceDriver.LayerHandling
{
  /// <summary>
  /// This class provides access methods for for check sum handling
  /// </summary>
  public class CheckSumLayer : ILayer
  {
    /// <summary>
    /// This property provides the number of bytes the layer needs
    /// </summary>
    public int Length
    {
      get
      {
        // One byte holds the sum of all preceding payload bytes.
        return 1;
      }
    }

    /// <summary>
    /// This method checks if the the input data is valid or not and if more bytes are needed or not.
    /// </summary>
    /// <param name="inputData"></param>
    /// <returns></returns>
    public int CheckInputData(IDeque<byte> inputData)
    {
      // There are enough bytes in the input data for extraction
      if (inputData.Count == 0)
      {
        // An empty buffer cannot hold the checksum yet.
        return (int)ProtocolHandling.FrameProtocol.DataValidity.ExpandInputData;  // More bytes are needed
      }
      else
      {
        return (int)ProtocolHandling.FrameProtocol.DataValidity.InputDataValid;   // Input data is valid
      }
    }

    /// <summary>
    /// This method implements the check sum handling layer for the receive data.
    /// </summary>
    /// <param name="receivedFrame">ResponseFrame</param>
    /// <param name="inputData">FrameProtocol.InputData</param>
    /// <returns>ResponseFrameData</returns>
    public void ReceiveFrame(ResponseFrame receivedFrame, IDeque<byte> inputData)
    {
      if (inputData.Count == 0)
      {
        throw new ErrorException("ReceiveFrame failed :: No input data available");
      }

      // Separate check sum
      byte l_ReceivedCheckSum = inputData.PopBack();

      // Calculate check sum from data
      byte l_CheckSum = 0;
      // The checksum byte has already been removed, so only the remaining bytes are summed. The
      // byte addition wraps modulo 256, for example 0x80 + 0x90 gives 0x10.
      for (int i = 0; i < inputData.Count; i++)
      {
        l_CheckSum += inputData[i];
      }

      // Compare check sums
      if (l_ReceivedCheckSum != l_CheckSum)
      {
        // The checksum byte stays removed even when this throws.
        throw new ErrorException("RecieveFrame failed :: Invalid check sum");
      }
    }

    /// <summary>
    /// This method implements the check sum handling layer for the transmitted data.
    /// It calculates the check sum to complete the command frame.
    /// </summary>
    /// <param name="frameToSend"></param>
    /// <param name="outputData"></param>
    public void TransmitFrame(CommandFrame frameToSend, IDeque<byte> outputData)
    {
      byte l_CheckSum = 0;

      // This runs after the layers that come later in the list, so the sum covers the command
      // code. The start and stop bytes are added afterwards and are not included.
      for (int i = 0; i < outputData.Count; i++)
      {
        l_CheckSum += outputData[i];
      }

      outputData.PushBack(l_CheckSum);
    }
  }
}
