/*
 * Stands in for a subsystem assembly. The entry point builds a RecordingSubsystem, which gives its
 * base Subsystem a component container that only logs calls. Each start, activate, stop, error,
 * can-exit or dispose the container drives is appended in order to Calls, so a test can read back
 * the exact sequence. It does no real work.
 */
using System.Collections.Generic;
using Selmetra.TORRAFEN.BuildingBlocks.Subsystems;

namespace TORRAFEN.TestSubsystem
{
    /// <summary>Creates a subsystem the way the program's subsystem assemblies do.</summary>
    public class EntryPoint : ISubsystemEntryPoint
    {
        public ISubsystem CreateSubsystem(string subsystemID, ISubsystemContainer subsystemContainer, IControlCenter controlCenter)
        {
            // The id, container and control centre are passed straight to the base Subsystem.
            return new RecordingSubsystem(subsystemID, subsystemContainer, controlCenter);
        }
    }

    /// <summary>A subsystem whose components record each step the container drives.</summary>
    public class RecordingSubsystem : Subsystem
    {
        public RecordingSubsystem(string identification, ISubsystemContainer subsystemContainer, IControlCenter controlCenter)
            : base(identification, subsystemContainer, controlCenter)
        {
            // Components can be handed to the base here because property initializers run before
            // the base constructor.
            ComponentContainer = Components;
        }

        public RecordingComponents Components { get; } = new RecordingComponents();
    }

    public class RecordingComponents : IComponentContainer
    {
        /// <summary>
        /// Entries are added in call order, and nothing clears them.
        /// </summary>
        public List<string> Calls { get; } = new List<string>();

        public string Identification => "RecordingComponents";

        /// <summary>
        /// Starts true, and no recorded step changes it.
        /// </summary>
        public bool Flawless { get; set; } = true;

        public void StartComponents() => Calls.Add("start");

        /// <summary>
        /// The mode is appended through string concatenation, so a null mode gives "activate ".
        /// </summary>
        public void ActivateComponents(object mode) => Calls.Add("activate " + mode);

        public void StopComponents() => Calls.Add("stop");

        public void ErrorComponents() => Calls.Add("error");

        public bool CanExitComponents()
        {
            Calls.Add("can exit");
            // Logs the query and always allows exit.
            return true;
        }

        public void Dispose() => Calls.Add("dispose");
    }
}
