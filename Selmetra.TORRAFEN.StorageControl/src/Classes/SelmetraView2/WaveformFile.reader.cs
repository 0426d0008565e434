/*
 * Restores waveform metadata and samples for a snapshot and its replays from a directory. Summary
 * files are loaded first and copied into each snapshot's waveforms. A read request is then built
 * for every waveform's samples file, so the total byte count is known before reading and progress
 * can be reported as one fraction. Each file is read whole into memory and attached with
 * `SetSamples`.
 */
namespace Selmetra.TORRAFEN.StorageControl.Classes.SelmetraView2
{
    using Selmetra.TORRAFEN.Common.ProgressMonitoring;
    using Selmetra.TORRAFEN.DatabaseControl;
    using Selmetra.TORRAFEN.Logger;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading;

    internal class WaveformFileReader : IWaveformFileReader
    {
        private readonly ILogger log = Log.ForContext<WaveformFileReader>();
        private readonly WaveformFileName names = new WaveformFileName();
        private readonly IProgressSet progress;

        public WaveformFileReader(IProgressConfigurator progressCfg)
        {
            this.progress = progressCfg.AddSegment(null);
        }

        /// <summary>
        /// Always returns true; failures surface as exceptions. Building the requests reads every
        /// file length up front, so a missing samples file throws before any sample data is read.
        /// Replays without a `ReplayIndex` are logged and left without samples.
        /// </summary>
        public bool Load(DatabaseControl.Snapshot snapshot, DatabaseControl.Snapshot[] replays, string directory, CancellationToken cancel)
        {
            var sinfo = WaveformSummaryFile.Load(Path.Combine(directory, names.Summary()));
            WaveformSummaryConvertor.SaveToSnapshot(sinfo, snapshot);

            var requests = new List<LoadSamplesRequest>();

            foreach (var (wf, idx) in snapshot.WaveformsIndexed())
            {
                var path = Path.Combine(directory, names.Samples(idx));
                requests.Add(new LoadSamplesRequest(wf, path));
            }

            if (replays != null)
            {
                foreach (var replay in replays)
                {
                    if (replay.ReplayIndex is long ridx)
                    {
                        var rsinfo = WaveformSummaryFile.Load(Path.Combine(directory, names.ReplaySummary(ridx)));
                        WaveformSummaryConvertor.SaveToSnapshot(rsinfo, replay);

                        foreach (var (wf, idx) in replay.WaveformsIndexed())
                        {
                            var path = Path.Combine(directory, names.ReplaySamples(ridx, idx));
                            requests.Add(new LoadSamplesRequest(wf, path));
                        }
                    }
                    else
                    {
                        this.log.Error("ReplayIndex not set");
                    }
                }
            }

            var progressCalculator = new ProgressCalculator(requests.Sum(a => a.Length), 0);

            foreach (var req in requests)
            {
                using (var stream = File.OpenRead(req.FilePath))
                {
                    // Cancellation is checked once per file before reading, not between chunks.
                    if (cancel.IsCancellationRequested)
                    {
                        throw new OperationCanceledException();
                    }

                    var target = new byte[req.Length];

                    var offset = 0;
                    int cnt;

                    do
                    {
                        // Reads in chunks of at most 1,000,000 bytes. For a 2,500,000-byte file
                        // the chunks are 1,000,000, 1,000,000 and 500,000. The next request has
                        // length 0, `Read` returns 0, and the loop ends.
                        var length = Math.Min(1_000_000, (int)(req.Length - offset));
                        cnt = stream.Read(target, offset, length);
                        offset += cnt;
                        progressCalculator.Processed += cnt;
                        this.progress.SetProgress(progressCalculator.Progress);
                    }
                    while (cnt > 0);

                    req.Waveform.SetSamples(target);
                }
            }

            return true;
        }

        /// <summary>
        /// Records the file length when it is created, and that length sizes the buffer. A file
        /// that shrinks afterwards leaves the tail of the buffer zero-filled.
        /// </summary>
        private class LoadSamplesRequest
        {
            public readonly DatabaseControl.Waveform Waveform;
            public readonly string FilePath;
            public readonly long Length;

            public LoadSamplesRequest(DatabaseControl.Waveform waveform, string filePath)
            {
                this.Waveform = waveform;
                this.FilePath = filePath;
                this.Length = new FileInfo(filePath).Length;
            }
        }
    }
}
