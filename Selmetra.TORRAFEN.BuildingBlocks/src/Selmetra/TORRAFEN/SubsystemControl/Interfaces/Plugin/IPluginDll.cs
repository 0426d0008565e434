/*
 * Describes one plugin library: its name, an active flag, the container holding its plugins, the
 * owning plugin system, and its lifecycle calls.
 */
namespace Selmetra.TORRAFEN.SubsystemControl.Interfaces.Plugin
{
  public interface IPluginDll
  {
    bool IsActive { get; }
    IPluginContainer PluginContainer { get; }
    IPluginSystem PluginMaster { get; }
    string DllName { get; }
    bool Initialize();
    bool Destroy();
    bool Dispose();
  }
}
