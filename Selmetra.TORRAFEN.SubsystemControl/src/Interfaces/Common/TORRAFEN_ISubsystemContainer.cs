/*
 * Extends ISubsystemContainer with typed access to the four subsystems: device management, storage
 * control, user interface, and the plugin system as IPluginSystem.
 */
using Selmetra.TORRAFEN.BuildingBlocks.Subsystems;
using Selmetra.TORRAFEN.SubsystemControl.Interfaces.Plugin;
using Selmetra.TORRAFEN.SubsystemControl.Interfaces.UserInterface;

namespace Selmetra.TORRAFEN.SubsystemControl.Interfaces.Common
{
    public interface TORRAFEN_ISubsystemContainer : ISubsystemContainer
    {
        IDeviceManagementSubsystem DeviceManagementSubsystem { get; }
        IStorageControlSubsystem StorageControlSubsystem { get; }
        IUserInterfaceSubsystem UserInterfaceSubsystem { get; }
        IPluginSystem PluginSubsystem { get; }
    }
}
