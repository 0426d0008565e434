/*
 * A received frame; the parameterless form sets ID -1, which LayeredProtocol asserts a layer has
 * replaced.
 */
using Selmetra.TORRAFEN.Common;

namespace Selmetra.TORRAFEN.DeviceDriver.FrameHandling
{
  public class ResponseFrame : Frame
  {
    public ResponseFrame() : base(-1, null)
    {

    }
    public ResponseFrame(long id, params object[] data) : base(id, data)
    {
    }
  }
}
