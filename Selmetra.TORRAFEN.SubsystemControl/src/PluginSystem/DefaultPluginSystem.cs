using Selmetra.TORRAFEN.BuildingBlocks.Assertion;
using Selmetra.TORRAFEN.BuildingBlocks.Exceptions;
using Selmetra.TORRAFEN.BuildingBlocks.Identification;
using Selmetra.TORRAFEN.BuildingBlocks.Subsystems;
using Selmetra.TORRAFEN.Logger;
using Selmetra.TORRAFEN.SubsystemControl.Classes;
using Selmetra.TORRAFEN.SubsystemControl.Interfaces.Plugin;
using Selmetra.TORRAFEN.SubsystemControl.Utils;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Selmetra.TORRAFEN.SubsystemControl.PluginSystem
{
    /// <summary>
    /// Loads plugin assemblies from a folder, keeps their DLL interfaces and containers, and hands
    /// subsystems to the containers at start.
    /// </summary>
    public class DefaultPluginSystem : IPluginSystem, IDentifialble
    {
        private readonly ILogger log = global::Selmetra.TORRAFEN.Logger.Log.ForContext<DefaultPluginSystem>();
        private bool flawless;
        private List<IPluginDll> registeredDLLs;
        private List<IPluginContainer> pluginContainers;
        private List<IPlugin> plugins;
        private Dictionary<string, IPlugin> devicesMap;
        private Dictionary<string, string> devicePicturesMap;

        public DefaultPluginSystem()
        {
            Identification = "DefaultPluginSystem";
            Flawless = true;
        }

        #region IPluginMaster Members
        public string Identification { get; private set; }

        public bool Flawless
        {
            get { return flawless ? true : false; }
            set { flawless = value;}
        }

        public List<IPluginContainer> PluginContainers
        {
            // List properties are created lazily so they are never null for callers.
            get { return pluginContainers ?? (pluginContainers = new List<IPluginContainer>()); }
        }

        public List<IPlugin> Plugins
        {
            get { return plugins ?? (plugins = new List<IPlugin>()); }
        }

        public List<IPluginDll> RegisteredDlLs
        {
            get { return registeredDLLs ?? (registeredDLLs = new List<IPluginDll>()); }
        }

        public Dictionary<string, string> DevicePicturesMap
        {
            get { return devicePicturesMap ?? (devicePicturesMap = new Dictionary<string, string>()); }
        }

        public Dictionary<string, IPlugin> DevicesMap
        {
            get { return devicesMap ?? (devicesMap = new Dictionary<string, IPlugin>()); }
        }

        /// <summary>
        /// not used, here only for compatibility with IPluginMaster interface
        /// </summary>
        /// <returns></returns>
        public bool Initialize()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// parses the given path for dll files with the postfix Plugin.dll and loads them as plugins
        /// </summary>
        public void LoadPlugins(string pluginPath)
        {
            // Only files ending in "Plugin.dll" are considered; other DLLs in the folder are
            // ignored.
            string[] dlls = FileUtils.GetFilesFromFolder(pluginPath, "*Plugin.dll");
            if (dlls.Length == 0)
            {
                log.Debug("No plugins found in " + pluginPath);
                return;
            }
            
            foreach (string p in dlls)
            {
                LoadPluginFile(p);
            }
        }

        public void StartPlugins(ISubsystemContainer subsystemContainer)
        {
            // Containers are visited in the order their DLLs were loaded.
            foreach (IPluginContainer pluginContainer in PluginContainers)
            {
                // The cast throws if the container passed is not a SubsystemContainer.
                pluginContainer.InjectSubsystems((SubsystemContainer)subsystemContainer);
            }
        }

        public void StopPlugins()
        {
            throw new NotImplementedException();
        }

        public void ReleasePlugins()
        {
            throw new NotImplementedException();
        }

        public void Destroy()
        {
            throw new NotImplementedException();
        }
        #endregion

        /// <summary>
        /// internal function to load and add a plugin dll to the master data structure
        /// </summary>
        /// <param name="dllName"></param>
        private void LoadPluginFile(string dllName)
        {
            Assert.NotNullOrEmpty(dllName, "Plugin Dll not specified");
            log.Debug("Loading Plugin: " + dllName );
            try
            {
                // Loading from a byte array avoids file-based load permission checks when the DLL
                // sits on a mapped network drive, and leaves the file unlocked.
                log.Debug("Adding " + dllName);
			    //Need to convert to this form as we get permissions denied due to the dlls being on remote mapped drive.
			    //we don't want user to have to add network location to the trusted sites.			    
                var tAssembly =  Assembly.Load(System.IO.File.ReadAllBytes(dllName));

                Assert.NotNull(tAssembly, "Assembly not available");
                // The entry type name is built from the path: "Plugins\FooPlugin.dll" becomes
                // "FooPlugin.PluginEntry", so the plugin namespace must match the file name and
                // the path must use the "Plugins\" prefix (with the platform's directory separator).
                var entryPoint = dllName + ".PluginEntry";
                entryPoint = entryPoint.Replace(".dll", "");
                entryPoint = entryPoint.Replace("Plugins" + System.IO.Path.DirectorySeparatorChar,"");
                // The true argument makes the type name lookup case-insensitive; a missing type
                // yields null rather than an exception.
                var tPluginEntry = (IPluginEntry)tAssembly.CreateInstance(entryPoint, true);
                // An assembly without a matching entry type is skipped with a debug message, not
                // treated as an error.
                if(tPluginEntry == null)
                {
                    log.Debug(dllName + " is not valid flukeview2 plugin");
                    return;
                }
                Assert.NotNull(tPluginEntry,"EntryPoint not available");
                var tDllInterface = tPluginEntry.Create(dllName, this);
                Assert.NotNull(tDllInterface, "Plugin DLL interface not available");
                RegisteredDlLs.Add(tDllInterface);
                var tPluginContainer = tDllInterface.PluginContainer;
                Assert.NotNull(tDllInterface, "Plugin DLL missing plugin container");
                PluginContainers.Add(tPluginContainer);
                log.Debug(dllName + " added");
            }
            catch (Exception ex)
            {
                // Any other failure is rethrown wrapped, which stops LoadPlugins from loading the
                // remaining files.
                throw new SmartException("LoadD Plugin failed", ex, this);
            }
        }

        public void Start()
        {
            // Relative path, so it resolves against the current working directory.
            LoadPlugins("Plugins");
        }

        public void Stop()
        {
            throw new NotImplementedException();
        }

        public void Error()
        {
            throw new NotImplementedException();
        }

    }
}
