using Selmetra.TORRAFEN.BuildingBlocks.Assertion;
using Selmetra.TORRAFEN.BuildingBlocks.Exceptions;
using Selmetra.TORRAFEN.Common;

namespace Selmetra.TORRAFEN.DeviceDriver.FrameHandling
{
  /// <summary>
  /// This class represents a frame.
  /// It holds the command ID and the frame data.
  /// </summary>
  public class Frame
  {
    /// <summary>
    /// The data array is wrapped in Params; ResponseFrame passes null here.
    /// </summary>
    public Frame(long id, params object[] data)
    {
      ID = id;
      Params = new Params(data);
    }

    /// <summary>
    /// This property holds the frame's command ID.
    /// </summary>
    public long ID { get; set; }
    /// <summary>
    /// This property holds additional information for sending or receiving.
    /// </summary>
    public Params Params { get; set; }
  }
}
