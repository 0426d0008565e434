/*
 * Connects the plugin to the host plugin system. PrismPluginDLL is the object the host holds, and
 * its PluginContainer property lazily builds a PrismPluginContainer that owns one
 * PrismDevicePlugin. When InjectSubsystems runs, the container gives the plugin the device
 * management subsystem and lets it register its devices. It then adds the plugin to the host's
 * plugin list and maps every device name from both detectors to it.
 */
using Selmetra.TORRAFEN.BuildingBlocks.Subsystems;
using Selmetra.TORRAFEN.DeviceManagement;
using Selmetra.TORRAFEN.SubsystemControl.Interfaces.Plugin;
using Selmetra.TORRAFEN.SubsystemControl.PluginSystem;
using System.Diagnostics.CodeAnalysis;

namespace PrismPlugin
{
    class PrismPluginContainer : DefaultPluginContainer
    {
        private readonly PrismDevicePlugin plugin;
        public PrismPluginContainer(IPluginDll parent) : base(parent)
        {
            plugin = new PrismDevicePlugin();
        }

        public override void InjectSubsystems(SubsystemContainer subsystems)
        {
            //  Inject DeviceManagementSubsystem
            DM_Control deviceManagement = subsystems.GetSubsystemInterface("DeviceManagementSubsystem") as DM_Control;
            // DmControl is assigned before the component container is injected, so both are in
            // place before any later activation reads them.
            if (deviceManagement != null)
            {
                plugin.DmControl = deviceManagement;
                Selmetra.TORRAFEN.DeviceManagement.Components.DM_ComponentContainer container = deviceManagement.DM_ComponentContainer as Selmetra.TORRAFEN.DeviceManagement.Components.DM_ComponentContainer;
                plugin.InjectDeviceCompomentsContainer(container);
            }

            //Get an access to all subsystems
            DefaultPluginSystem master = this.ParentDll.PluginMaster as DefaultPluginSystem;
            // The as-cast result is used without a null check, so PluginMaster must be a
            // DefaultPluginSystem here.
            master.Plugins.Add(plugin);

            // Names from both lists map to the same plugin instance, so either instrument family
            // resolves to this one object.
            foreach (string i in plugin.Devices)
            {
                master.DevicesMap.Add(i, plugin);
            }
            foreach (string i in plugin.DevicesW)
            {
                master.DevicesMap.Add(i, plugin);
            }
        }
    }

    class PrismPluginDLL : IPluginDll
    {
        private PrismPluginContainer pluginContainer;
        private readonly DefaultPluginSystem pluginMaster;
        private readonly string dllName;

        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
        public PrismPluginDLL(string dllNameParam, DefaultPluginSystem parent)
        {
            this.pluginMaster = parent;
            this.dllName = dllNameParam;
        }

        public bool IsActive
        {
            get { return true; }
        }

        public string DllName
        {
            get { return this.dllName; }
        }

        [SuppressMessage("Microsoft.Naming", "CA1720:AvoidTypeNamesInParameters", MessageId = "object", Justification = "Prevent unnecessary code dulplication")]
        public IPluginContainer PluginContainer
        {
            // Built on first access and reused after that; the container receives this DLL as its
            // parent.
            get { return this.pluginContainer ?? (this.pluginContainer = new PrismPluginContainer(this)); }
        }

        public IPluginSystem PluginMaster
        {
            get { return this.pluginMaster; }
        }

        /// <summary>
        /// Initialize, Destroy and Dispose always throw NotSupportedException.
        /// </summary>
        public bool Initialize()
        {
            throw new System.NotSupportedException();
        }

        public bool Destroy()
        {
            throw new System.NotSupportedException();
        }

        public bool Dispose()
        {
            throw new System.NotSupportedException();
        }
    }
}
