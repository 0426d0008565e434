using System;
using System.IO;
using System.Linq;
using Selmetra.TORRAFEN.BuildingBlocks.Collections;
using Selmetra.TORRAFEN.BuildingBlocks.DataCollection;
using Selmetra.TORRAFEN.BuildingBlocks.EventHandling;
using Selmetra.TORRAFEN.Common;
using Selmetra.TORRAFEN.DatabaseControl;
using Selmetra.TORRAFEN.SubsystemControl.Classes;
using Xunit;
using LocationId = Selmetra.TORRAFEN.SubsystemControl.Defines.LocationId;
using SelmetraReadingID = Selmetra.TORRAFEN.SubsystemControl.Defines.SelmetraReadingID;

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

        private void StartLog()
        {
            var trend = new SelmetraWaveform(SelmetraWaveformID.TrendTraceReadingA);
            trend.AddBlock(SelmetraWaveformTests.AdminBlock("20240506070809"), SelmetraWaveformTests.DataBlock(0, 0));
            Assert.True(trend.Decode());
            var info = new SelmetraSnapShotInfo(new DetectedDeviceInfo(null, null, DeviceIdLegacy.NULL)) { Logging = true, First = true, SnapshotTitle = "log" };
            info.TimeStamp.Add(trend);
            var packet = new DataPacket<object>("packet");
            packet.AddOrReplace("SnapShotInfo", info);
            packet.AddOrReplace("TrendTraceReading1", trend);
            host.Control.OnDataPacket(null, new ParameterEventArgs(packet));
            host.Control.OnStartDataLogging(null, new ParameterEventArgs("start", new[] { SelmetraReadingID.MeasurementReading1OrMeterAbsoluteReading }));
        }

        private static ValueMap<SelmetraReadingID, double> Readings(int i)
        {
            var readings = new ValueMap<SelmetraReadingID, double>("readings", i);
            readings.AddOrReplace(SelmetraReadingID.AbsoluteTime, 0.5 * i);
            readings.AddOrReplace(SelmetraReadingID.MeasurementReading1OrMeterAbsoluteReading, 10 + i);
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
            Assert.Contains("UpdateDataLoggingInfoEvent", host.Raised);
            host.Load();
            var snapshot = host.All().Single();
            Assert.Equal(("log", "LogReadings"), (snapshot.Title, snapshot.SubTitle));
            var waveform = snapshot.Waveforms.Single();
            Assert.Equal((5L, (short)SelmetraWaveformID.TrendTraceReadingA), (waveform.NumberOfSamples, waveform.TraceId));
            // 10 to 14 over the 7 of 8 divisions above zero: 2 per division (a 1-2-5 step), zero one division up
            Assert.Equal((2.0, -2.0), (waveform.YScale.Value, waveform.Yat0.Value));
            Assert.Equal(new[] { 10f, 11f, 12f, 13f, 14f }, StorageControlHost.SamplesOf(snapshot));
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
            Assert.Equal(new[] { 10f, 11f, 12f }, StorageControlHost.SamplesOf(host.All().Single()));
        }
    }
}
