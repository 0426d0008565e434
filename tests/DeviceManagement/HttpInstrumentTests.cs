/*
 * Runs DeviceManagement's Wi-Fi path end to end. Each test gets a fresh host set up for the Http
 * detector and an instrument started in "http" mode. It connects through the host, then triggers
 * events as the user interface would and reads the watched events back in order. Connection info,
 * a full snapshot download and the shared key-press and screen check are covered, and the waveform
 * samples checked are the same as in the serial tests.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Selmetra.TORRAFEN.AppSettings;
using Selmetra.TORRAFEN.BuildingBlocks.DataCollection;
using Selmetra.TORRAFEN.Common;
using Selmetra.TORRAFEN.SubsystemControl.Classes;
using Selmetra.TORRAFEN.SubsystemControl.Defines;
using Xunit;

namespace TORRAFEN.Tests
{
    /// <summary>
    /// The Wi-Fi jobs through the real DeviceManagement subsystem (T190DetectorHttp, T190DeviceHttp,
    /// ObriTec's SelmetraHttpClient) against the stand-in instrument's HTTP endpoints on 127.0.0.1,
    /// which the InstrumentHttpUrl setting points the device at.
    /// </summary>
    public class HttpInstrumentTests : DeviceManagementTests
    {
        /// <summary>
        /// No Wi-Fi Prism address is given, so no plug-ins load; only the events listed here are
        /// queued for Next, so a test can wait on nothing else.
        /// </summary>
        public HttpInstrumentTests()
            : base("http", address => new DeviceManagementHost(DeviceDetectorId.Http, "http://" + address,
                EventID.DeviceConnectedEvent, EventID.NoDeviceDetectedEvent, EventID.NewDataPacketEvent,
                EventID.DownloadReadyEvent, EventID.KeyPressedReadyEvent, EventID.KeyPressedFailedEvent,
                EventID.UpdateRemoteScreenEvent))
        {
        }

        [Fact]
        public void ConnectsOverHttpAndDisconnects()
        {
            var connected = host.Connect();
            var info = (DetectedDeviceInfo)connected.Parameters.GetObject(0);
            Assert.Equal(DeviceIdLegacy.T190Http, info.DeviceIdLegacy);
            Assert.Equal(("SELMETRA 190-204", "V11.40"), (info.Id.Model, info.Id.SoftwareVersion));
            // A Wi-Fi connection has no serial port behind it, so Port stays null.
            Assert.Null(info.Port);
            // Connecting leaves the preferred detector at Http; Dispose puts back whatever value
            // the registry held before the host was made.
            Assert.Equal(DeviceDetectorId.Http, AppSettings.AppRegistryEntries.PreferredDeviceDetector);

            host.Trigger(EventID.DisconnectEvent);
            // No watched event reports the disconnect, so the test polls ActiveDeviceId for up to
            // 5 s.
            Assert.True(SpinWait.SpinUntil(() => host.Control.ActiveDeviceId == DeviceIdLegacy.NULL, 5000));

            // detection can start again after a disconnect
            host.Connect();
        }

        [Fact]
        public void DownloadsTheActiveSnapshotOverHttp()
        {
            host.Connect();

            host.Trigger(EventID.DownloadActiveSnapshotEvent);
            // The packet arrives before DownloadReadyEvent; the packet wait is 10 s, the ready
            // event gets the default 5 s.
            var packet = host.NextPacket(10000);
            host.Next(EventID.DownloadReadyEvent);

            // Ordinal sorting makes the check independent of the order the packet keeps its keys
            // in.
            Assert.Equal(new[] { "Screen", "Setup", "SnapShotInfo", "WaveformA", "WaveformB" },
                packet.Keys.OrderBy(e => e, StringComparer.Ordinal));
            var screen = (SelmetraScreen)packet.GetValue("Screen", null);
            Assert.Equal((32, 24), (screen.Image.Width, screen.Image.Height));
            var setup = (SelmetraSetup)packet.GetValue("Setup", null);
            // the Wi-Fi setup is kept as it came, not decoded
            Assert.Equal(File.ReadAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "setup.bin")), setup.ValueBlock);
            var a = (SelmetraWaveform)packet.GetValue("WaveformA", null);
            var b = (SelmetraWaveform)packet.GetValue("WaveformB", null);
            Assert.Equal(100, a.TraceData.Samples.Length);
            Assert.Equal(new[] { 0, 125, 248, 368 }, a.TraceData.Samples.Take(4));
            Assert.Equal(new[] { 420, 474, 498, 491 }, b.TraceData.Samples.Take(4));
            var info = (SelmetraSnapShotInfo)packet.GetValue("SnapShotInfo", null);
            Assert.Equal(DeviceIdLegacy.T190Http, info.Instrument.DeviceIdLegacy);
        }

        [Fact]
        public void SendsAKeyPressAndReadsTheScreenOverHttp()
        {
            // the Wi-Fi instrument takes the Series 3 key numbers
            AssertKeyPressSentAndScreenRead($"KEY {(int)SelmetraKeyID3.HoldRun}", (32, 24));
        }
    }
}
