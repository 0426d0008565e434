using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Messaging;
using GalaSoft.MvvmLight.Ioc;
using Selmetra.TORRAFEN.AppSettings;
using Selmetra.TORRAFEN.BuildingBlocks.DataCollection;
using Selmetra.TORRAFEN.BuildingBlocks.EventHandling;
using Selmetra.TORRAFEN.BuildingBlocks.MessageHandling;
using Selmetra.TORRAFEN.Common;
using Selmetra.TORRAFEN.Common.Cursors;
using Selmetra.TORRAFEN.Common.Messages;
using Selmetra.TORRAFEN.DeviceManagement;
using Selmetra.TORRAFEN.SubsystemControl.Control;
using Selmetra.TORRAFEN.SubsystemControl.Defines;
using Selmetra.TORRAFEN.SubsystemControl.PluginSystem;
using Xunit;
using TranslationControl = Selmetra.TORRAFEN.TranslationControl.TranslationControl;

namespace TORRAFEN.Tests
{
    /// <summary>
    /// The DeviceManagement subsystem as SubsystemControl loads it (an event for every EventID, the
    /// real control center and subsystem container), with an observer on each event a test waits
    /// for, and what the user interface supplies: the wait cursor, the replay range dialog, the
    /// active device id. The detector tried first and the Wi-Fi addresses are registry settings: set
    /// before the subsystem is made and put back, with the detector a connection records, on Dispose.
    /// </summary>
    internal class DeviceManagementHost : IDisposable
    {
        private static readonly string[] Settings = { "PreferredDeviceDetector", "InstrumentHttpUrl", "InstrumentWPrismAddress" };

        private readonly TempDataDir data = new TempDataDir();
        private readonly object[] settings;
        private readonly MessageControl messages = new MessageControl();
        private readonly BlockingCollection<(EventID Id, ParameterEventArgs Args)> received =
            new BlockingCollection<(EventID, ParameterEventArgs)>();

        public DeviceManagementHost(DeviceDetectorId preferred, string httpUrl, params EventID[] watched)
            : this(preferred, httpUrl, null, watched)
        {
        }

        /// <summary>
        /// The Wi-Fi address is always set, so no detector reaches the code's own. With the Wi-Fi Prism's
        /// address, the Prism plug-in too, as SubsystemControl sets it up: after the subsystem, the plug-ins are loaded by
        /// DefaultPluginSystem from the Plugins folder of the output (the build copies PrismPlugin.dll
        /// there) and started with the container, so that the Prism devices and detectors join
        /// DeviceManagement's.
        /// </summary>
        protected DeviceManagementHost(DeviceDetectorId preferred, string httpUrl, string wprismAddress, EventID[] watched)
        {
            var key = AppSettings.AppRegistryEntries.RegKeySettings;
            settings = Settings.Select(e => key.GetValue(e)).ToArray();
            AppSettings.AppRegistryEntries.PreferredDeviceDetector = preferred;
            AppSettings.AppRegistryEntries.InstrumentHttpUrl = httpUrl;
            SimpleIoc.Default.Register<ICursors>(() => new WaitCursor());
            SimpleIoc.Default.Register<DownloadReplaySnapshotFilter.IFactory>(() => new ReplayDialog(this));
            WeakReferenceMessenger.Default.Register<DeviceManagementHost, DownloadFailedMsg>(this, (r, m) => DownloadFailed.Set());

            Events = new EventControl("TORRAFEN.EventControl");
            foreach (EventID id in Enum.GetValues(typeof(EventID)))
                Events.CreateEvent(id.ToString());
            var setting = new TORRAFEN_SettingControl();
            setting.LoadSettings();
            Container = new TORRAFEN_SubsystemContainer(new TORRAFEN_ControlCenter(
                Plugins, Events, messages, setting, new TranslationControl()));
            Container.LoadSubsystem("DeviceManagementSubsystem", "Selmetra.TORRAFEN.DeviceManagement");
            if (wprismAddress != null)
            {
                AppSettings.AppRegistryEntries.InstrumentWPrismAddress = wprismAddress;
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
            }

            foreach (var id in watched)
                Events.CreateObserver("Test::" + id, id.ToString(), (s, e) => received.Add((id, e)));
            Events.StartObservers();
            Container.StartSubsystems();
            Container.ActivateSubsystems("Running");
        }

