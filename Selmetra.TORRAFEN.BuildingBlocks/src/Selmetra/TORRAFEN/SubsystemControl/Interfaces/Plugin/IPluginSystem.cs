using System.Collections.Generic;
using Selmetra.TORRAFEN.BuildingBlocks.Identification;
using Selmetra.TORRAFEN.BuildingBlocks.Subsystems;

namespace Selmetra.TORRAFEN.SubsystemControl.Interfaces.Plugin
{
	/// <summary>
	/// Owns every plugin dll and plugin, and maps device type strings to plugins and HMI pictures.
	/// </summary>
	public interface IPluginSystem : IDentifialble
	{
		/// <summary>
		/// Registered Dlls
		/// </summary>
		List<IPluginDll> RegisteredDlLs { get; }
		/// <summary>
		/// PluginContainers
		/// </summary>
		List<IPluginContainer> PluginContainers { get; }
		/// <summary>
		/// All Plugins
		/// </summary>
		List<IPlugin> Plugins { get; }
		/// <summary>
		/// Device types map to devices
		/// </summary>
		Dictionary<string, IPlugin> DevicesMap { get; }
		/// <summary>
		/// Device types map to the device pictures for HMI
		/// </summary>
		Dictionary<string, string> DevicePicturesMap { get; }
		bool Initialize();
		/// <summary>
		/// Load dll files and load products, but not to start.
		/// </summary>
		/// <param name="pluginPath"></param>
		void LoadPlugins(string pluginPath);
		/// <summary>
		/// eg. calibration and verification, setup, intools, and HMI
		/// </summary>
		/// <param name="subsystemContainer"></param>
		void StartPlugins(ISubsystemContainer subsystemContainer);
		void StopPlugins();
		/// <summary>
		/// This function should be called immediately after GUI stopped.
		/// </summary>
		void ReleasePlugins();
		/// <summary>
		/// Last step, after StopPlugins and ReleasePlugins.
		/// </summary>
		void Destroy();
	}
} //Selmetra.TORRAFEN.SubsystemControl.Interfaces.Plugin
