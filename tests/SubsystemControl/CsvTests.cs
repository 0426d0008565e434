/*
 * Writes snapshots with the program's CSV writers, reads them back with its readers, and checks
 * that every waveform field and sample survives the trip. Test snapshots are built in code from
 * waveforms with fixed scales and samples of few digits. SnapshotCsvWriter fetches samples through
 * a messenger request, so its test first saves the snapshot in a temporary SQLite database and
 * answers that request from it. The other tests alter the written text (decimal commas, dropped
 * divisions cells, one bad line) to see which files the readers accept or refuse. A last test
 * checks waveform titles in several languages.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using CommunityToolkit.Mvvm.Messaging;
using GalaSoft.MvvmLight.Ioc;
using Selmetra.TORRAFEN.Common;
using Selmetra.TORRAFEN.Common.Messages;
using Selmetra.TORRAFEN.DatabaseControl;
using Selmetra.TORRAFEN.SubsystemControl.Classes;
using Xunit;
using DbConverter = Selmetra.TORRAFEN.SubsystemControl.Classes.DbConverter;
using TraceType = Selmetra.TORRAFEN.DatabaseControl.TraceType;

namespace TORRAFEN.Tests
{
    /// <summary>The CSV formats of snapshots: written and read back, their titles, and files they refuse.</summary>
    public class CsvTests : IDisposable
    {
        /// <summary>Opens a database file the way the storage subsystem's database does.</summary>
        private class OpenedDatabase : Database
        {
            public OpenedDatabase(string path)
            {
                Open(path);
            }

            /// <summary>
            /// Exposes the base class's SelmetraDb context, so a test can add snapshots and query
            /// waveform rows directly.
            /// </summary>
            public selmetraEntities Context => SelmetraDb;
        }

        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets its own folder for its
        /// files and database. Dispose deletes the folder recursively.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "torrafen-csv-" + Guid.NewGuid());

        public CsvTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            // Removes any selmetraEntities registration from the SimpleIoc default container,
            // which every test shares, before the folder holding the database is deleted.
            SimpleIoc.Default.Unregister<selmetraEntities>();
            Directory.Delete(folder, true);
        }

        /// <summary>Samples with few digits, so that the CSV text holds them exactly.</summary>
        private static float[] Samples(float offset) => Enumerable.Range(0, 40).Select(i => (i % 16) * 0.25f + offset).ToArray();

        /// <summary>
        /// Every call gives the same time stamp, units, scales and resolutions; only the trace ID,
        /// channel and samples differ. The resolutions 1/128 and 1/32 are powers of two, so they
        /// are exact as doubles. The samples are stored in the byte form that
        /// DbConverter.FloatToByteArray makes.
        /// </summary>
        private static Waveform NewWaveform(SelmetraWaveformID traceId, SourceChannelID channel, float[] samples)
        {
            var waveform = new Waveform();
            waveform.Initialize();
            waveform.SetTraceId(traceId);
            waveform.SetChannel(channel);
            waveform.TraceType = (short)TraceType.Waveform;
            waveform.TimeStamp = new DateTime(2024, 5, 6, 7, 8, 9);
            waveform.XUnit = (short)SelmetraUnitId.U_TIME;
            waveform.XScale = 0.5;
            waveform.XZero = -0.25;
            waveform.XResolution = 1 / 128.0;
            waveform.YUnit = (short)SelmetraUnitId.VOLT;
            waveform.YScale = 2;
            waveform.Yat0 = -8;
            waveform.YResolution = 1 / 32.0;
            // 8 divisions: the writer puts "Y At 50%" YDivisions / 2 scales above Yat0, the reader 4
            waveform.YDivisions = 8;
            // Always 40 with Samples; the envelope test overrides the count afterwards.
            waveform.NumberOfSamples = samples.Length;
            waveform.SetSamples(DbConverter.FloatToByteArray(samples));
            return waveform;
        }

        private static Snapshot NewSnapshot(params Waveform[] waveforms)
        {
            // The snapshot has the same time stamp as its waveforms. Its instrument is a
            // DetectedDeviceInfo built from nulls and DeviceIdLegacy.NULL, so no device is needed.
            var snapshot = new Snapshot { TimeStamp = new DateTime(2024, 5, 6, 7, 8, 9), Title = "csv", New = true, HasScreen = false, IsReplay = false };
            snapshot.SetInstrument(new DetectedDeviceInfo(null, null, DeviceIdLegacy.NULL));
            foreach (var waveform in waveforms)
                snapshot.Waveforms.Add(waveform);
            return snapshot;
        }

        /// <summary>
        /// Samples(-2) gives -2, -1.75, … up to 1.75, and the pattern repeats every 16 samples.
        /// Samples(1) gives 1 up to 4.75. The two channels therefore hold different values.
        /// </summary>
        private static Snapshot TwoWaveforms() => NewSnapshot(
            NewWaveform(SelmetraWaveformID.INPUTA, SourceChannelID.A, Samples(-2)),
            NewWaveform(SelmetraWaveformID.INPUTB, SourceChannelID.B, Samples(1)));

        /// <summary>
        /// Pairs the waveforms by position, so a reader must keep their order. Comparing tuples
        /// makes a failure show every field at once. XDivisions is compared even though NewWaveform
        /// leaves it at its default.
        /// </summary>
        private static void AssertSameWaveforms(Snapshot expected, Snapshot actual)
        {
            Assert.Equal(expected.Waveforms.Count, actual.Waveforms.Count);
            foreach (var (e, a) in expected.Waveforms.Zip(actual.Waveforms, (e, a) => (e, a)))
            {
                Assert.Equal(
                    (e.TraceId, e.Channel, e.TraceType, e.TimeStamp, e.NumberOfSamples, e.XUnit, e.XScale, e.XZero, e.XResolution, e.XDivisions),
                    (a.TraceId, a.Channel, a.TraceType, a.TimeStamp, a.NumberOfSamples, a.XUnit, a.XScale, a.XZero, a.XResolution, a.XDivisions));
                Assert.Equal(
                    (e.YUnit, e.YScale, e.Yat0, e.YResolution, e.YDivisions),
                    (a.YUnit, a.YScale, a.Yat0, a.YResolution, a.YDivisions));
                Assert.Equal(e.GetSamples(), a.GetSamples());
            }
        }

        /// <summary>A file read by both readers: CsvToWaveform (the program's own files) and SnapshotCsvReader (Open file).</summary>
        private static Snapshot[] ReadWithBothReaders(string file)
        {
            // CsvToWaveform reads an open stream and SnapshotCsvReader reads the path. Each fills
            // its own empty snapshot and must report success before the results are compared.
            var byCsvToWaveform = new Snapshot();
            using (var input = File.OpenRead(file))
                Assert.True(CsvToWaveform.LoadSnapshotFromStream(input, byCsvToWaveform));
            var bySnapshotCsvReader = new Snapshot();
            using (var reader = new SnapshotCsvReader(file, bySnapshotCsvReader, CancellationToken.None))
                Assert.True(reader.Load());
            return new[] { byCsvToWaveform, bySnapshotCsvReader };
        }

        [Fact]
        public void ASnapshotWrittenBySnapshotCsvWriterIsReadBackBySnapshotCsvReader()
        {
            // The same unregistration that Dispose does, done here as well, before the database is
            // opened.
            SimpleIoc.Default.Unregister<selmetraEntities>();
            var snapshot = TwoWaveforms();
            var file = Path.Combine(folder, "snapshot.csv");
            using (var db = new OpenedDatabase(Path.Combine(folder, "selmetra.sqlite")))
            {
                // Saving puts the waveform rows into the database, where the reply handler below
                // finds them by WaveformId; Single throws if no row, or more than one, matches.
                db.Context.AddToSnapshots(snapshot);
                db.Context.SaveChanges();
                // the storage subsystem's database answers sample requests like this
                var recipient = new object();
                WeakReferenceMessenger.Default.Register<ReadSamplesFromDatabaseReqMsg>(recipient,
                    (r, msg) => msg.Reply(db.Context.Waveforms.Single(w => w.WaveformId == msg.WaveformId).Samples));
                try
                {
                    // Execute must return 40, the sample count of each of the two waveforms.
                    using (var output = File.Create(file))
                        Assert.Equal(40, new SnapshotCsvWriter(new SlimSnapshot(snapshot), output, null, null, CancellationToken.None).Execute());
                }
                finally
                {
                    // Done in finally so that the handler, which captures this database, never
                    // stays registered on the shared default messenger, even when writing throws.
                    WeakReferenceMessenger.Default.Unregister<ReadSamplesFromDatabaseReqMsg>(recipient);
                }

                // Reading happens after the handler is gone, so the reader gets everything from
                // the file. Unlike AssertSameWaveforms, the test also checks the snapshot's own
                // time stamp.
                var read = new Snapshot();
                using (var reader = new SnapshotCsvReader(file, read, CancellationToken.None))
                    Assert.True(reader.Load());
                AssertSameWaveforms(snapshot, read);
                Assert.Equal(snapshot.TimeStamp, read.TimeStamp);
            }
        }

        [Fact]
        public void ASnapshotExportedByWaveformToCsvIsImportedByCsvToWaveform()
        {
            // The writer is given ';' as its separator; the reader gets no separator and has to
            // handle it from the file.
            var snapshot = TwoWaveforms();
            var file = Path.Combine(folder, "export.csv");
            using (var output = File.Create(file))
                Assert.True(WaveformToCsv.SaveSnaphostToStream(output, snapshot, ';'));

            var read = new Snapshot();
            using (var input = File.OpenRead(file))
                Assert.True(CsvToWaveform.LoadSnapshotFromStream(input, read));
            AssertSameWaveforms(snapshot, read);
        }

        [Fact]
        public void WaveformsOfDifferentTraceTypesAreReadFromTheirOwnColumns()
        {
            // The envelope reuses the 40 floats of Samples(1), counted as 20 samples, next to a
            // plain waveform. Written with ',', each trace type must be read back from its own
            // columns.
            var envelope = NewWaveform(SelmetraWaveformID.PERSISTANCE_PLOT_B, SourceChannelID.B, Samples(1));
            envelope.TraceType = (short)TraceType.Envelope;
            envelope.NumberOfSamples = 20; // a minimum and a maximum per sample
            var snapshot = NewSnapshot(NewWaveform(SelmetraWaveformID.INPUTA, SourceChannelID.A, Samples(-2)), envelope);
            var file = Path.Combine(folder, "mixed.csv");
            using (var output = File.Create(file))
                Assert.True(WaveformToCsv.SaveSnaphostToStream(output, snapshot, ','));

            // Both readers must restore both waveforms, the envelope's sample count included.
            foreach (var read in ReadWithBothReaders(file))
                AssertSameWaveforms(snapshot, read);
        }

        [Fact]
        public void ACsvFileWithDecimalCommasAndSemicolonSeparatorsIsRead()
        {
            var snapshot = TwoWaveforms();
            var file = Path.Combine(folder, "decimal-commas.csv");
            // Convert returns the CSV text. Replacing every '.' turns 0.25 into 0,25; with ';' as
            // the cell separator, the comma can then only be a decimal mark.
            File.WriteAllText(file, WaveformToCsv.Convert(snapshot, ';').Replace('.', ','));

            foreach (var read in ReadWithBothReaders(file))
                AssertSameWaveforms(snapshot, read);
        }

        [Fact]
        public void ThreeWaveformsWithoutDivisionsCellsAreRead()
        {
            var csv = WaveformToCsv.Convert(NewSnapshot(
                NewWaveform(SelmetraWaveformID.INPUTA, SourceChannelID.A, Samples(0)),
                NewWaveform(SelmetraWaveformID.INPUTB, SourceChannelID.B, Samples(1)),
                NewWaveform(SelmetraWaveformID.INPUTC, SourceChannelID.C, Samples(2))), ',');
            var file = Path.Combine(folder, "no-divisions.csv");
            // the X Size and Y Size rows of an older file: no divisions cells
            File.WriteAllText(file, Regex.Replace(csv, "([XY] Size,[^,]+),[^,\n]+", "$1"));

            foreach (var read in ReadWithBothReaders(file))
                Assert.All(read.Waveforms, w => Assert.Equal((12, 10), (w.XDivisions, w.YDivisions)));
        }

        /// <summary>
        /// Each case is a line the writer produces and one bad replacement: an unknown type, a
        /// negative X scale, a time that does not parse, and a sample count far above the 40
        /// samples actually present.
        /// </summary>
        [Theory]
        [InlineData("Type,Waveform", "Colour,Waveform")]
        [InlineData("X Scale,5E-01", "X Scale,-5E-01")]
        [InlineData("Time,07:08:09", "Time,7 past 8")]
        [InlineData("X Size,40,12", "X Size,400000,12")]
        public void ACsvFileWithABadLineIsRefused(string line, string badLine)
        {
            // Loading the unaltered file first shows that the failure below comes only from the
            // one changed line.
            var csv = WaveformToCsv.Convert(NewSnapshot(NewWaveform(SelmetraWaveformID.INPUTA, SourceChannelID.A, Samples(0))), ',');
            var file = Path.Combine(folder, "bad.csv");
            File.WriteAllText(file, csv);
            using (var reader = new SnapshotCsvReader(file, new Snapshot(), CancellationToken.None))
                Assert.True(reader.Load());

            // Proves the line exists as written and ends with "\n". Without this, Replace could
            // change nothing and the test would check an unchanged file.
            Assert.Contains(line + "\n", csv);
            File.WriteAllText(file, csv.Replace(line + "\n", badLine + "\n"));
            using (var reader = new SnapshotCsvReader(file, new Snapshot(), CancellationToken.None))
                Assert.False(reader.Load());
        }

        [Fact]
        public void AnEncodedTitleDecodesBackAndTheGermanAndFrenchTitlesDecodeToo()
        {
            // Encoding gives the English title. Decoding must accept it, the German and French
            // forms, extra spaces, and '?' in place of accented letters. "Kanal C" is refused, and
            // SpectrumTraceA has no title, so encoding it gives null.
            var codec = new CsvTitleCodec();
            var title = codec.EncodeTitle(SelmetraWaveformID.REFERENCE_C);
            Assert.Equal("Reference C", title);
            foreach (var translated in new[] { title, "Referenz C", "Référence  C ", "R?f?rence C" })
            {
                // The title goes in as the assertion message, so a failure names the form that was
                // not decoded.
                Assert.True(codec.DecodeTitle(translated, out var channel, out var waveform), translated);
                Assert.Equal((SourceChannelID.C, SelmetraWaveformID.REFERENCE_C), (channel, waveform));
            }

            Assert.False(codec.DecodeTitle("Kanal C", out _, out _));
            Assert.Null(codec.EncodeTitle(SelmetraWaveformID.SpectrumTraceA));
        }
    }
}
