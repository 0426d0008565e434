/*
 * Defines a subsystem's lifecycle: a state enum and the calls that move a subsystem between those
 * states.
 */
using Selmetra.TORRAFEN.BuildingBlocks.Identification;

namespace Selmetra.TORRAFEN.BuildingBlocks.Subsystems
{
  public enum SubsystemState
  {
    /// <summary>
    /// UNDEFINED is -1, below CONSTRUCTED at 0; the other states run from 1 to 5.
    /// </summary>
    UNDEFINED = -1,
    CONSTRUCTED = 0,
    STARTED = 1,
    ACTIVATED = 2,
    STOPPED = 3,
    ERROR = 4,
      DISPOSED = 5,
  }

  public interface ISubsystem : IDentifialble
  {
    SubsystemState State { get; }
    void Start();
    /// <summary>
    /// mode is an untyped object whose meaning is left to each implementation.
    /// </summary>
    void Activate(object mode);
    void Stop();
    void Error();
    bool CanExit();
    void Dispose();
  }
}
