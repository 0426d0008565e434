/*
 * Writes one snapshot and its nested snapshots to filePath. Info, screen, setup and waveform files
 * are built in a temporary directory, which is then zipped into the target file. The constructor
 * registers one progress segment per step, in the order Execute runs them. The zip segment reads
 * the zipper's progress lazily through ZipProgress.
 */
using System;
using System.Threading;

using Selmetra.TORRAFEN.Common;
using Selmetra.TORRAFEN.Common.ProgressMonitoring;
using Selmetra.TORRAFEN.DatabaseControl;
using Selmetra.TORRAFEN.Logger;
using Selmetra.TORRAFEN.StorageControl.Classes.SelmetraView2;
using Selmetra.TORRAFEN.StorageControl.Classes.Zip;

namespace Selmetra.TORRAFEN.StorageControl.Classes.SelmetraView2
{
    internal class Fv2Writer
    {
        private readonly ILogger log = Log.ForContext<Fv2Writer>();
        private readonly string filePath;
        private readonly SlimSnapshot snapshot;
        private readonly SlimSnapshot[] nestedSnapshots;
        private readonly CancellationToken cancellation;
        private readonly IProgressSet infoProgress, screenProgress, setupProgress;
        private readonly IProgressConfigurator waveformsProgressContainer;
        private DirectoryZipper zip;
        private TempDirectory temp;

        /// <summary>
        /// Reads 0 until Execute creates the zipper, so the zip segment shows no progress during
        /// the earlier steps.
        /// </summary>
        private float ZipProgress => zip?.Progress ?? 0;
        
        /// <summary>
        /// Only the waveform group and the zip segment are given explicit sizes, 0.3 and 0.6; the
        /// info, screen and setup segments take whatever size AddSegment gives them.
        /// </summary>
        public Fv2Writer(string filePath, SlimSnapshot snapshot, SlimSnapshot[] nestedSnapshots, IProgressConfigurator progressCfg, CancellationToken cancellation)
        {
            infoProgress = progressCfg.AddSegment();
            screenProgress = progressCfg.AddSegment();
            setupProgress = progressCfg.AddSegment();
            waveformsProgressContainer = progressCfg.AddSegmentGroup(new ProgressSegmentSize(0.3f));
            progressCfg.AddSegment(() => ZipProgress, new ProgressSegmentSize(0.6f));

            this.filePath = filePath;
            this.snapshot = snapshot;
            this.cancellation = cancellation;
            this.nestedSnapshots = nestedSnapshots;
        }

        public void Execute()
        {
            // The directory is also kept in temp for the waveform writer. It is disposed when
            // Execute returns or throws, after the zip has been written.
            using var dir = temp = TempDirectory.Create(true);
            log.Debug("building torrafen file in directory " + temp.Path);

            log.Debug("save info");
            new InfoFile().Save(snapshot, nestedSnapshots, temp.Path);
            infoProgress.SetProgress(1);

            log.Debug("save screen");
            ScreenFile.Save(snapshot, nestedSnapshots, temp.Path);
            screenProgress.SetProgress(1);

            log.Debug("save setup");
            SetupFile.Save(snapshot, temp.Path);
            setupProgress.SetProgress(1);

            using (new LogExecutionTime("save waveforms", log))
            {
                // Cancellation reaches only the waveform writer and the zipper, so the info,
                // screen and setup steps always run to the end.
                var wfWriter = new WaveformFileWriter(temp, snapshot, nestedSnapshots, waveformsProgressContainer, cancellation);
                wfWriter.Execute();
            }

            using (new LogExecutionTime("save zip", log))
            {
                zip = new DirectoryZipper(temp.Path, filePath, cancellation);
                zip.Execute();
            }

            log.Debug("save finished");
        }
    }
}
