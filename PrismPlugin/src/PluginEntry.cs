/*
 * Creates the plugin DLL object for the host. Create casts parent directly to DefaultPluginSystem,
 * so any other IPluginSystem throws InvalidCastException, and each call replaces the kept
 * instance.
 */
using Selmetra.TORRAFEN.SubsystemControl.Interfaces.Plugin;
using Selmetra.TORRAFEN.SubsystemControl.PluginSystem;

namespace PrismPlugin
{
    public class PluginEntry : IPluginEntry
    {
        private PrismPluginDLL pluginDLL;
        public IPluginDll Create(string dllName, IPluginSystem parent)
        {
            this.pluginDLL = new PrismPluginDLL(dllName, (DefaultPluginSystem)parent);
            return this.pluginDLL;
        }
    }
}
