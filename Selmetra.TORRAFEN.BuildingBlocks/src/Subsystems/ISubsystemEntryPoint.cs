/*
 * Factory contract that creates a subsystem from its ID, given the subsystem container and the
 * shared control center.
 */
using System;
using Selmetra.TORRAFEN.BuildingBlocks.Identification;

namespace Selmetra.TORRAFEN.BuildingBlocks.Subsystems
{
  public interface ISubsystemEntryPoint
  {
    ISubsystem CreateSubsystem(String subsystemID, ISubsystemContainer subsystemContainer, IControlCenter controlCenter);
  }
}
