/*
 * Factory contract that builds an IPluginDll for a named library, given the plugin system that
 * owns it.
 */
namespace Selmetra.TORRAFEN.SubsystemControl.Interfaces.Plugin
{
  public interface IPluginEntry
  {
    IPluginDll Create(string dllName, IPluginSystem parent);
  }
}
