/*
 * Checks the three creation arguments and builds a UI_Control subsystem from them.
 */
namespace Selmetra.TORRAFEN.UserInterface
{
    public class EntryPoint : BuildingBlocks.Subsystems.ISubsystemEntryPoint
    {
        public BuildingBlocks.Subsystems.ISubsystem CreateSubsystem(string subsystemID, BuildingBlocks.Subsystems.ISubsystemContainer subsystemContainer, BuildingBlocks.Subsystems.IControlCenter controlCenter)
        {
            // The checks run before construction, so UI_Control is given a non-empty ID and a
            // non-null container and control center from this path.
            BuildingBlocks.Assertion.Assert.NotNullOrEmpty(subsystemID, "SubsystemID not specified");
            BuildingBlocks.Assertion.Assert.NotNull(subsystemContainer, "SubsystemContainer not specified");
            BuildingBlocks.Assertion.Assert.NotNull(controlCenter, "ControlCenter not specified");
            return new UI_Control(subsystemID, subsystemContainer, controlCenter);
        }
    }
}
