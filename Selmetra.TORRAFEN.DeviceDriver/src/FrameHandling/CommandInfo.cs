using System;
using Selmetra.TORRAFEN.BuildingBlocks.Assertion;
using Selmetra.TORRAFEN.BuildingBlocks.Exceptions;

namespace Selmetra.TORRAFEN.DeviceDriver.FrameHandling
{
  /// <summary>
  /// This class provides essential information for commands used by a concrete protocol.
  /// </summary>
  public class CommandInfo : IEquatable<CommandInfo>
  {
    public CommandInfo(long commandID, int timeOut, long acknowledgeID, long notAcknowledgeID)
    {
      CommandID = commandID;
      TimeOut = timeOut;
      AcknowledgeID = acknowledgeID;
      NotAcknowledgeID = notAcknowledgeID;
    }

    /// <summary>
    /// Holds the command ID. Must be unique
    /// </summary>
    public long CommandID { get; set; }

    /// <summary>
    /// Holds the time to wait for an response
    /// </summary>
    public int TimeOut { get; set; }

    /// <summary>
    /// Holds the acknowledge ID.
    /// </summary>
    public long AcknowledgeID { get; set; }

    /// <summary>
    /// Holds the not acknowledge ID.
    /// </summary>
    public long NotAcknowledgeID { get; set; }

    /// <summary>
    /// Throws a NullReferenceException when the left operand is null.
    /// </summary>
    public static bool operator ==(CommandInfo info1, CommandInfo info2)
    {
      return info1.Equals(info2);
    }

    public static bool operator !=(CommandInfo info1, CommandInfo info2)
    {
      return !info1.Equals(info2);
    }

    /// <summary>
    /// Serves as a hash function for a CommandInfo type.
    /// </summary>
    /// <returns>A hash code for the CommandInfo object</returns>
    public override int GetHashCode()
    {
      // Equal instances have the same AcknowledgeID, so they share a hash. The value is truncated
      // to int.
      return (int)AcknowledgeID;
    }

    /// <summary>
    /// Determines whether the specified Object is equal to the CommandInfo
    /// </summary>
    /// <param name="obj"></param>
    /// <returns></returns>
    public override bool Equals(object obj)
    {
      if (!(obj is CommandInfo))
      {
        return false;
      }

      return Equals((CommandInfo)obj);
    }

    /// <summary>
    /// Determines whether the specified CommandInfo is equal to the current CommandInfo
    /// </summary>
    /// <param name="other">The CommandInfo to compare with againt the current CommandInfo</param>
    /// <returns>True if the specified commandInfo is equal to the current CommandInfo. Otherwise false.</returns>
    public bool Equals(CommandInfo other)
    {
      try
      {
        if (TimeOut != other.TimeOut)
        {
          return false;
        }
        else if (AcknowledgeID != other.AcknowledgeID)
        {
          return false;
        }
        else if (NotAcknowledgeID != other.NotAcknowledgeID)
        {
          return false;
        }
        return true;
      }
      catch
      {
        // A null other throws here and is caught, which makes the comparison return false.
        return false;
      }
    }
  }
}
