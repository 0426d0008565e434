using System;
using System.IO;
using System.Linq;
using Selmetra.TORRAFEN.BuildingBlocks.Collections;
using Selmetra.TORRAFEN.BuildingBlocks.DataCollection;
using Selmetra.TORRAFEN.Common;
using Selmetra.TORRAFEN.SubsystemControl.Classes;
using Selmetra.TORRAFEN.SubsystemControl.Defines;
using Selmetra.TORRAFEN.SubsystemControl.Interfaces.Plugin;
using Xunit;

namespace TORRAFEN.Tests
{
    /// <summary>
    /// The stand-in instrument as a Prism (serial or Wi-Fi), DeviceManagement with the Prism plug-in
    /// loaded from the Plugins folder, and the instrument connected: set up once per test class.
    /// </summary>
    public abstract class PrismConnection : IDisposable
    {
        /// <summary>
        /// The events the host reports back: Trigger and Next return the first of these that
        /// follows a triggered event.
        /// </summary>
        internal static readonly EventID[] Watched =
        {
            EventID.DeviceConnectedEvent, EventID.NoDeviceDetectedEvent, EventID.NewDataPacketEvent,
            EventID.DownloadReadyEvent, EventID.KeyPressedReadyEvent, EventID.KeyPressedFailedEvent,
            EventID.UpdateRemoteScreenEvent, EventID.UpdateMeasurementInfoEvent, EventID.UpdateDataLoggingEvent,
        };

        internal PrismConnection(StandInInstrument standIn, DeviceDetectorId detector)
        {
            StandIn = standIn;
            try
            {
                // with the serial Prism, the Wi-Fi Prism's detector is pointed at a closed local port,
                // so that no detector reaches out of the machine
                Host = new PrismPluginHost(detector, standIn.Address.Contains(":") ? standIn.Address : "127.0.0.1:9", Watched);
                // Connect waits up to 20000 ms for the device to be detected and returns its
                // information, with the plug-in found by the model number.
                Info = Host.Connect(20000, out var plugin);
                Plugin = plugin;
            }
            catch
            {
                Dispose();
                throw;
            }
        }

        internal StandInInstrument StandIn { get; }

        internal PrismPluginHost Host { get; }

        public DetectedDeviceInfo Info { get; }

        public IPlugin Plugin { get; }

        /// <summary>
        /// Host stays null when its construction threw, hence the null-conditional call; StandIn is
        /// assigned before the try, so it is always set here.
        /// </summary>
        public void Dispose()
        {
            Host?.Dispose();
            StandIn.Dispose();
        }
    }

    public sealed class SerialPrismConnection : PrismConnection
    {
        public SerialPrismConnection() : base(StandInInstrument.Start("serial-prism"), DeviceDetectorId.Prism)
        {
        }
    }

    public sealed class WPrismConnection : PrismConnection
    {
        public WPrismConnection() : base(StandInInstrument.Start("wprism"), DeviceDetectorId.SelmetraDevice)
        {
        }
    }

    /// <summary>
    /// What the tests of both instruments check, through the events the user interface triggers.
    /// </summary>
    public abstract class PrismInstrumentTests
    {
        private readonly PrismConnection connection;

        protected PrismInstrumentTests(PrismConnection connection)
        {
            this.connection = connection;
        }

        internal PrismPluginHost Host => connection.Host;

        internal StandInInstrument StandIn => connection.StandIn;

        protected void AssertIdentified(string model, string modelNumber, DeviceIdLegacy deviceId, string portSettings)
        {
            var info = connection.Info;
            Assert.Equal(model, info.Id.Model);
            Assert.Equal("V01.20", info.Id.SoftwareVersion);
            Assert.Equal(modelNumber, info.Id.ModelNumber);
            Assert.Equal(deviceId, info.DeviceIdLegacy);
            Assert.Equal(portSettings, info.Port.Settings);
            // the plug-in the program activates for the model: the Prism plug-in, loaded from Plugins
            Assert.Equal("PrismPlugin.PrismDevicePlugin", connection.Plugin.GetType().FullName);
            // The plug-in found by model number must also be one of those the host's plug-in
            // system loaded.
            Assert.Contains(connection.Plugin, Host.Plugins.Plugins);
        }

