/*
 * String ids of four subsystems, each equal to its own name. TORRAFEN_ISubsystemContainer exposes
 * the same four, with the plugin one named PluginSubsystem there.
 */
namespace Selmetra.TORRAFEN.SubsystemControl.Defines
{
    public static class SubsystemId
    {
        public const string DeviceManagementSubsystem = "DeviceManagementSubsystem";
        public const string StorageControlSubsystem = "StorageControlSubsystem";
        public const string UserInterfaceSubsystem = "UserInterfaceSubsystem";
        public const string PluginInterfaceSubsystem = "PluginInterfaceSubsystem";
    }
}
