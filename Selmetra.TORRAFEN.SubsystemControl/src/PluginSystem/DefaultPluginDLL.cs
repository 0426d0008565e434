/*
 * Default IPluginDll that holds a DLL name and the owning plugin system, and always reports itself
 * active. Initialize, Destroy and Dispose each return true without doing any work. Its container
 * is created on the first read of PluginContainer, with this object passed as the parent.
 */
using Selmetra.TORRAFEN.SubsystemControl.Interfaces.Plugin;
using Selmetra.TORRAFEN.BuildingBlocks.Subsystems;


namespace Selmetra.TORRAFEN.SubsystemControl.PluginSystem
{
    public class DefaultPluginDLL : IPluginDll 
    {
        DefaultPluginContainer pluginContainer;
        DefaultPluginSystem pluginMaster;
        string dllName;

        public DefaultPluginDLL(string dllname, DefaultPluginSystem parent)
        {
            pluginMaster = parent;
            dllName = dllname;
        }

        #region IPluginDLL Members

        string IPluginDll.DllName
        {
            get { return dllName; }
        }

        bool IPluginDll.IsActive
        {
            get { return true; }
        }

        public IPluginContainer PluginContainer
        {
            // The container is created once and reused, so every caller sees the same container
            // and its ParentDll points back to this object.
            get { return pluginContainer ?? (pluginContainer = new DefaultPluginContainer(this)); }
        }

        public IPluginSystem PluginMaster
        {
            get { return pluginMaster; }
        }

        #endregion

        #region IBase Members

        bool IPluginDll.Initialize()
        {
            return true;
        }

        bool IPluginDll.Destroy()
        {
            return true;
        }

        bool IPluginDll.Dispose()
        {
            return true;
        }

        #endregion
    }
}
