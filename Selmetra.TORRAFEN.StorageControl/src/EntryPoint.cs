/*
 * Creates the subsystem for this namespace by calling TempDirectory.DeleteAll, asserting that all
 * three arguments are present, and returning a new SC_Control built from them.
 */
using Selmetra.TORRAFEN.BuildingBlocks.Assertion;
using Selmetra.TORRAFEN.BuildingBlocks.Subsystems;

namespace Selmetra.TORRAFEN.StorageControl
{
    public class EntryPoint : ISubsystemEntryPoint
    {
        public ISubsystem CreateSubsystem(string subsystemID, ISubsystemContainer subsystemContainer, IControlCenter controlCenter)
        {
            // This runs before the argument checks, so the cleanup happens even when a later
            // assertion fails.
            TempDirectory.DeleteAll();

            Assert.NotNullOrEmpty(subsystemID, "SubsystemID not specified");
            Assert.NotNull(subsystemContainer, "SubsystemContainer not specified");
            Assert.NotNull(controlCenter, "ControlCenter not specified");
            return new SC_Control(subsystemID, subsystemContainer, controlCenter);
        }
    }
}
