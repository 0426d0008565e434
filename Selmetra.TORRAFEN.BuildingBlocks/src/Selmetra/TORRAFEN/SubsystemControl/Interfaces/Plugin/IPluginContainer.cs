using System.Collections.Generic;
using Selmetra.TORRAFEN.BuildingBlocks.Subsystems;

namespace Selmetra.TORRAFEN.SubsystemControl.Interfaces.Plugin
{
    /// <summary>
    /// Groups the plugins that come from one plugin dll.
    /// </summary>
    public interface IPluginContainer
    {
        /// <summary>
        /// List of Plugins inherited from plugin dll
        /// </summary>
        List<IPluginDll> Plugins { get; }
        /// <summary>
        /// The parent PluginDll of this container 
        /// </summary>
        IPluginDll ParentDll { get; }
        /// <summary>
        /// Load dlls found in the pluginPath
        /// </summary>
        /// <param name="pluginPath"></param>
        void LoadPlugins(string pluginPath);
        /// <summary>
        /// Register tab changed handler for device which want to listen tab event
        /// </summary>
        /// <param name="subsystems"></param>
        void InjectSubsystems(SubsystemContainer subsystems);
    }
}
