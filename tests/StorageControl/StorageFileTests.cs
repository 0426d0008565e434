/*
 * Exercises the storage subsystem's save and open paths end to end. Each test stores snapshots
 * through the host, or writes hand-made files, saves them to the database, a .torrafen archive,
 * CSV or image files, then opens files and compares the snapshots that come back. Open returns
 * only snapshots that are new in the database, so a refused or skipped file shows up as an empty
 * result, while the recorded messages and raised events show how the subsystem reacted. xUnit
 * builds a new instance per test, so each test gets its own host and temporary database, released
 * in Dispose.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Selmetra.TORRAFEN.BuildingBlocks.EventHandling;
using Selmetra.TORRAFEN.DatabaseControl;
using ExtraInfoTypeHelper = Selmetra.TORRAFEN.SubsystemControl.Defines.ExtraInfoTypeHelper;
using SnapshotCsvWriter = Selmetra.TORRAFEN.SubsystemControl.Classes.SnapshotCsvWriter;
using Xunit;

namespace TORRAFEN.Tests
{
    /// <summary>
    /// Saving snapshots to the database and to files, and opening files into the database, through the
    /// storage subsystem.
    /// </summary>
    public class StorageFileTests : IDisposable
    {
        private readonly StorageControlHost host = new StorageControlHost();

        public void Dispose() => host.Dispose();

        [Fact]
        public void ASnapshotSavedToTheDatabaseIsKeptWithItsReplays()
        {
            var snapshot = host.AddSnapshot(true);
            // The stored snapshot still has New set, which counts as unsaved.
            Assert.True(host.Storage.CheckForUnsavedSnapshots());

            // The ready event is checked right after the call, so the handler raises it before
            // returning.
            host.Control.OnSaveToDatabase(null, new ParameterEventArgs(new List<SlimSnapshot> { snapshot }));

            Assert.Contains("SaveToDatabaseReadyEvent", host.Raised);
            // Reloading over the same database shows that the New flags were cleared in the
            // database, not only in memory.
            host.Load();
            Assert.False(host.Storage.CheckForUnsavedSnapshots());
            var stored = host.All();
            Assert.Equal(2, stored.Length);
            Assert.All(stored, s => Assert.False(s.New));
            // The replay with index 1 is the one AddSnapshot gave the doubled sine.
            Assert.Equal(StorageControlHost.Samples(200, 2), StorageControlHost.SamplesOf(stored.Single(s => s.ReplayIndex == 1)));
        }

        [Fact]
        public void ASnapshotSavedToATorrafenFileIsOpenedAgainWithItsReplays()
        {
            var snapshot = host.AddSnapshot(true);
            var path = host.Save(snapshot, "motor.torrafen");

            // Both master and replay come back, ordered by id, so the master is first.
            var opened = host.Open(path);

            Assert.Equal(2, opened.Length);
            var (main, replay) = (opened[0], opened[1]);
            // IsReplay is true because AddSnapshot(true) marks the master itself as a replay, and
            // the archive keeps that flag.
            Assert.Equal(("motor", "check", snapshot.TimeStamp, true), (main.Title, main.Comments, main.TimeStamp, main.IsReplay));
            Assert.Equal(snapshot.Screen, main.Screen);
            Assert.Equal(StorageControlHost.Samples(200, 1), StorageControlHost.SamplesOf(main));
            // The reopened child points to the reopened master's new id, not to the original
            // master's.
            Assert.Equal((1L, main.SnapshotId, true), (replay.ReplayIndex, replay.ReplayId, replay.HasScreen));
            Assert.Equal(StorageControlHost.Image(Color.Blue, ImageFormat.Png), replay.Screen);
            Assert.Equal(StorageControlHost.Samples(200, 2), StorageControlHost.SamplesOf(replay));
            Assert.Contains("OpenFromFileReadyEvent", host.Raised);
        }

        [Fact]
        public void ASnapshotSavedToACsvFileIsOpenedAgain()
        {
            var snapshot = host.AddSnapshot(true);
            var path = host.Save(snapshot, "motor.csv");
            // Saving a snapshot with a replay also writes the replay to a second file, named with
            // -1 appended.
            Assert.True(File.Exists(Path.Combine(host.Folder, "motor-1.csv")));

            // Opening only motor.csv gives a single snapshot without a screen; AssertSamples
            // allows for the text rounding.
            var opened = Assert.Single(host.Open(path));

            Assert.False(opened.HasScreen);
            StorageControlHost.AssertSamples(StorageControlHost.Samples(200, 1), opened);
        }

        [Fact]
        public void AFirstVersionSnapshotZipIsOpened()
        {
            // A current CSV export of a snapshot without replays becomes the waveform entry of a
            // hand-built first-version archive.
            var csv = File.ReadAllBytes(host.Save(host.AddSnapshot(false), "v1.csv"));
            var path = Path.Combine(host.Folder, "pump.torrafen");
            using (var zip = new Ionic.Zip.ZipFile())
            {
                // Info.xml supplies the title and a time stamp, but the assertion below expects
                // the CSV's time, which is read after Info.xml and overrides it.
                zip.AddEntry("Info.xml", "<?xml version=\"1.0\" encoding=\"utf-8\"?><Info><Version>1.0</Version><Title>pump</Title>" +
                                         "<Count>0</Count><First>0</First><TimeStamp>2023-1-2-3-4-5</TimeStamp></Info>");
                zip.AddEntry("Waveform.csv", csv);
                zip.Save(path);
            }

            var opened = Assert.Single(host.Open(path));

            // the time of the waveforms' file, read after Info.xml
            Assert.Equal(("pump", new DateTime(2024, 5, 6, 7, 8, 9), false), (opened.Title, opened.TimeStamp, opened.HasScreen));
            StorageControlHost.AssertSamples(StorageControlHost.Samples(200, 1), opened);
        }

        [Fact]
        public void ACurveFileInsideAnFvfFileIsOpened()
        {
            var path = Path.Combine(host.Folder, "old.fvf");
            File.WriteAllBytes(path, StorageTestFiles.Fvf());

            var opened = Assert.Single(host.Open(path));

            // The curve time is kept as an OLE Automation date, so FromOADate converts it for the
            // comparison.
            Assert.Equal(DateTime.FromOADate(StorageTestFiles.CurveTime), opened.TimeStamp);
            var waveform = opened.Waveforms.Single();
            Assert.Equal((short)SelmetraSourceChannelID.InputA.Normalize(), waveform.Channel);
            Assert.Equal((0.02, 2.5), (waveform.XResolution, waveform.YScale));
            // Each raw count becomes the float count times 0.01; a count of 150 reads back as 1.5.
            Assert.Equal(StorageTestFiles.CurveCounts.Select(c => c * 0.01f).ToArray(), StorageControlHost.SamplesOf(opened));
        }

        [Fact]
        public void ASnapshotSavedAsImagesIsOpenedFromTheBitmap()
        {
            var snapshot = host.AddSnapshot(true);
            // Each format is saved once, writing the master as motor and the replay as motor-1.
            foreach (var (extension, format) in new[] { (".png", ImageFormat.Png), (".bmp", ImageFormat.Bmp) })
            {
                host.Save(snapshot, "motor" + extension);
                foreach (var (name, color) in new[] { ("motor", Color.Red), ("motor-1", Color.Blue) })
                {
                    using (var image = new Bitmap(Path.Combine(host.Folder, name + extension)))
                    {
                        Assert.Equal((format.Guid, 320, 240), (image.RawFormat.Guid, image.Width, image.Height));
                        // The pixel at 10,10 identifies the screen: red for the master, blue for
                        // the replay.
                        Assert.Equal(color.ToArgb(), image.GetPixel(10, 10).ToArgb());
                    }
                }
            }

            var bitmap = Path.Combine(host.Folder, "motor.bmp");
            // Opening the bitmap gives one snapshot whose screen is the file's exact bytes.
            var opened = Assert.Single(host.Open(bitmap));

            Assert.True(opened.HasScreen);
            Assert.Equal(File.ReadAllBytes(bitmap), opened.Screen);
        }

        [Fact]
        public void AReplayFolderIsOpenedFromItsFvsFileAsAHiddenMasterWithAChildPerScreen()
        {
            var folder = Directory.CreateDirectory(Path.Combine(host.Folder, "Run7")).FullName;
            File.WriteAllText(Path.Combine(folder, "info.fvs"), "run 7 of the pump");
            File.WriteAllBytes(Path.Combine(folder, "Replay01.png"), StorageControlHost.Image(Color.Red, ImageFormat.Png));
            File.WriteAllBytes(Path.Combine(folder, "Replay02.png"), StorageControlHost.Image(Color.Blue, ImageFormat.Png));

            // Only the two children come back, so the hidden master is not among the listed
            // snapshots; it is fetched below by the id found in a child's comments.
            var children = host.Open(Path.Combine(folder, "info.fvs"));

            Assert.Equal(2, children.Length);
            Assert.All(children, c => Assert.Equal(("Run7", true), (c.Title, c.HasScreen)));
            // Each child's comment names its replay image, and ToDictionary would throw if two
            // children had the same comment.
            var byName = children.ToDictionary(c => ExtraInfoTypeHelper.ExtractComment(c.Comments));
            Assert.Equal(new[] { "Replay 01", "Replay 02" }, byName.Keys.OrderBy(k => k));
            Assert.Equal(StorageControlHost.Image(Color.Blue, ImageFormat.Png), byName["Replay 02"].Screen);
            var master = host.Storage.GetFatSnapshot(ExtraInfoTypeHelper.ExtractYorktownMasterSnapshotID(children[0].Comments));
            Assert.Equal(("Run7", "Hidden"), (master.Title, master.Location));
            Assert.Equal("run 7 of the pump", ExtraInfoTypeHelper.ExtractYorktownReport(master.Comments));
            // The master's comments list its children's ids; they are sorted here to match the
            // id-sorted children.
            Assert.Equal(children.Select(c => c.SnapshotId), ExtraInfoTypeHelper.ExtractYorktownReportChildren(master.Comments).OrderBy(id => id));
        }

        [Fact]
        public void AWaveformCopiedToTheClipboardIsTheCursorRangeAsTabSeparatedCsvRows()
        {
            var snapshot = host.AddSnapshot(false);
            // The writer's text goes to memory instead of the clipboard.
            var output = new MemoryStream();

            // the text CopyWaveformsToClipboard.Run(snapshot, 100, 51) puts on the clipboard: the analyse
            // page's copy with the cursors on samples 100 and 150
            new SnapshotCsvWriter(snapshot, output, null, null, CancellationToken.None,
                separator: '\t', skip: 100, take: 51, writePreamble: false).Execute();

            var text = Encoding.UTF8.GetString(output.ToArray());
            // Splitting on \n and trimming \r accepts either line ending.
            var lines = text.TrimEnd('\r', '\n').Split('\n').Select(l => l.TrimEnd('\r')).ToArray();
            Assert.StartsWith("Title\t", text);
            // The first 18 lines are skipped as the header; take 51 with skip 100 covers samples
            // 100 to 150 inclusive.
            var rows = lines.Skip(18).Select(l => l.Split('\t')).ToArray();
            Assert.Equal(51, rows.Length);
            var expected = StorageControlHost.Samples(200, 1).Skip(100).ToArray();
            // Column 1 holds the value, parsed with the invariant culture; row i is compared with
            // sample 100 + i.
            Assert.All(rows.Select((r, i) => Math.Abs(expected[i] - float.Parse(r[1], CultureInfo.InvariantCulture))), d => Assert.True(d < 1e-6));
        }

        [Fact]
        public void ASetupFileIsOpenedAsASnapshotWithThatSetup()
        {
            var path = Path.Combine(host.Folder, "pump.bin");
            File.WriteAllBytes(path, StorageTestFiles.Setup());

            var opened = Assert.Single(host.Open(path));

            var setup = opened.Setups.Single();
            Assert.Equal(("pump", 3L, "T190"), (setup.Description, setup.Number, setup.InstrumentType));
            // The setup keeps the whole file's bytes as its data.
            Assert.Equal(StorageTestFiles.Setup(), setup.Data);
        }

        [Fact]
        public void TruncatedOrUnreadableFilesAreRefusedWithAMessage()
        {
            // A valid archive, which the list below cuts in half.
            var torrafen = File.ReadAllBytes(host.Save(host.AddSnapshot(false), "motor.torrafen"));
            Directory.CreateDirectory(Path.Combine(host.Folder, "rec"));
            var files = new (string name, byte[] content)[]
            {
                ("half.torrafen", torrafen.Take(torrafen.Length / 2).ToArray()),
                ("half.fvf", StorageTestFiles.Fvf().Take(600).ToArray()),
                ("half.bin", StorageTestFiles.Setup().Take(30).ToArray()),
                ("none.csv", Encoding.UTF8.GetBytes("Title\n")),
                ("old.csv", Encoding.UTF8.GetBytes("Title;Input A\nVersion V1\n")),
                // a recording without its info and data files
                (Path.Combine("rec", "meterrecord.fvr"), Encoding.UTF8.GetBytes("meter recording")),
            };
            foreach (var (name, content) in files)
            {
                File.WriteAllBytes(Path.Combine(host.Folder, name), content);
            }

            // None of the broken files yields a snapshot.
            Assert.Empty(host.Open(files.Select(f => Path.Combine(host.Folder, f.name)).ToArray()));

            // Messages arrive on the message control's own thread, so the test waits for one per
            // file.
            StorageControlHost.WaitFor(() => host.Messages.Count == files.Length, "a message per file");
            // Exactly one message is InvalidCsvFormat; all the others are InvalidSelmetraViewFile.
            Assert.Equal(new[] { "InvalidCsvFormat" }, host.Messages.Where(m => m != "InvalidSelmetraViewFile"));
        }

        [Fact]
        public void FilesOfUnknownKindAreSavedAsTorrafenFilesAndMissingOrUnknownFilesPassedOverWhenOpening()
        {
            // An unknown extension is saved with .torrafen appended, so nothing exists under the
            // path returned.
            var saved = host.Save(host.AddSnapshot(false), "motor.xyz");
            Assert.False(File.Exists(saved));
            File.WriteAllText(Path.Combine(host.Folder, "notes.xyz"), "notes");

            // A missing file, a file of unknown kind and the saved archive; only the archive
            // yields a snapshot.
            var opened = host.Open(Path.Combine(host.Folder, "gone.torrafen"), Path.Combine(host.Folder, "notes.xyz"), saved + ".torrafen");

            Assert.Equal("motor", Assert.Single(opened).Title);
            Assert.Contains("OpenFromFileReadyEvent", host.Raised);
            // Messages would arrive on another thread, so a short pause gives any of them time to
            // appear before asserting there are none.
            Thread.Sleep(200);
            Assert.Empty(host.Messages);
        }
    }
}
