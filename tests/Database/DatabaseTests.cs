/*
 * Exercises the SQLite database through a subclass of Database that calls Open and exposes its
 * SelmetraDb context. Every test works in its own temporary folder, deleted on Dispose. Before
 * each open and at the end, the selmetraEntities registration in SimpleIoc.Default is cleared so
 * that every open starts without one. The tests cover a snapshot round trip, a new file upgraded
 * to version 14, a version 11 file whose raw counts become values, and the failure to open when no
 * template can be found.
 */
using System;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using GalaSoft.MvvmLight.Ioc;
using Selmetra.TORRAFEN.Common;
using Selmetra.TORRAFEN.DatabaseControl;
using Xunit;

namespace TORRAFEN.Tests
{
    public class DatabaseTests : IDisposable
    {
        /// <summary>Opens a database file the way the storage subsystem's database does.</summary>
        private class OpenedDatabase : Database
        {
            public OpenedDatabase(string path)
            {
                Open(path);
            }

            /// <summary>
            /// Exposes the protected context so the tests can query and add entities.
            /// </summary>
            public selmetraEntities Context => SelmetraDb;
        }

        private readonly string folder = Path.Combine(Path.GetTempPath(), "torrafen-db-" + Guid.NewGuid());

        public DatabaseTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            SimpleIoc.Default.Unregister<selmetraEntities>();
            Directory.Delete(folder, true);
        }

        private OpenedDatabase Open(string path)
        {
            // Clears any context left registered by an earlier open in the same test, e.g. between
            // the write and the read-back.
            SimpleIoc.Default.Unregister<selmetraEntities>();
            return new OpenedDatabase(path);
        }

        [Fact]
        public void ASnapshotIsSavedAndReadBack()
        {
            var path = Path.Combine(folder, "selmetra.sqlite");
            var samples = Enumerable.Range(0, 300).Select(i => (float)Math.Sin(i / 10.0)).ToArray();
            // Read after SaveChanges, when the store has assigned the key.
            long id;
            using (var db = Open(path))
            {
                var snapshot = new Snapshot { TimeStamp = new DateTime(2024, 5, 6, 7, 8, 9), Title = "motor", Comments = "check", New = true, HasScreen = false, IsReplay = false, Screen = new byte[] { 1, 2, 3 } };
                snapshot.SetInstrument(new DetectedDeviceInfo(null, null, DeviceIdLegacy.NULL));
                snapshot.Setups.Add(new Setup { TimeStamp = DateTime.Now, Description = "setup 1", Number = 1, ContentType = 2, Data = new byte[] { 9, 8, 7 }, InstrumentType = "T190" });
                var waveform = new Waveform();
                waveform.Initialize();
                waveform.SetChannel(SelmetraSourceChannelID.InputA);
                waveform.TraceType = (short)TraceType.Waveform;
                waveform.XResolution = 0.001;
                waveform.NumberOfSamples = samples.Length;
                waveform.SetSamples(DbConverter.FloatToByteArray(samples));
                snapshot.Waveforms.Add(waveform);
                db.Context.AddToSnapshots(snapshot);
                db.Context.AddToIdentifications(new Identification { Model = "T190", SoftwareVersion = "1.2.3", CreationDate = DateTime.Now, Languages = "en" });
                db.Context.SaveChanges();
                id = snapshot.SnapshotId;
            }

            // A second instance reads the file anew, so the assertions see what was stored on
            // disk, not the first context's objects.
            using (var db = Open(path))
            {
                var snapshot = db.Context.Snapshots.Single(s => s.SnapshotId == id);
                Assert.Equal("motor", snapshot.Title);
                Assert.Equal(new byte[] { 1, 2, 3 }, snapshot.Screen);
                Assert.Equal(new byte[] { 9, 8, 7 }, snapshot.Setups.Single().Data);
                Assert.Equal("1.2.3", db.Context.Identifications.Single().SoftwareVersion);
                var stored = snapshot.Waveforms.Single();
                Assert.Equal((short)SelmetraSourceChannelID.InputA.Normalize(), stored.Channel);
                // The samples are compared as bytes, so the floats must come back bit for bit.
                Assert.Equal(DbConverter.FloatToByteArray(samples), stored.GetSamples());
            }
        }

        [Fact]
        public void ANewDatabaseIsUpgradedFromTheTemplateVersion()
        {
            using (var db = Open(Path.Combine(folder, "new.sqlite")))
            {
                var versions = db.Context.Versions.Select(v => v.Number).ToList();
                // Version 12 is expected among the recorded versions, and 14 is expected as the
                // highest.
                Assert.Contains(12, versions);
                Assert.Equal(14, versions.Max());
            }
        }

        [Fact]
        public void AVersion11DatabaseIsUpgradedAndItsCountsBecomeValues()
        {
            var path = Path.Combine(folder, "old.sqlite");
            // The template shipped beside the test assembly serves as the starting file, which the
            // next command marks as version 11.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Database", "selmetra.sqlite"), path);
            // Four int32 counts, each turned into four bytes by BitConverter, give the 16-byte
            // Samples blob.
            var counts = new[] { 2, -100, 4, 1000 }.SelectMany(BitConverter.GetBytes).ToArray();
            // a file of version 11: its samples are raw int32 counts
            using (var conn = new SQLiteConnection($"Data Source={path}"))
            using (var cmd = new SQLiteCommand("UPDATE Version SET Number = 11; INSERT INTO Snapshot(SnapshotId, Title) VALUES (1, 'old'); " +
                                               "INSERT INTO Waveform(SnapshotId, YZero, YResolution, Invalid, UnderLoad, OverLoad, NumberOfSamples, Samples) VALUES (1, 0.5, 0.25, 7, -100, 1000, 4, @samples)", conn))
            {
                conn.Open();
                cmd.Parameters.AddWithValue("@samples", counts);
                cmd.ExecuteNonQuery();
            }

            using (var db = Open(path))
            {
                var samples = DbConverter.ByteArrayToFloatArray(db.Context.Waveforms.Single().GetSamples());
                // With YZero 0.5 and YResolution 0.25, the count 2 gives 0.5 + 2 × 0.25 = 1.0 and
                // the count 4 gives 1.5. The counts equal to UnderLoad (-100) and OverLoad (1000)
                // are expected as NaN.
                Assert.Equal(new[] { 1.0f, float.NaN, 1.5f, float.NaN }, samples);
                Assert.Equal(14, db.Context.Versions.Max(v => v.Number));
            }
        }

        [Fact]
        public void WithoutTheTemplateNoDatabaseIsOpened()
        {
            var start = Environment.CurrentDirectory;
            // The current directory is switched to the empty temporary folder, from which the test
            // expects Open to find no template.
            Environment.CurrentDirectory = folder;
            try
            {
                Assert.ThrowsAny<Exception>(() => Open(Path.Combine(folder, "none.sqlite")));
                // A failed open must leave no file behind.
                Assert.False(File.Exists(Path.Combine(folder, "none.sqlite")));
            }
            finally
            {
                // Restored in finally, because the current directory is process-wide and later
                // tests depend on it.
                Environment.CurrentDirectory = start;
            }
        }
    }
}