        public EventControl Events { get; }

        public DefaultPluginSystem Plugins { get; } = new DefaultPluginSystem();

        public TORRAFEN_SubsystemContainer Container { get; }

        public DM_Control Control => (DM_Control)Container.DeviceManagementSubsystem;

        /// <summary>
        /// Set when a DownloadFailedMsg arrives on the default messenger.
        /// </summary>
        public ManualResetEventSlim DownloadFailed { get; } = new ManualResetEventSlim();

        /// <summary>
        /// The range and inputs the user picks in the replay dialog; null cancels it.
        /// </summary>
        public DownloadReplaySnapshotFilter ReplayFilter { get; set; }

        /// <summary>
        /// The replay count the code offered the dialog.
        /// </summary>
        public int ReplayCount { get; private set; }

        /// <summary>
        /// Triggers the event as the user interface does; events that came before are dropped.
        /// </summary>
        public void Trigger(EventID command, params object[] parameters)
        {
            while (received.TryTake(out _))
            {
            }
            Events.TriggerEvent(command.ToString(), "UserInterfaceSubsystem", new ParameterEventArgs(parameters));
        }

        /// <summary>
        /// The next watched event, or (null, null) after the timeout.
        /// </summary>
        public (EventID? Id, ParameterEventArgs Args) Next(int timeoutMs)
        {
            return received.TryTake(out var e, timeoutMs) ? (e.Id, e.Args) : ((EventID?)null, null);
        }

        /// <summary>
        /// The next watched event, which must be the expected one.
        /// </summary>
        public ParameterEventArgs Next(EventID expected, int timeoutMs = 5000)
        {
            var (id, args) = Next(timeoutMs);
            Assert.True(id.HasValue, $"no event, {expected} expected");
            Assert.Equal(expected, id);
            return args;
        }

        public DataPacket<object> NextPacket(int timeoutMs = 5000)
        {
            return (DataPacket<object>)Next(EventID.NewDataPacketEvent, timeoutMs).Parameters.GetObject(0);
        }

        /// <summary>
        /// True if no watched event comes within the time.
        /// </summary>
        public bool Quiet(int ms) => Next(ms).Id == null;

        /// <summary>
        /// Connects and makes the detected device the active one, as the user interface does on
        /// DeviceConnectedEvent. Returns the event's parameters: the detected device's information,
        /// its port and the device.
        /// </summary>
        public ParameterEventArgs Connect(int timeoutMs = 10000)
        {
            Trigger(EventID.ConnectEvent);
            var connected = Next(EventID.DeviceConnectedEvent, timeoutMs);
            Control.ActiveDeviceId = ((DetectedDeviceInfo)connected.Parameters.GetObject(0)).DeviceIdLegacy;
            return connected;
        }

        public void Dispose()
        {
            Container.StopSubsystems();
            Events.StopObservers();
            Container.Dispose();
            messages.Dispose();
            WeakReferenceMessenger.Default.UnregisterAll(this);
            SimpleIoc.Default.Unregister<ICursors>();
            SimpleIoc.Default.Unregister<DownloadReplaySnapshotFilter.IFactory>();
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

        private sealed class WaitCursor : ICursors, IDisposable
        {
            public IDisposable StartWait() => this;

            public void Dispose()
            {
            }
        }

        private sealed class ReplayDialog : DownloadReplaySnapshotFilter.IFactory
        {
            private readonly DeviceManagementHost host;

            public ReplayDialog(DeviceManagementHost host) => this.host = host;

            public Task<DownloadReplaySnapshotFilter> CreateDownloadReplaySnapshotFilter(
                int replayCount, bool inputAEnabled, bool inputBEnabled, bool inputCEnabled, bool inputDEnabled)
            {
                host.ReplayCount = replayCount;
                return Task.FromResult(host.ReplayFilter);
            }
        }
    }
}
