/*
 * Contract for a disposable, identifiable registry of subsystems keyed by string ID. Each
 * subsystem is loaded from a named DLL under its ID, then queried or unloaded by that ID. The
 * whole set is started, activated, stopped or put in error together.
 */
using System;
using Selmetra.TORRAFEN.BuildingBlocks.Identification;

namespace Selmetra.TORRAFEN.BuildingBlocks.Subsystems
{
  public interface ISubsystemContainer : IDisposable, IDentifialble
  {
    int Count { get; }
    bool IsSubsystemAvailable(String subsystemID);
    ISubsystem GetSubsystemInterface(String subsystemID);
    void LoadSubsystem(String subsystemID, String subsystemDll);
    void UnloadSubsystem(String subsystemID);
    void StartSubsystems();
    void ActivateSubsystems(object mode);
    void StopSubsystems();
    void ErrorSubsystems();
    bool CanExitSubsystems();
  }
}
