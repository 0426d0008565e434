/*
 * Creates the user-interface subsystem: the host calls CreateSubsystem, which checks all three
 * arguments before building a UI_Control from them.
 */
using Selmetra.TORRAFEN.BuildingBlocks.Assertion;
using Selmetra.TORRAFEN.BuildingBlocks.Subsystems;

namespace Selmetra.TORRAFEN.UserInterface
{
    public class EntryPoint : ISubsystemEntryPoint
    {
        public ISubsystem CreateSubsystem(string subsystemID, ISubsystemContainer subsystemContainer, IControlCenter controlCenter)
        {
            // The checks run before construction, so UI_Control is never built with a missing ID,
            // container or control center.
            Assert.NotNullOrEmpty(subsystemID, "SubsystemID not specified");
            Assert.NotNull(subsystemContainer, "SubsystemContainer not specified");
            Assert.NotNull(controlCenter, "ControlCenter not specified");

            return new UI_Control(subsystemID, subsystemContainer, controlCenter);
        }
    }
}
