/*
 * Reads a packed snapshot file into the database in steps that each feed a progress segment. It
 * unzips into a temporary directory, loads Info.xml, the screens and the setup, then loads the
 * waveforms with a reader chosen by the files present. Last it stores the snapshot and its
 * replays. The constructor registers the progress segments and Execute does the rest; a failed
 * step reports the file invalid and returns false.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using CommunityToolkit.Mvvm.Messaging;
using Selmetra.TORRAFEN.BuildingBlocks.Subsystems;
using Selmetra.TORRAFEN.Common.ProgressMonitoring;
using Selmetra.TORRAFEN.DatabaseControl;
using Selmetra.TORRAFEN.Logger;
using Selmetra.TORRAFEN.StorageControl.Classes.Zip;
using Selmetra.TORRAFEN.StorageControl.Components;
using Selmetra.TORRAFEN.SubsystemControl.Defines;

namespace Selmetra.TORRAFEN.StorageControl.Classes.SelmetraView2
{
    /// <summary>
    /// Opens a snapshot file (.torrafen) written by Fv2Writer, or one of the first version (its
    /// waveforms in Waveform.csv), into the database: the snapshot with its screen, setup and
    /// waveforms, and its replays.
    /// </summary>
    internal class Fv2Reader
    {
        private const string SubsystemId = "StorageControlSubsystem";

        private readonly ILogger log = Log.ForContext<Fv2Reader>();
        private readonly string filePath;
        private readonly IControlCenter controlCenter;
        private readonly SC_DataStorage dataStorage;
        private readonly CancellationToken cancellation;
        private readonly IProgressSet infoProgress, storeProgress;
        private readonly IProgressConfigurator waveformsProgressContainer;
        private FileUnzipper unzipper;

        /// <summary>
        /// Zero until Execute creates the unzipper, so the first segment reads 0 before the unzip
        /// starts.
        /// </summary>
        private float UnzipProgress => unzipper?.Progress ?? 0;

        public Fv2Reader(string filePath, IControlCenter controlCenter, SC_DataStorage dataStorage, IProgressConfigurator progressCfg, CancellationToken cancellation)
        {
            // Segments are added in the order Execute runs its steps: unzip and waveforms each
            // take a 0.4 share, while the info and store segments are added without a size.
            progressCfg.AddSegment(() => UnzipProgress, new ProgressSegmentSize(0.4f));
            infoProgress = progressCfg.AddSegment();
            waveformsProgressContainer = progressCfg.AddSegmentGroup(new ProgressSegmentSize(0.4f));
            storeProgress = progressCfg.AddSegment();

            this.filePath = filePath;
            this.controlCenter = controlCenter;
            this.dataStorage = dataStorage;
            this.cancellation = cancellation;
        }

        /// <summary>
        /// Returns false, after reporting the file as invalid, when it can't be read; a cancel
        /// throws OperationCanceledException.
        /// </summary>
        public bool Execute()
        {
            // The temporary directory is disposed when Execute leaves, by return or by exception,
            // after everything in it has been read.
            using var temp = TempDirectory.Create(true);
            log.Debug("reading " + filePath + " in directory " + temp.Path);

            unzipper = new FileUnzipper(filePath, temp.Path, cancellation);
            var snapshot = new Snapshot
            {
                New = true,
                IsReplay = false,
                ReplayIndex = 0,
                ReplayId = 0,
                TimeStamp = DateTime.Now
            };

            // Info.xml is only read if unzipping succeeded; it sets count and first for the
            // replays.
            if (!unzipper.Execute() || !new InfoFile().Load(snapshot, temp.Path, out int count, out long first))
            {
                return Invalid();
            }

            Snapshot[] replays = null;
            if (count > 0)
            {
                snapshot.IsReplay = true;
                // With count 3 and first 5, three replays get ReplayIndex 5, 6 and 7, each with
                // the snapshot's title and time and its own copy of the default screen image.
                replays = Enumerable.Range(0, count).Select(i => new Snapshot
                {
                    New = true,
                    IsReplay = true,
                    ReplayIndex = first + i,
                    ReplayId = 0,
                    TimeStamp = snapshot.TimeStamp,
                    Title = snapshot.Title,
                    // Replaced by ScreenFile.Load for the replays the file holds a screen for.
                    HasScreen = false,
                    Screen = File.ReadAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Images", "default_screen.bmp"))
                }).ToArray();
            }

            ScreenFile.Load(snapshot, replays, temp.Path);
            SetupFile.Load(snapshot, temp.Path);
            infoProgress.SetProgress(1);

            // Waveforms.json marks a file of the current layout; without it the first-version
            // reader is used.
            IWaveformFileReader reader = File.Exists(Path.Combine(temp.Path, new WaveformFileName().Summary()))
                ? new WaveformFileReader(waveformsProgressContainer)
                : new WaveformFileReaderV1(waveformsProgressContainer);
            if (!reader.Load(snapshot, replays, temp.Path, cancellation))
            {
                return Invalid();
            }

            // The snapshot is saved first, so its replays can name it by its id.
            dataStorage.AddSnapshot(snapshot, false);
            dataStorage.SaveChanges();
            if (replays != null)
            {
                foreach (var replay in replays)
                {
                    // SnapshotId comes from the first SaveChanges; each replay points to the
                    // snapshot through it.
                    replay.ReplayId = snapshot.SnapshotId;
                    dataStorage.AddSnapshot(replay, false);
                }

                dataStorage.SaveChanges();
            }

            storeProgress.SetProgress(1);
            // The one message names only the main snapshot, not its replays.
            WeakReferenceMessenger.Default.Send(SnapshotsCreatedMsg.One(snapshot));
            log.Debug("read " + filePath);
            return true;
        }

        private bool Invalid()
        {
            // Used for every failure from unzipping through waveform loading; nothing has been
            // stored by then.
            log.Warning("invalid snapshot file " + filePath);
            controlCenter.MessageControl.ReportMessage(SubsystemId, MessageID.InvalidSelmetraViewFile.ToString(), true);
            return false;
        }
    }
}
