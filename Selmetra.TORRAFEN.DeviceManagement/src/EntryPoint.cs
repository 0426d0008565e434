/*
 * Plugs the device-management subsystem into the subsystem loader.
 */
using Selmetra.TORRAFEN.BuildingBlocks.Subsystems;
using Selmetra.TORRAFEN.BuildingBlocks.Assertion;

namespace Selmetra.TORRAFEN.DeviceManagement
{
    public class EntryPoint : ISubsystemEntryPoint
    {
        /// <summary>
        /// All three arguments are checked before anything is built. subsystemId must also be
        /// non-empty, not merely non-null.
        /// </summary>
        public ISubsystem CreateSubsystem(
            string subsystemId, ISubsystemContainer subsystemContainer, IControlCenter controlCenter)
        {
            Assert.NotNullOrEmpty(subsystemId, "SubsystemID not specified");
            Assert.NotNull(subsystemContainer, "SubsystemContainer not specified");
            Assert.NotNull(controlCenter, "ControlCenter not specified");
            return new DM_Control(subsystemId, subsystemContainer, controlCenter);
        }
    }
}
