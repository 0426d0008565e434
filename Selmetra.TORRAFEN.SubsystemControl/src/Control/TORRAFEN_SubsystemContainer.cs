/*
 * Loads the storage, device-management and user-interface subsystems by name from their assemblies
 * and exposes them as typed properties. Each property looks its subsystem up by name on every
 * access and throws when nothing is registered under that name. LoadSubsystems wires the UI
 * preview generator into storage only after both are loaded. It wraps any failure in an exception
 * naming the assembly last attempted.
 */
using Selmetra.TORRAFEN.BuildingBlocks.Subsystems;
using Selmetra.TORRAFEN.Logger;
using Selmetra.TORRAFEN.SubsystemControl.Interfaces;
using Selmetra.TORRAFEN.SubsystemControl.Interfaces.Common;
using Selmetra.TORRAFEN.SubsystemControl.Interfaces.Plugin;
using Selmetra.TORRAFEN.SubsystemControl.Interfaces.UserInterface;
using System;

namespace Selmetra.TORRAFEN.SubsystemControl.Control
{
	public class TORRAFEN_SubsystemContainer : SubsystemContainer, TORRAFEN_ISubsystemContainer, ISubsystemContainer
	{
		private readonly ILogger log = Log.ForContext<TORRAFEN_SubsystemContainer>();

		public TORRAFEN_SubsystemContainer(IControlCenter controlCenter) : base("TORRAFEN.SubsystemContainer", controlCenter)
		{
		}

		public IPluginSystem PluginSubsystem {
			get {
				// The direct cast throws InvalidCastException if the registered object does not
				// implement the interface; only a null lookup reaches the throw below.
				var ret = (IPluginSystem)GetSubsystemInterface("PluginInterfaceSubsystem");
				if (ret != null)
				{
					return ret;
				}

				throw new ArgumentNullException("Plugin management subsystem not available");
			}
		}

		public IDeviceManagementSubsystem DeviceManagementSubsystem {
			get {
				var ret = (IDeviceManagementSubsystem)GetSubsystemInterface("DeviceManagementSubsystem");
				if (ret != null)
				{
					return ret;
				}

				throw new ArgumentNullException("DeviceManagement subsystem not available");
			}
		}

		public IStorageControlSubsystem StorageControlSubsystem {
			get {
				var ret = (IStorageControlSubsystem)GetSubsystemInterface("StorageControlSubsystem");
				if (ret != null)
				{
					return ret;
				}

				throw new ArgumentNullException("StorageControl subsystem not available");
			}
		}

		public IUserInterfaceSubsystem UserInterfaceSubsystem {
			get {
				var ret = (IUserInterfaceSubsystem)GetSubsystemInterface("UserInterfaceSubsystem");
				if (ret != null)
				{
					return ret;
				}

				throw new ArgumentNullException("UserInterface subsystem not available");
			}
		}

		public void LoadSubsystems()
		{
			// Updated before each load so the wrapped exception names the failing assembly. A
			// failure while wiring the preview generator reports the user-interface assembly, the
			// last one assigned.
			string assembly = "";
			try
			{
				assembly = "Selmetra.TORRAFEN.StorageControl";
				log.Information("StorageControlSubsystem");
				base.LoadSubsystem("StorageControlSubsystem", "Selmetra.TORRAFEN.StorageControl");
				assembly = "Selmetra.TORRAFEN.DeviceManagement";
				log.Information("DeviceManagementSubsystem");
				base.LoadSubsystem("DeviceManagementSubsystem", "Selmetra.TORRAFEN.DeviceManagement");
				assembly = "Selmetra.TORRAFEN.UserInterface";
				log.Information("UserInterfaceSubsystem");
				base.LoadSubsystem("UserInterfaceSubsystem", "Selmetra.TORRAFEN.UserInterface");
				// Needs both StorageControl and UserInterface loaded, so it comes after all three
				// loads.
				StorageControlSubsystem.PreviewGenerator = UserInterfaceSubsystem.CreatePreviewGenerator();
			}
			catch (Exception ex)
			{
				throw new Exception("LoadSubsystems " + assembly, ex);
			}
		}
	}
}
