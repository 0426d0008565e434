using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Selmetra.TORRAFEN.BuildingBlocks.Collections;
using Selmetra.TORRAFEN.BuildingBlocks.DataCollection;
using Selmetra.TORRAFEN.BuildingBlocks.EventHandling;
using Selmetra.TORRAFEN.Common;
using Selmetra.TORRAFEN.DatabaseControl;
using Selmetra.TORRAFEN.StorageControl.Classes;
using Selmetra.TORRAFEN.SubsystemControl.Classes;
using Selmetra.TORRAFEN.SubsystemControl.Defines;
using Xunit;
using LocationId = Selmetra.TORRAFEN.SubsystemControl.Defines.LocationId;
using SelmetraReadingID = Selmetra.TORRAFEN.SubsystemControl.Defines.SelmetraReadingID;
using SelmetraWaveformID = Selmetra.TORRAFEN.DatabaseControl.SelmetraWaveformID;
using DbConverter = Selmetra.TORRAFEN.DatabaseControl.DbConverter;

namespace TORRAFEN.Tests
{
    /// <summary>
    /// Logging readings: the first packet of a data log becomes its snapshot, the readings sent while it runs
    /// go to the log-data file, and at its stop they become the snapshot's waveform.
    /// </summary>
    public class DataLogTests : IDisposable
    {
        private readonly StorageControlHost host = new StorageControlHost();

        public void Dispose() => host.Dispose();

        private static readonly SelmetraReadingID[] ReadingIds =
            { SelmetraReadingID.MeasurementReading1OrMeterAbsoluteReading, SelmetraReadingID.ScopeMeasurementReading2 };

        /// <summary>
        /// Starts a log as the data-log screen does: the first logging packet (screen and setup only, as
        /// the instruments send it) becomes the parent snapshot; on UpdateDataLoggingInfoEvent the screen
        /// adds one waveform per checked channel (made here as DataLogViewModel.CreateWaveforms makes them,
        /// channels A and B), then starts the log with the interval and the reading ids.
        /// </summary>
        private void StartLog()
        {
            var info = new SelmetraSnapShotInfo(new DetectedDeviceInfo(null, null, DeviceIdLegacy.NULL)) { Logging = true, First = true, SnapshotTitle = "log" };
            var packet = new DataPacket<object>("packet");
            packet.AddOrReplace("SnapShotInfo", info);
            packet.AddOrReplace("Screen", null);
            packet.AddOrReplace("Setup", new SelmetraSetup());
            host.Control.OnDataPacket(null, new ParameterEventArgs(packet));
            Assert.Contains("UpdateDataLoggingInfoEvent", host.Raised);

            var parentSnapshotId = host.All().Single().SnapshotId;
            foreach (var channel in new[] { SourceChannelID.InputA, SourceChannelID.InputB })
            {
                var waveform = new Waveform
                {
                    SnapshotId = parentSnapshotId, TraceType = (short)TraceChartID.MAIN, TimeStamp = DateTime.Now,
                    TraceResult = (short)TraceResultID.VALID, MiscSetup = (short)TraceMiscSetupID.NORMAL,
                    OverLoad = (int)SelmetraValues.ValueOutOfRange, UnderLoad = (int)SelmetraValues.ValueUnderRange, Invalid = (int)SelmetraValues.ValueInvalid,
                    XUnit = (short)SelmetraUnitId.Second, YUnit = (short)SelmetraUnitId.VOLT, XDivisions = 12, YDivisions = 8,
                    XScale = null, YScale = null, XStep = 1, YStep = 1, XZero = null, YZero = null,
                    XResolution = 1, YResolution = 0.001, Xat0 = 0, Yat0 = 0
                };
                waveform.SetChannel(channel);
                host.Storage.AddWaveform(waveform);
            }

            host.Control.OnStartDataLogging(null, new ParameterEventArgs(2000, ReadingIds));
        }

        private static ValueMap<SelmetraReadingID, double> Readings(int i)
        {
            var readings = new ValueMap<SelmetraReadingID, double>("readings", i);
            readings.AddOrReplace(SelmetraReadingID.AbsoluteTime, 0.5 * i);
            readings.AddOrReplace(ReadingIds[0], 10 + i);
            readings.AddOrReplace(ReadingIds[1], 20 + i);
            return readings;
        }

        [Fact]
        public void ReadingsLoggedUntilTheStopBecomeTheWaveformOfTheLogsSnapshot()
        {
            var file = LocationId.CommonFolderDatabase + "LogData.csv";
            StartLog();
            for (var i = 0; i < 5; i++)
                host.Control.OnUpdateDataLogging(null, new ParameterEventArgs(Readings(i)));

            Assert.True(File.Exists(file));
            host.Control.OnStopDataLogging(null, null);

            Assert.False(File.Exists(file));
            host.Load();
            var snapshot = host.All().Single();
            Assert.Equal(("log", "LogReadings"), (snapshot.Title, snapshot.SubTitle));
            // each channel's waveform holds its own reading
            var waveforms = snapshot.Waveforms.OrderBy(e => e.TraceId).ToArray();
            Assert.Equal(new short?[] { (short)SelmetraWaveformID.TrendTraceReadingA, (short)SelmetraWaveformID.TrendTraceReadingB },
                waveforms.Select(e => e.TraceId));
            Assert.Equal(new[] { new[] { 10f, 11f, 12f, 13f, 14f }, new[] { 20f, 21f, 22f, 23f, 24f } },
                waveforms.Select(e => DbConverter.ByteArrayToFloatArray(e.GetDecompressedSamples())));
            // 10 to 14 over the 7 of 8 divisions above zero: 2 per division (a 1-2-5 step), zero one division up
            Assert.Equal((2.0, -2.0), (waveforms[0].YScale.Value, waveforms[0].Yat0.Value));
        }

        [Fact]
        public void ALogWrittenRowByGridPointUnderACommaCultureKeepsItsTimeSpacing()
        {
            var culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                var snapshot = new Snapshot();
                foreach (var channel in new[] { SourceChannelID.InputA, SourceChannelID.InputB })
                {
                    var waveform = new Waveform { XResolution = 0.5, XDivisions = 12, YDivisions = 8 };
                    waveform.SetChannel(channel);
                    snapshot.Waveforms.Add(waveform);
                }
                var file = new LogDataFile();
                file.Start(snapshot, ReadingIds);
                for (var i = 0; i <= 5; i++)
                    file.LogData1(Readings(i)); // rows at 0, 2 and 2.5 s
                file.Stop();

                LogDataFile.ReadData(snapshot, Selmetra.TORRAFEN.Logger.Log.ForContext<DataLogTests>());

                Assert.Equal(2.5 / 3, snapshot.Waveforms.First().XResolution.Value, 6);
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void ALogLeftByAnEndedSessionIsImportedAtTheNextStart()
        {
            StartLog();
            for (var i = 0; i < 3; i++)
                host.Control.OnUpdateDataLogging(null, new ParameterEventArgs(Readings(i)));

            host.Load(); // the program ended without stopping the log
            host.Control.OnCheckDataLogfile(null, null); // answered Yes by the host

            Assert.False(File.Exists(LocationId.CommonFolderDatabase + "LogData.csv"));
            Assert.Equal(new[] { 10f, 11f, 12f }, DbConverter.ByteArrayToFloatArray(
                host.All().Single().Waveforms.Single(e => e.TraceId == (short)SelmetraWaveformID.TrendTraceReadingA).GetDecompressedSamples()));
        }
    }
}
