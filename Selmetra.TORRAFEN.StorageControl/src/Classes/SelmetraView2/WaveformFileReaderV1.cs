/*
 * Loads waveforms from the CSV layout: Waveform.csv for the main snapshot and WaveformN.csv for
 * each replay, each parsed into its snapshot by `SnapshotCsvReader`. `Load` builds the file list,
 * gives each file a progress group weighted by its size, runs every reader, and disposes all
 * readers in `finally`. The list is cleared there, so each instance supports one `Load`; a later
 * call fails inside the try block and returns false.
 */
namespace Selmetra.TORRAFEN.StorageControl.Classes.SelmetraView2
{
    using Selmetra.TORRAFEN.Common.ProgressMonitoring;
    using Selmetra.TORRAFEN.DatabaseControl;
    using Selmetra.TORRAFEN.Logger;
    using Selmetra.TORRAFEN.SubsystemControl.Classes;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading;

    internal class WaveformFileReaderV1 : IWaveformFileReader
    {
        private readonly IProgressConfigurator progressCfg;
        private readonly ILogger log = Log.ForContext<WaveformFileReaderV1>();
        private List<WaveformFile> files = new List<WaveformFile>();

        public WaveformFileReaderV1(IProgressConfigurator progressCfg)
        {
            this.progressCfg = progressCfg;
        }

        /// <summary>
        /// Returns false after logging for any failure, including a reader that returns false.
        /// Cancellation is rethrown instead.
        /// </summary>
        public bool Load(Snapshot snapshot, Snapshot[] replays, string directory, CancellationToken cancellation)
        {
            bool result;

            try
            {
                this.CreateListOfWaveformFiles(snapshot, replays, directory, cancellation);
                this.AttachProgressMonitor();

                foreach (var file in this.files)
                {
                    if (!file.Reader.Load())
                    {
                        throw new Exception("error reading " + file.Reader.FilePath);
                    }
                }

                result = true;
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                this.log.Error(ex, "Load failed");
                result = false;
            }
            finally
            {
                // Takes the list and nulls the field in one step, so the readers are disposed
                // exactly once.
                var files = Interlocked.Exchange(ref this.files, null);

                if (files != null)
                {
                    foreach (var file in files)
                    {
                        file.Dispose();
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Each file's share is its length over the total. For files of 100, 300 and 600 bytes the
        /// shares are 0.1, 0.3 and 0.6. With a total of zero, no monitors are attached.
        /// </summary>
        private void AttachProgressMonitor()
        {
            long totalSize = this.files.Sum(a => a.Length);

            if (totalSize > 0)
            {
                foreach (var file in this.files)
                {
                    var child = this.progressCfg.AddSegmentGroup(new ProgressSegmentSize((float)file.Length / totalSize));
                    file.AttachProgressMonitor(child);
                }
            }
        }

        /// <summary>
        /// A main file that cannot be opened aborts the load. Replay files are tried for every
        /// number from the first replay's index to the last replay's index and paired with replays
        /// by position. With indices 2 to 4, Waveform2.csv goes to `replays[0]`, Waveform3.csv to
        /// `replays[1]` and Waveform4.csv to `replays[2]`.
        /// </summary>
        private void CreateListOfWaveformFiles(Snapshot snapshot, Snapshot[] replays, string directory, CancellationToken cancellation)
        {
            string fileName = Path.Combine(directory, "Waveform.csv");

            if (!WaveformFile.TryCreate(fileName, snapshot, cancellation, out var file))
            {
                throw new Exception("file " + fileName + " not found");
            }

            this.files.Add(file);

            if (replays != null && replays.Length > 0 && replays[0] != null)
            {
                if (replays[0].ReplayIndex != null)
                {
                    int snapshotIdx = 0;
                    for (int reader = (int)replays[0].ReplayIndex; reader <= replays[replays.Length - 1].ReplayIndex; ++reader)
                    {
                        string readerFile = string.Format("Waveform{0}.csv", reader);
                        // A replay file that fails is skipped, but `snapshotIdx` still advances,
                        // so the later files stay paired by position.
                        if (WaveformFile.TryCreate(Path.Combine(directory, readerFile), replays[snapshotIdx++], cancellation, out var replayfile))
                        {
                            this.files.Add(replayfile);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Pairs a reader with its file size, which `AttachProgressMonitor` uses as the progress
        /// weight.
        /// </summary>
        private class WaveformFile : IDisposable
        {
            public SnapshotCsvReader Reader { get; }
            public long Length { get; }

            private static readonly ILogger Log = Selmetra.TORRAFEN.Logger.Log.ForContext<WaveformFile>();

            public static bool TryCreate(string filePath, Snapshot snapshot, CancellationToken cancellation, out WaveformFile file)
            {
                try
                {
                    // Any failure, such as a missing file when its length is read, is logged with
                    // the path and reported as false instead of thrown.
                    var fi = new FileInfo(filePath);
                    file = new WaveformFile(new SnapshotCsvReader(filePath, snapshot, cancellation), fi.Length);
                    return true;
                }
                catch (Exception ex)
                {
                    Log.Error(ex, filePath);
                    file = null;
                    return false;
                }
            }

            public void AttachProgressMonitor(IProgressConfigurator progress)
            {
                this.Reader.AttachProgressMonitor(progress);
            }

            private WaveformFile(SnapshotCsvReader reader, long length)
            {
                this.Reader = reader;
                this.Length = length;
            }

            public void Dispose()
            {
                this.Reader?.Dispose();
            }
        }
    }
}
