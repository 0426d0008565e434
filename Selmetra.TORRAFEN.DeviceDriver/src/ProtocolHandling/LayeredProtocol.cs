using System;
using Selmetra.TORRAFEN.BuildingBlocks.Assertion;
using Selmetra.TORRAFEN.BuildingBlocks.Collections;
using Selmetra.TORRAFEN.BuildingBlocks.Exceptions;
using Selmetra.TORRAFEN.DeviceDriver.FrameHandling;
using Selmetra.TORRAFEN.DeviceDriver.LayerHandling;

namespace Selmetra.TORRAFEN.DeviceDriver.ProtocolHandling
{
  /// <summary>
  /// This protocol involves layers for data handling.
  /// </summary>
  public abstract class LayeredProtocol : FrameProtocol
  {
    protected LayerControl LayerControl { get; private set; }

    /// <summary>
    /// Creates the protocol with an empty layer control.
    /// </summary>
    public LayeredProtocol()
      : base("LayeredProtocol")
    {
      LayerControl = new LayerControl();
    }

    /// <summary>
    /// This method checks if the the input data is valid or not and if more bytes are needed or not.
    /// </summary>
    /// <param name="inputData"></param>
    /// <returns></returns>
    public override DataValidity CheckInputData(IDeque<byte> inputData)
    {
      // The frame length is the sum of all added layer lengths, so this protocol only accepts
      // frames of exactly that fixed size.
      int l_Length = LayerControl.Length;
      if (inputData.Count < l_Length)
      {
        return DataValidity.ExpandInputData;
      }
      else if (inputData.Count > l_Length)
      {
        // Too many bytes means the oldest byte cannot start a frame of this size, so the caller
        // drops one byte and tries again.
        return DataValidity.ShiftInputData;
      }
      else
      {
        // Only when the byte count matches exactly is the content checked, and only by the first
        // layer.
        return (DataValidity)LayerControl.CheckInputData(inputData);
      }
    }

    /// <summary>
    /// This method constructs the response frame using the defined layers.
    /// </summary>
    /// <param name="inputData"></param>
    /// <returns></returns>
    public override ResponseFrame ConstructResponseFrame(IDeque<byte> inputData)
    {
      ResponseFrame l_ResponseFrame = new ResponseFrame();

      try
      {
        LayerControl.ReceiveFrame(l_ResponseFrame, inputData);
      }
      catch (Exception ex)
      {
        throw new ErrorException("ConstructResponseFrame failed :: An inner exception was caught", ex);
      }
      // CommandLayer writes the ID, so reaching here with -1 means no layer set it.
      Assert.IsTrue(l_ResponseFrame.ID != -1);
      return l_ResponseFrame;
    }

    /// <summary>
    /// This method constructs the output data using the defined layers.
    /// </summary>
    /// <param name="commandToSend"></param>
    /// <returns></returns>
    public override IDeque<byte> ConstructOutputData(CommandFrame commandToSend)
    {
      // The buffer is shared between calls, so it is cleared first; the layers then build the
      // frame inside it.
      OutputDataBuffer.Clear();
      LayerControl.TransmitFrame(commandToSend, OutputDataBuffer);
      return OutputDataBuffer;
    }
  }
}
