using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using Selmetra.TORRAFEN.AppSettings;
using Selmetra.TORRAFEN.BuildingBlocks.EventHandling;
using Selmetra.TORRAFEN.BuildingBlocks.MessageHandling;
using Selmetra.TORRAFEN.Common;
using Selmetra.TORRAFEN.DeviceManagement;
using Selmetra.TORRAFEN.SubsystemControl.Control;
using Selmetra.TORRAFEN.SubsystemControl.Defines;
using Selmetra.TORRAFEN.SubsystemControl.Interfaces.Plugin;
using Selmetra.TORRAFEN.SubsystemControl.PluginSystem;
using Xunit;
using TranslationControl = Selmetra.TORRAFEN.TranslationControl.TranslationControl;

namespace TORRAFEN.Tests
{
    /// <summary>
    /// DeviceManagement and the Prism plug-in as SubsystemControl sets them up: the subsystem loaded by
    /// name, then the plug-ins loaded by DefaultPluginSystem from the Plugins folder of the output
    /// (the build copies PrismPlugin.dll there) and started with the container, so that the Prism
    /// devices and detectors join DeviceManagement's. The detector tried first and the Wi-Fi Prism's
    /// address are registry settings: set before, put back on Dispose (with the preferred detector
    /// that a connection records).
    /// </summary>
    internal sealed class PrismPluginHost : IDisposable
    {
        private static readonly string[] Settings = { "PreferredDeviceDetector", "InstrumentWPrismAddress" };

        private readonly TempDataDir data = new TempDataDir();
        private readonly object[] settings;
        private readonly MessageControl messages = new MessageControl();
        private readonly BlockingCollection<(EventID Id, ParameterEventArgs Args)> received =
            new BlockingCollection<(EventID, ParameterEventArgs)>();

        public PrismPluginHost(DeviceDetectorId preferred, string wprismAddress, params EventID[] watched)
        {
            var key = AppSettings.AppRegistryEntries.RegKeySettings;
            settings = Settings.Select(e => key.GetValue(e)).ToArray();
            AppSettings.AppRegistryEntries.PreferredDeviceDetector = preferred;
            AppSettings.AppRegistryEntries.InstrumentWPrismAddress = wprismAddress;

            Events = new EventControl("TORRAFEN.EventControl");
            foreach (EventID id in Enum.GetValues(typeof(EventID)))
                Events.CreateEvent(id.ToString());
            var setting = new TORRAFEN_SettingControl();
            setting.LoadSettings();
            Plugins = new DefaultPluginSystem();
            Container = new TORRAFEN_SubsystemContainer(new TORRAFEN_ControlCenter(
                Plugins, Events, messages, setting, new TranslationControl()));
            Container.LoadSubsystem("DeviceManagementSubsystem", "Selmetra.TORRAFEN.DeviceManagement");

            // "Plugins" is relative to the working folder, the program's own folder
            var start = Environment.CurrentDirectory;
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            try
            {
                Plugins.LoadPlugins("Plugins");
                Plugins.StartPlugins(Container);
            }
            finally
            {
                Environment.CurrentDirectory = start;
            }

            foreach (var id in watched)
                Events.CreateObserver("test::" + id, id.ToString(), (s, e) => received.Add((id, e)));
            Events.StartObservers();
            Container.StartSubsystems();
            Container.ActivateSubsystems("Running");
        }

        public EventControl Events { get; }

        public DefaultPluginSystem Plugins { get; }

        public TORRAFEN_SubsystemContainer Container { get; }

        public DM_Control Control => (DM_Control)Container.DeviceManagementSubsystem;

        /// <summary>
        /// Triggers the event as the user interface does and returns the first watched event that
        /// follows it, or (null, null) after the timeout.
        /// </summary>
        public (EventID? Id, ParameterEventArgs Args) Trigger(EventID command, int timeoutMs, params object[] parameters)
        {
            while (received.TryTake(out _))
            {
            }
            Events.TriggerEvent(command.ToString(), "Test", new ParameterEventArgs(parameters));
            return Next(timeoutMs);
        }

        public (EventID? Id, ParameterEventArgs Args) Next(int timeoutMs)
        {
            return received.TryTake(out var e, timeoutMs) ? (e.Id, e.Args) : ((EventID?)null, null);
        }

        /// <summary>
        /// Connects, then does what the user interface does on DeviceConnectedEvent for a plug-in's
        /// instrument: finds the plug-in by the model number in the plug-in system's DevicesMap, and
        /// (as the plug-in's ActivateDevice does, whose view-model half needs WPF) makes the detected
        /// device DeviceManagement's active one. Returns the detected device's information.
        /// </summary>
        public DetectedDeviceInfo Connect(int timeoutMs, out IPlugin plugin)
        {
            var (id, args) = Trigger(EventID.ConnectEvent, timeoutMs);
            Assert.Equal(EventID.DeviceConnectedEvent, id);
            var info = (DetectedDeviceInfo)args.Parameters.GetObject(0);
            Assert.True(Plugins.DevicesMap.TryGetValue(info.Id.ModelNumber, out plugin), "no plug-in for " + info.Id.ModelNumber);
            Control.ActiveDeviceId = info.DeviceIdLegacy;
            return info;
        }

        public void Dispose()
        {
            Container.StopSubsystems();
            Events.StopObservers();
            Container.Dispose();
            messages.Dispose();
            var key = AppSettings.AppRegistryEntries.RegKeySettings;
            for (int i = 0; i < Settings.Length; i++)
            {
                if (settings[i] == null)
                    key.DeleteValue(Settings[i], false);
                else
                    key.SetValue(Settings[i], settings[i]);
            }
            data.Dispose();
        }
    }
}
