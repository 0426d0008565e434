/*
 * Minimal plugin container that keeps the DLL object it was created for and returns it as
 * ParentDll. InjectSubsystems does nothing here, so a derived container overrides it to receive
 * the subsystem container.
 */
using Selmetra.TORRAFEN.BuildingBlocks.Identification;
using Selmetra.TORRAFEN.BuildingBlocks.Subsystems;
using Selmetra.TORRAFEN.SubsystemControl.Interfaces.Plugin;
using System;
using System.Collections.Generic;

namespace Selmetra.TORRAFEN.SubsystemControl.PluginSystem
{
    public class DefaultPluginContainer : IPluginContainer 
    {
        private IPluginDll parentDLL;
        public DefaultPluginContainer(IPluginDll parent)
        {
            parentDLL = parent;
        }

        #region IPluginContainer Members

        public List<IPluginDll> Plugins
        {
            get { throw new NotImplementedException(); }
        }

        public IPluginDll ParentDll
        {
            get { return parentDLL; }
        }

        public void LoadPlugins(string pluginPath)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// DefaultPluginSystem.StartPlugins calls this once per registered container with the
        /// shared subsystem container.
        /// </summary>
        public virtual void InjectSubsystems(SubsystemContainer subsystems)
        {
        }

        #endregion
    }
}