        /// <summary>
        /// Downloads the active snapshot and checks its screen (the stand-in's 32x24 PNG), setup (the
        /// stand-in's active setup) and waveforms (its traces A and B, 100 samples each), and that the
        /// instrument received each of the requests.
        /// </summary>
        protected DataPacket<object> AssertActiveSnapshotDownloaded(params string[] requests)
        {
            // The packet arrives with NewDataPacketEvent within 20 s and must be followed by
            // DownloadReadyEvent, which Next awaits for up to 5 s.
            var (id, args) = Host.Trigger(EventID.DownloadActiveSnapshotEvent, 20000);
            Assert.Equal(EventID.NewDataPacketEvent, id);
            var packet = (DataPacket<object>)args.Parameters.GetObject(0);
            Assert.Equal(EventID.DownloadReadyEvent, Host.Next(5000).Id);

            // Each part is looked up by its name in the packet and cast to the type expected for
            // it.
            var screen = (SelmetraScreen)packet.GetValue("Screen", null);
            Assert.Equal(32, screen.Image.Width);
            Assert.Equal(24, screen.Image.Height);
            var setup = (SelmetraSetup)packet.GetValue("Setup", null);
            Assert.Equal(File.ReadAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "setup.bin")), setup.ValueBlock);
            var a = (SelmetraWaveform)packet.GetValue("WaveformA", null);
            var b = (SelmetraWaveform)packet.GetValue("WaveformB", null);
            Assert.Equal(100, a.TraceData.Samples.Length);
            Assert.Equal(new[] { 0, 125, 248, 368 }, a.TraceData.Samples.Take(4));
            Assert.Equal(100, b.TraceData.Samples.Length);
            Assert.Equal(new[] { 420, 474, 498, 491 }, b.TraceData.Samples.Take(4));
            foreach (var request in requests)
                Assert.Contains(request, StandIn.Requests);
            return packet;
        }

        /// <summary>
        /// Asks for the measurement info, then logs readings 1 and 2 as the data log does.
        /// </summary>
        protected void AssertReadingsRead(double reading1, double reading2)
        {
            Assert.Equal(EventID.UpdateMeasurementInfoEvent, Host.Trigger(EventID.GetMeasurementInfoEvent, 10000).Id);
            var readings = new[] { SelmetraReadingID.MeasurementReading1OrMeterAbsoluteReading, SelmetraReadingID.ScopeMeasurementReading2 };
            // The first watched event after starting the log must carry the values; stopping is
            // triggered with a zero timeout, so the test does not wait on any event it causes.
            var (id, args) = Host.Trigger(EventID.StartDataLoggingEvent, 10000, 200, readings);
            Host.Trigger(EventID.StopDataLoggingEvent, 0);
            Assert.Equal(EventID.UpdateDataLoggingEvent, id);
            var values = (ValueMap<SelmetraReadingID, double>)args.Parameters.GetObject(0);
            // Values are picked by key and compared to 9 decimal places, so the order of the map
            // does not matter.
            Assert.Equal(reading1, values.First(e => e.Key == readings[0]).Value, 9);
            Assert.Equal(reading2, values.First(e => e.Key == readings[1]).Value, 9);
        }
    }

    public class SerialPrismTests : PrismInstrumentTests, IClassFixture<SerialPrismConnection>
    {
        public SerialPrismTests(SerialPrismConnection connection) : base(connection)
        {
        }

        [Fact]
        public void ThePrismIsDetectedOnTheSerialPortConnectedAtFullSpeedAndIdentified()
        {
            // The port settings are the link address followed by 38400,n,8,1, the speed in use
            // after the switch.
            AssertIdentified("SELMETRA 124B", "124B", DeviceIdLegacy.SelmetraPrism, StandIn.Address + ":38400,n,8,1");
            // identified at the first speed, then switched to the full one
            var requests = StandIn.Requests.ToList();
            Assert.Equal("ID", requests.First());
            Assert.Contains("PC 38400", requests);
        }

        [Fact]
        public void TheActiveSnapshotIsDownloadedWithScreenSetupAndWaveforms()
        {
            AssertActiveSnapshotDownloaded("QP", "QS 0", "QW 10,V", "QW 20,V");
        }

        [Fact]
        public void AKeyIsSentToTheInstrument()
        {
            Assert.Equal(EventID.KeyPressedReadyEvent, Host.Trigger(EventID.RemoteKeyPressedEvent, 10000, SelmetraKeyID.ENTER_KEY).Id);
            Assert.Equal("KEY 7", StandIn.WaitFor("KEY").FirstOrDefault());
        }

        [Fact]
        public void ReadingsAreRead()
        {
            AssertReadingsRead(1.234, 0.502);
            Assert.Contains("QM 11,21", StandIn.Requests);
        }
    }

    public class WPrismTests : PrismInstrumentTests, IClassFixture<WPrismConnection>
    {
        public WPrismTests(WPrismConnection connection) : base(connection)
        {
        }

        [Fact]
        public void TheWiFiPrismIsDetectedAtTheAddressOfTheSettingAndIdentified()
        {
            AssertIdentified("Selmetra 125b", "125b", DeviceIdLegacy.ID_SELMETRA_PRISM_PLUGIN, StandIn.Address);
            // The identification request comes first for the same reason as on the serial line:
            // detection precedes every test of the class.
            Assert.Equal("GET /DEVICE", StandIn.Requests.First());
        }

        [Fact]
        public void TheActiveSnapshotIsDownloadedWithScreenSetupAndWaveforms()
        {
            // each part asked for the snapshot time the instrument gave (1200392430)
            AssertActiveSnapshotDownloaded("GET SNAPSHOT/TIME", "GET SNAPSHOT/1200392430/WAVE",
                "GET SNAPSHOT/1200392430/SETUP", "GET SNAPSHOT/1200392430/SCREEN");
        }

        [Fact]
        public void AKeyIsSentToTheInstrumentDuringRemoteControl()
        {
            // the Wi-Fi Prism takes keys concurrently: its repeater posts them while it shows the screen
            var (id, args) = Host.Trigger(EventID.StartRemoteControlEvent, 10000, 200);
            // Stopping in finally ends remote control even when an assertion fails, so the next
            // test on the shared connection does not start with it running.
            try
            {
                Assert.Equal(EventID.UpdateRemoteScreenEvent, id);
                Assert.Equal(32, ((SelmetraScreen)args.Parameters.GetObject(0)).Image.Width);
                Host.Trigger(EventID.RemoteKeyPressedEvent, 0, SelmetraKeyID.Vel);
                Assert.Equal("KEY 23", StandIn.WaitFor("KEY", timeoutMs: 10000).FirstOrDefault());
            }
            finally
            {
                Host.Trigger(EventID.StopRemoteControlEvent, 0);
            }
        }

        [Fact]
        public void ReadingsAreRead()
        {
            AssertReadingsRead(0.001234, 0.502);
            Assert.Contains("GET /LIVE/READINGS", StandIn.Requests);
        }

        [Fact]
        public void ReadingsLoggedReading2FirstKeepTheirValues()
        {
            // Reading 2 is asked for first; each value must still land on its own id, 0.502 on
            // reading 2 and 0.001234 on reading 1, so a mapping by position would fail.
            var readings = new[] { SelmetraReadingID.ScopeMeasurementReading2, SelmetraReadingID.MeasurementReading1OrMeterAbsoluteReading };
            var (id, args) = Host.Trigger(EventID.StartDataLoggingEvent, 10000, 200, readings);
            Host.Trigger(EventID.StopDataLoggingEvent, 0);
            Assert.Equal(EventID.UpdateDataLoggingEvent, id);
            var values = (ValueMap<SelmetraReadingID, double>)args.Parameters.GetObject(0);
            Assert.Equal(0.502, values.First(e => e.Key == readings[0]).Value, 9);
            Assert.Equal(0.001234, values.First(e => e.Key == readings[1]).Value, 9);
        }
    }
}
