/*
 * Writes a snapshot's and its replays' waveforms into a temporary directory as a summary file plus
 * one samples file per waveform. The file names come from `WaveformFileName`, the same name source
 * the reader uses. `Execute` first moves every waveform's compressed samples into `samplesByWave`
 * and detaches them from the waveforms. It then writes the main snapshot and then each indexed
 * replay, with progress driven by a shared calculator whose total is every sample byte.
 */
namespace Selmetra.TORRAFEN.StorageControl.Classes.SelmetraView2
{
    using Selmetra.TORRAFEN.Common.ProgressMonitoring;
    using Selmetra.TORRAFEN.Logger;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using SlimWaveform = DatabaseControl.SlimWaveform;

    using ILogger = Logger.ILogger;

    internal class WaveformFileWriter
    {
        private readonly TempDirectory temp;
        private readonly DatabaseControl.SlimSnapshot snapshot;
        private readonly DatabaseControl.SlimSnapshot[] replays;
        private readonly CancellationToken cancellation;
        private readonly ILogger log = Log.ForContext<WaveformFileWriter>();
        /// <summary>
        /// Keyed by `WaveformId` across the main snapshot and all replays. A repeated id makes
        /// `Add` throw, which also makes a second `Execute` on the same instance fail.
        /// </summary>
        private readonly Dictionary<long, byte[]> samplesByWave = new Dictionary<long, byte[]>();
        private readonly IProgressSet progress;
        private readonly ProgressCalculator progressCalculator = new ProgressCalculator(0, 0);
        private readonly WaveformFileName names = new WaveformFileName();

        public WaveformFileWriter(
            TempDirectory temp,
            DatabaseControl.SlimSnapshot snapshot,
            DatabaseControl.SlimSnapshot[] replays,
            IProgressConfigurator progressCfg,
            CancellationToken cancellation)
        {
            this.temp = temp;
            this.snapshot = snapshot;
            this.replays = replays;
            this.cancellation = cancellation;
            this.progress = progressCfg.AddSegment(null);
        }

        public void Execute()
        {
            this.LoadSamples();

            // Set only after `LoadSamples`, since the total is the combined length of the
            // collected sample arrays.
            this.progressCalculator.Total = this.samplesByWave.Values.Sum(a => a.Length);

            // Write info about main snapshot + its waveforms
            this.SaveSummary(this.snapshot, this.names.Summary());
            this.SaveSamples(this.snapshot, null);

            // Write info about replay snapshot + its waveforms
            if (this.replays != null)
            {
                foreach (var replay in this.replays)
                {
                    if (replay.ReplayIndex is long ridx)
                    {
                        this.SaveSummary(replay, this.names.ReplaySummary(ridx));
                        this.SaveSamples(replay, ridx);
                    }
                    else
                    {
                        // This replay's samples still count toward the total, so only the final
                        // `SetProgress(1)` completes the progress.
                        this.log.Error("ReplayIndex not set");
                    }
                }
            }

            // Forces completion, which also covers the case where there were no sample bytes at
            // all.
            this.progress.SetProgress(1);
        }

        private void LoadSamples()
        {
            foreach (var wf in this.snapshot.Waveforms)
            {
                this.samplesByWave.Add(wf.WaveformId, wf.CompressedSamples);
                wf.DetachSamples();
            }

            if (this.replays != null)
            {
                foreach (var replay in this.replays)
                {
                    foreach (var wf in replay.Waveforms)
                    {
                        this.samplesByWave.Add(wf.WaveformId, wf.CompressedSamples);
                        wf.DetachSamples();
                    }
                }
            }
        }

        private void SaveSummary(DatabaseControl.SlimSnapshot snap, string fileName)
        {
            string filepath = Path.Combine(this.temp.Path, fileName);
            var summary = new WaveformSummary();
            WaveformSummaryConvertor.LoadFromSnapshot(summary, snap);
            WaveformSummaryFile.Save(summary, filepath, this.cancellation);
        }

        /// <summary>
        /// The file index is the waveform's position in the `Waveforms` list. An empty sample array
        /// still produces an empty file. Cancellation is checked before each chunk, so a partly
        /// written file can remain.
        /// </summary>
        private void SaveSamples(DatabaseControl.SlimSnapshot snap, long? replayIdx)
        {
            var waveforms = snap.Waveforms;

            for (int idx = 0; idx < waveforms.Count; ++idx)
            {
                var waveform = waveforms[idx];

                string fileName = replayIdx.HasValue
                    ? this.names.ReplaySamples(replayIdx.Value, idx)
                    : this.names.Samples(idx);

                using (var stream = File.Create(Path.Combine(this.temp.Path, fileName)))
                {
                    var bytes = this.samplesByWave[waveform.WaveformId];
                    const int MaxWriteSize = 1_000_000;

                    for (int offset = 0; offset < bytes.Length;)
                    {
                        if (this.cancellation.IsCancellationRequested)
                        {
                            throw new OperationCanceledException();
                        }

                        // Clamps the chunk to the remaining bytes: 2,300,000 bytes are written as
                        // 1,000,000, 1,000,000 and 300,000.
                        var length = System.Math.Min(offset + MaxWriteSize, bytes.Length) - offset;
                        stream.Write(bytes, offset, length);

                        this.progressCalculator.Processed += length;
                        offset += length;
                        this.progress.SetProgress(this.progressCalculator.Progress);
                    }
                }
            }
        }
    }
}
