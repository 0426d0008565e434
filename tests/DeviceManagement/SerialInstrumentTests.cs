/*
 * Drives DeviceManagement over a serial link: each test starts the instrument in "serial" mode,
 * builds a host with the Hybrid detector and connects. It then triggers the user interface's
 * events and waits for the replies through the host's queue. Each test checks both sides: the
 * objects in the events or data packets it gets back, and the text lines the instrument printed
 * for what reached it, read with WaitFor. The files in the output's data folder hold the expected
 * bytes for setups, screens and report files. Some tests stop the instrument's answers to check
 * timeouts, failed downloads and the end of a data log.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Selmetra.BuildingBlocks.Report;
using Selmetra.TORRAFEN.BuildingBlocks.Collections;
using Selmetra.TORRAFEN.BuildingBlocks.DataCollection;
using Selmetra.TORRAFEN.BuildingBlocks.Ports;
using Selmetra.TORRAFEN.Common;
using Selmetra.TORRAFEN.DeviceDriver.FrameHandling;
using Selmetra.TORRAFEN.DeviceManagement.Interfaces;
using Selmetra.TORRAFEN.SubsystemControl.Classes;
using Selmetra.TORRAFEN.SubsystemControl.Defines;
using Xunit;
using SelmetraWaveformID = Selmetra.TORRAFEN.DatabaseControl.SelmetraWaveformID;

namespace TORRAFEN.Tests
{
    /// <summary>
    /// The jobs through the real DeviceManagement subsystem (T190Detector, T190Device, T190Protocol,
    /// the serial port, DeviceDriver's command handling) against the stand-in instrument on a
    /// pseudo-terminal, as the user interface starts them: by event, answered by event. What the
    /// instrument received is checked on the lines it prints.
    /// </summary>
    public class SerialInstrumentTests : DeviceManagementTests
    {
        /// <summary>
        /// Folder in the build output holding setup.bin, screen.png and report.csv, read for the
        /// bytes that downloads and programmed setups must match.
        /// </summary>
        private static readonly string Data = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");

        /// <summary>
        /// Every event a test waits for has to be in this list; an unlisted event never reaches
        /// Next, and a wait for it fails after its timeout.
        /// </summary>
        public SerialInstrumentTests()
            // the Wi-Fi detector, tried after the serial one, finds nothing at once there
            : base("serial", address => new DeviceManagementHost(DeviceDetectorId.Hybrid, "http://127.0.0.1:9",
                EventID.DeviceConnectedEvent, EventID.NoDeviceDetectedEvent, EventID.NewDataPacketEvent,
                EventID.DownloadReadyEvent, EventID.UploadReadyEvent, EventID.UploadFailedEvent,
                EventID.UploadCanceledEvent, EventID.KeyPressedReadyEvent, EventID.KeyPressedFailedEvent,
                EventID.UpdateRemoteScreenEvent, EventID.UpdateMeasurementInfoEvent,
                EventID.UpdateDataLoggingEvent, EventID.PrepareLoggingFailedEvent,
                EventID.ReportListDownloadedEvent, EventID.ReportDownloadedEvent))
        {
        }

        /// <summary>
        /// Upper-case two-digit hex joined by spaces, the form of the instrument's SETUP lines; for
        /// example { 0x0A, 0xFF } gives "0A FF".
        /// </summary>
        private static string Hex(byte[] bytes) => string.Join(" ", bytes.Select(e => e.ToString("X2")));

        private static SnapshotParts Parts(DataPacket<object> packet) => new SnapshotParts(packet);

        [Fact]
        public void ConnectsOverSerialAndDisconnects()
        {
            var connected = host.Connect();
            var info = (DetectedDeviceInfo)connected.Parameters.GetObject(0);
            var port = (IPort)connected.Parameters.GetObject(1);
            Assert.Equal(DeviceIdLegacy.T190, info.DeviceIdLegacy);
            Assert.Equal(("SELMETRA 190-204", "39012345"), (info.Id.Model, info.Id.SerialNumber));
            // The port settings are the instrument's address followed by the line parameters
            // 19200,n,8,1.
            Assert.Equal($"{instrument.Address}:19200,n,8,1", info.Port.Settings);
            Assert.True(port.IsOpen());

            host.Trigger(EventID.DisconnectEvent);
            // no event tells that the device has stopped (about a second)
            Assert.True(SpinWait.SpinUntil(() => host.Control.ActiveDeviceId == DeviceIdLegacy.NULL, 5000));
            // The IPort object from the connected event is kept, so after the next Connect that
            // same object is checked to be open again.
            Assert.False(port.IsOpen());

            // detection can start again after a disconnect, and the port opens again
            host.Connect();
            Assert.True(port.IsOpen());
        }

        [Fact]
        public void DownloadsTheActiveSnapshot()
        {
            host.Connect();

            host.Trigger(EventID.DownloadActiveSnapshotEvent);
            var snapshot = Parts(host.NextPacket());
            host.Next(EventID.DownloadReadyEvent);

            Assert.Equal(new[] { "Screen", "Setup", "SnapShotInfo", "WaveformA", "WaveformB" }, snapshot.Keys);
            Assert.Equal((320, 240), (snapshot.Screen.Image.Width, snapshot.Screen.Image.Height));
            // Unlike the Wi-Fi download, the serial setup is decoded as well: its Description is
            // read, while ValueBlock still holds the file's bytes unchanged.
            Assert.Equal("SETUP A", snapshot.Setup.Description);
            Assert.Equal(File.ReadAllBytes(Path.Combine(Data, "setup.bin")), snapshot.Setup.ValueBlock);
            Assert.Equal(100, snapshot.WaveformA.TraceData.Samples.Length);
            Assert.Equal(new[] { 0, 125, 248, 368 }, snapshot.WaveformA.TraceData.Samples.Take(4));
            Assert.Equal(new[] { 420, 474, 498, 491 }, snapshot.WaveformB.TraceData.Samples.Take(4));
            Assert.Equal(new DateTime(2024, 1, 15, 10, 20, 30), snapshot.WaveformA.TimeStamp);
            Assert.False(snapshot.Info.Replay);
            Assert.Equal(DeviceIdLegacy.T190, snapshot.Info.Instrument.DeviceIdLegacy);
        }

        [Fact]
        public void DownloadsReplaySnapshotsInTheChosenRange()
        {
            host.Connect();
            // the user picks the two latest, with the screen and input A
            host.ReplayFilter = new DownloadReplaySnapshotFilter(-1, 0, true, true, false, false, false);

            host.Trigger(EventID.DownloadReplaySnapshotEvent);
            // Three packets are taken: the two frames of the filter's range plus the latest frame
            // first, matching the three REPLAY lines the instrument prints.
            var replays = Enumerable.Range(0, 3).Select(e => Parts(host.NextPacket())).ToArray();
            host.Next(EventID.DownloadReadyEvent);

            // ReplayDialog stores the count the subsystem passed to the dialog before it returned
            // ReplayFilter.
            Assert.Equal(3, host.ReplayCount);
            Assert.Equal(new[] { "REPLAY 0", "REPLAY -1", "REPLAY 0" }, instrument.WaitFor("REPLAY", 3));
            // the latest frame always comes first, then the range; the last one is marked
            Assert.Equal(new[] { (0, true, false), (-1, false, false), (0, false, true) },
                replays.Select(e => (e.Info.Index, e.Info.First, e.Info.Last)));
            Assert.All(replays, e => Assert.True(e.Info.Replay));
            // Setup is left out of the per-packet key check; only the first packet is required to
            // carry one.
            Assert.All(replays, e => Assert.Equal(new[] { "Screen", "SnapShotInfo", "WaveformA" }, e.Keys.Where(k => k != "Setup")));
            Assert.NotNull(replays[0].Setup);
        }

        [Fact]
        public void DownloadsAStoredSnapshotAndRestoresTheActiveSetup()
        {
            host.Connect();

            // The parameters are the store number and the title; the number shows up in the
            // instrument's RECALL line and the title in SnapshotTitle.
            host.Trigger(EventID.DownloadStoredSnapshotEvent, 1, "Stored one");
            var stored = Parts(host.NextPacket());
            host.Next(EventID.DownloadReadyEvent);

            Assert.Equal("RECALL 1", instrument.WaitFor("RECALL").Single());
            Assert.Equal((1, "SELMETRA 190-204"), (stored.Setup.Number, stored.Setup.InstrumentType));
            Assert.Equal("Stored one", stored.Info.SnapshotTitle);
            Assert.NotNull(stored.WaveformA);
            // the setup that was active before is programmed again
            Assert.Equal("SETUP (PS 0) " + Hex(File.ReadAllBytes(Path.Combine(Data, "setup.bin"))),
                instrument.WaitFor("SETUP").Single());
        }

        [Fact]
        public void SavesASetupAndAReferenceToTheInstrument()
        {
            host.Connect();
            host.Trigger(EventID.DownloadActiveSnapshotEvent);
            var snapshot = Parts(host.NextPacket());
            host.Next(EventID.DownloadReadyEvent);
            var setup = snapshot.Setup;
            // EncodeValueBlock writes the changed Description into ValueBlock, which is why the
            // hex of "SAVED" with its terminating zero byte is found in the programmed setup
            // below.
            setup.Description = "SAVED";
            Assert.True(setup.EncodeValueBlock());

            // Store 2 and the edited setup; the instrument prints two SETUP lines and one SAVE
            // line for it.
            host.Trigger(EventID.UploadSetupEvent, 2, setup);
            host.Next(EventID.UploadReadyEvent);
            // made active, saved in store 2, then the active one programmed back
            var programmed = instrument.WaitFor("SETUP", 2);
            Assert.Equal("SETUP (PS 0) " + Hex(setup.ValueBlock), programmed[0]);
            Assert.Contains(Hex(System.Text.Encoding.ASCII.GetBytes("SAVED\0")), programmed[0]);
            Assert.Equal("SAVE 2", instrument.WaitFor("SAVE").Single());
            // The second SETUP line must match setup.bin, the setup that was active before the
            // upload.
            Assert.Equal("SETUP (PS 0) " + Hex(File.ReadAllBytes(Path.Combine(Data, "setup.bin"))), programmed[1]);

            // The reference ids, then waveform A of the downloaded snapshot, and null for the
            // other two waveform parameters.
            host.Trigger(EventID.UploadReferenceWaveformEvent,
                new[] { SelmetraWaveformID.ReferenceTraceA }, snapshot.WaveformA, null, null);
            host.Next(EventID.UploadReadyEvent);
            // The instrument's line names the command with the trace's number, the byte count it
            // received and whether the checksum matched.
            Assert.Equal($"REFERENCE (PW {(int)SelmetraWaveformID.ReferenceTraceA},V) 606 bytes, checksum ok",
                instrument.WaitFor("REFERENCE").Single());
        }

        [Fact]
        public void SendsAKeyPressAndReadsTheScreen()
        {
            // Serial instruments take the SelmetraKeyID numbers, where the Wi-Fi test uses
            // SelmetraKeyID3, and the screen read is 320 by 240.
            AssertKeyPressSentAndScreenRead($"KEY {(int)SelmetraKeyID.HoldRun}", (320, 240));
        }

        [Fact]
        public void ReadsReadingsForTheDataLog()
        {
            host.Connect();
            var readings = new[] { SelmetraReadingID.MeasurementReading1OrMeterAbsoluteReading, SelmetraReadingID.ScopeMeasurementReading2 };

            host.Trigger(EventID.GetMeasurementInfoEvent);
            var info = (SelmetraMeasurementInfo)host.Next(EventID.UpdateMeasurementInfoEvent).Parameters.GetObject(0);
            // The measurement info lists exactly the two readings, in this order, all active.
            Assert.Equal(readings, info.ReadingList.Select(e => e.Id).ToArray());
            Assert.All(info.ReadingList, e => Assert.True(e.Active));

            host.Trigger(EventID.PrepareDataLoggingEvent);
            // Preparing a log downloads one packet marked as logging, with a screen and a setup,
            // before any reading is asked for.
            var start = Parts(host.NextPacket());
            Assert.True(start.Info.Logging);
            Assert.NotNull(start.Screen);
            Assert.NotNull(start.Setup);

            // The readings passed are the ones the data log returns; AbsoluteTime comes in the map
            // too, between 0.1 and 5 here, though it was not requested.
            host.Trigger(EventID.StartDataLoggingEvent, 200, readings);
            var values = (ValueMap<SelmetraReadingID, double>)host.Next(EventID.UpdateDataLoggingEvent).Parameters.GetObject(0);
            host.Trigger(EventID.StopDataLoggingEvent);
            Assert.Equal(1.234, values.GetValue(readings[0], double.NaN));
            Assert.Equal(0.502, values.GetValue(readings[1], double.NaN));
            Assert.InRange(values.GetValue(SelmetraReadingID.AbsoluteTime, double.NaN), 0.1, 5);
        }

        [Fact]
        public void ADataLogSendsNoReadingsOnceTheInstrumentStopsAnswering()
        {
            host.Connect();
            var readings = new[] { SelmetraReadingID.MeasurementReading1OrMeterAbsoluteReading };
            host.Trigger(EventID.GetMeasurementInfoEvent);
            host.Next(EventID.UpdateMeasurementInfoEvent);
            host.Trigger(EventID.StartDataLoggingEvent, 200, readings);
            host.Next(EventID.UpdateDataLoggingEvent);

            // The loop below reads watched events until 3 s pass with none; each one in that time
            // must still be a reading of 1.234, and the loop ending shows the log went quiet.
            instrument.StopAnswering();
            // a reading already on its way may still come; none made up of a failed download, and the
            // log ends
            for (var e = host.Next(3000); e.Id != null; e = host.Next(3000))
                Assert.Equal(1.234, ((ValueMap<SelmetraReadingID, double>)e.Args.Parameters.GetObject(0)).GetValue(readings[0], double.NaN));
        }

        [Fact]
        public void DownloadsAReportWithItsFiles()
        {
            host.Connect();

            host.Trigger(EventID.DownloadReportListEvent);
            // The list event carries a QrReport array; the instrument offers exactly one report
            // with two files.
            var report = Assert.Single((QrReport[])host.Next(EventID.ReportListDownloadedEvent).Parameters.GetObject(0));
            Assert.Equal((1, "REPORT 1"), (report.Id, report.Name));
            Assert.Equal(new[] { "screen.png", "report.csv" }, report.Files.Select(e => e.Name));

            // DownloadReport fills the Content of the files in the same QrReport object it was
            // given, so the event hands back that object and the test reads the contents from it.
            host.Trigger(EventID.DownloadReportEvent, report);
            Assert.Same(report, host.Next(EventID.ReportDownloadedEvent).Parameters.GetObject(0));
            // screen.png (227 bytes) comes in two blocks of at most 200, report.csv in one
            Assert.Equal(File.ReadAllBytes(Path.Combine(Data, "screen.png")), report.Files[0].Content);
            Assert.Equal(File.ReadAllBytes(Path.Combine(Data, "report.csv")), report.Files[1].Content);
        }

        [Fact]
        public void ACommandTimesOutAndADownloadFailsWhenTheInstrumentDoesNotAnswer()
        {
            // Parameter 2 of DeviceConnectedEvent is the device, which the test calls directly,
            // without going through an event.
            var device = (ISelmetraDevice)host.Connect().Parameters.GetObject(2);
            instrument.StopAnswering();

            var watch = Stopwatch.StartNew();
            // HandleCommand on an instrument that does not answer returns TimeOut; the range of
            // 240 to 2000 ms below shows it waited out the timeout rather than failing at once.
            Assert.Equal(TAcknowledgeType.TimeOut, device.HandleCommand(new CommandFrame(100)));
            // the ping's timeout is 250 ms
            Assert.InRange(watch.ElapsedMilliseconds, 240, 2000);

            host.Trigger(EventID.DownloadActiveSnapshotEvent);
            // A failed download is reported by DownloadFailedMsg on the messenger, not by a
            // watched event; Quiet(100) then checks that no packet or DownloadReadyEvent followed.
            Assert.True(host.DownloadFailed.Wait(10000));
            Assert.True(host.Quiet(100));
        }

        /// <summary>
        /// A snapshot's data packet by its parts.
        /// </summary>
        private sealed class SnapshotParts
        {
            private readonly DataPacket<object> packet;

            public SnapshotParts(DataPacket<object> packet) => this.packet = packet;

            /// <summary>
            /// Keys sorted with the ordinal comparer, so asserts can list them in a fixed order.
            /// </summary>
            public string[] Keys => packet.Keys.OrderBy(e => e, StringComparer.Ordinal).ToArray();

            /// <summary>
            /// Each part property reads its key with a null default, so a part the packet lacks
            /// comes back as null.
            /// </summary>
            public SelmetraScreen Screen => (SelmetraScreen)packet.GetValue("Screen", null);

            public SelmetraSetup Setup => (SelmetraSetup)packet.GetValue("Setup", null);

            public SelmetraSnapShotInfo Info => (SelmetraSnapShotInfo)packet.GetValue("SnapShotInfo", null);

            public SelmetraWaveform WaveformA => (SelmetraWaveform)packet.GetValue("WaveformA", null);

            public SelmetraWaveform WaveformB => (SelmetraWaveform)packet.GetValue("WaveformB", null);
        }
    }
}
