/*
 * Writes a parent snapshot and any replay snapshots as CSV, one stream per snapshot. Execute first
 * turns every waveform of every snapshot into x/y sample arrays keyed by waveform id. It then
 * writes each snapshot in turn: an 18-row header block built from the waveform metadata, then one
 * data row per sample index within the skip/take window. The sample dictionary and the progress
 * counters are shared by all snapshots of one Execute call, so the progress segment reports over
 * the whole export.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Selmetra.TORRAFEN.BuildingBlocks.Assertion;
using Selmetra.TORRAFEN.Common;
using Selmetra.TORRAFEN.Common.ProgressMonitoring;
using Selmetra.TORRAFEN.DatabaseControl;
using Selmetra.TORRAFEN.SubsystemControl.Defines;
using SelmetraWaveformID = Selmetra.TORRAFEN.DatabaseControl.SelmetraWaveformID;
using SelmetraTraceType = Selmetra.TORRAFEN.DatabaseControl.TraceType;
using SciChart.Charting.Model.DataSeries;
using SciChart.Data.Extensions;

namespace Selmetra.TORRAFEN.SubsystemControl.Classes
{
    public class SnapshotCsvWriter
    {
        private readonly Stream parentStream;
        private readonly SlimSnapshot parent;
        /// <summary>
        /// Paired by index with replays: replay i is written to replayStreams[i], so this array
        /// needs at least as many entries as replays.
        /// </summary>
        private readonly SlimSnapshot[] replays;
        private readonly Stream[] replayStreams;
        private readonly CancellationToken cancellation;
        private readonly char separator;
        /// <summary>
        /// Row window applied to every snapshot: sample indices from skip up to skip + take - 1 are
        /// written, capped by the longest waveform of that snapshot.
        /// </summary>
        private readonly int skip;
        private readonly int take;
        private readonly bool writePreamble;
        private readonly IProgressConfigurator progressCfg;
        /// <summary>
        /// Progress counters: samplesTotal is the sum of all loaded waveforms' sample counts, and
        /// samplesTransferred rises by one per data row written.
        /// </summary>
        private long samplesTotal;
        private long samplesTransferred;

        /// <summary>
        /// Filled by LoadSamples for the parent and all replays together; keyed by waveform id, so
        /// an id that occurs twice across the snapshots makes Dictionary.Add throw.
        /// </summary>
        private readonly Dictionary<long, SamplesXYy> samplesByWaveform = new Dictionary<long, SamplesXYy>();

        public SnapshotCsvWriter(
            SlimSnapshot snapshot, 
            Stream output,
            SlimSnapshot[] replays, 
            Stream[] replayStreams, 
            CancellationToken cancellation,
            char separator = ',',
            int skip = 0,
            int take = int.MaxValue,
            bool writePreamble = true,
            IProgressConfigurator progressCfg = null)
        {
            this.parentStream = output;
            this.parent = snapshot;
            this.replays = replays;
            this.replayStreams = replayStreams;
            this.cancellation = cancellation;
            this.separator = separator;
            this.skip = skip;
            this.take = take;
            this.writePreamble = writePreamble;
            this.progressCfg = progressCfg;
        }

        /// <summary>
        /// Returns the largest row count written to any one stream, not the sum: a parent with 100
        /// rows and replays with 40 and 120 give 120. Call it at most once per instance, because a
        /// second call adds the same waveform ids to the dictionary again, which Dictionary.Add
        /// rejects.
        /// </summary>
        public int Execute()
        {
            var totalWavesWritten = 0;

            // Must come before the total and the writes, since SaveSnapshot looks up each
            // waveform's samples in the dictionary this fills.
            LoadSamples();

            samplesTransferred = 0;
            samplesTotal = samplesByWaveform.Values.Sum(s => s.NumberOfSamples);
            // The progress monitor evaluates the lambda later, and it reads the live counters; the
            // zero check returns 0 instead of dividing by zero when no samples were loaded.
            progressCfg?.AddSegment(() => samplesTotal > 0 ? (float)samplesTransferred / samplesTotal : 0);

            // The parent is written first, then the replays in array order.
            totalWavesWritten = Math.Max(totalWavesWritten, SaveSnapshot(parent, parentStream));
            if (replays != null)
            {
                for (var i = 0; i < replays.Length; i++)
                {
                    totalWavesWritten = Math.Max(totalWavesWritten, SaveSnapshot(replays[i], replayStreams[i]));
                }
            }

            return totalWavesWritten;
        }

        /// <summary>
        /// For each snapshot, the minimum of its instrument X range (0 when the default 0..1 is
        /// used) is the x origin for every waveform of that snapshot. All waveforms of one snapshot
        /// therefore share an x origin, while each replay uses its own.
        /// </summary>
        private void LoadSamples()
        {
            var parentRange = SlimWaveform.GetXRangeFromInstrumentOrDefault(parent.Waveforms, new SciChart.Data.Model.DoubleRange(0, 1));
            foreach (var waveform in parent.Waveforms)
            {
                var samples = SamplesXYy.FromWaveform(waveform, parentRange.Min);
                samplesByWaveform.Add(waveform.WaveformId, samples);
            }

            if (replays != null)
            {
                foreach (var replay in replays)
                {
                    var range = SlimWaveform.GetXRangeFromInstrumentOrDefault(replay.Waveforms, new SciChart.Data.Model.DoubleRange(0, 1));
                    foreach (var waveform in replay.Waveforms)
                    {
                        var samples = SamplesXYy.FromWaveform(waveform, range.Min);
                        samplesByWaveform.Add(waveform.WaveformId, samples);
                    }
                }
            }
        }

        /// <summary>
        /// One row per sample index. Each waveform contributes its X value, its Y values and an
        /// empty spacer column, except that the last waveform has no spacer. A waveform that has
        /// run out of samples gets an empty cell for each of its columns in that row.
        /// </summary>
        private int SaveSnapshot(SlimSnapshot snapshot, Stream stream)
        {
            using (var csv = new CsvStream(stream,
               separator,
               writePreamble: writePreamble,
               cancellation: cancellation))
            {
                var rows = 0;
                WriteHeader(snapshot, csv);

                var waveforms = snapshot.Waveforms;
                // Kept in the same order as waveforms, so samples[j] belongs to waveforms[j].
                var samples = waveforms.Select(s => samplesByWaveform[s.WaveformId]).ToArray();

                // The sum is done in long and then clamped, so the default take of int.MaxValue
                // cannot overflow: skip 10 with take int.MaxValue gives int.MaxValue rather than a
                // negative number.
                var skip_take = (int)Math.Min(int.MaxValue, (long)skip + take);
                // The longest waveform sets the row count and shorter ones get empty cells. The
                // snapshot needs at least one waveform, as Max throws on an empty sequence.
                var maxSamples = (int)waveforms.Max(s => s?.NumberOfSamples ?? 0L);
                // Example: skip 2, take 3 and a longest waveform of 10 samples give skip_take 5
                // and maxRows 5, so rows for indices 2, 3 and 4 are written. With skip at or
                // beyond maxRows, no data row is written and 0 is returned.
                var maxRows = Math.Min(maxSamples, skip_take);


                for (var i = skip; i < maxRows; i++)
                {
                    var row = new List<string>();

                    for (var j = 0; j < waveforms.Count; j++)
                    {
                        var sample = samples[j];
                        if (i < sample.NumberOfSamples)
                        {
                            row.Add(Format.DoubleToString(sample.XValues[i]));

                            for (var k = 0; k < sample.YSeriesCount; k++)
                            {
                                row.Add(Format.DoubleToString(sample.YValues[k][i]));
                            }
                        }
                        else
                        {
                            // One empty cell for the X column plus one per Y series keeps the
                            // later waveforms in their own columns.
                            row.AddRange(Enumerable.Repeat(string.Empty, 1 + sample.YSeriesCount));
                        }

                        if (j < waveforms.Count - 1)
                        {
                            row.Add(string.Empty);
                        }
                    }

                    csv.WriteRow(row);
                    rows++;
                    // Advances once per row, however many waveforms the row spans.
                    samplesTransferred++;
                }

                return rows;
            }
        }

        private static readonly CsvFormat Format = new CsvFormat();

        /// <summary>
        /// The title comes from CsvTitleCodec when it yields one, otherwise from the legacy scheme.
        /// The legacy encoding is computed in every case, because only it supplies ySize and
        /// columnSpan.
        /// </summary>
        private static string EncodeTitle(short traceId, short channelId, out int ySize, out int columnSpan)
        {
            var decodeResult = new CsvTitleCodec().EncodeTitle((SelmetraWaveformID)traceId);
            var oldEncoded = EncodeTitleLegacy(traceId, channelId, out ySize, out columnSpan);

            if (decodeResult == null)
            {
                decodeResult = oldEncoded;
            }

            return decodeResult;
        }

        /// <summary>
        /// The last decimal digit of traceId picks the trace kind and its fixed sizes. Channel 0 is
        /// letter A, except for TrendPlot, which numbers channels from 1. Example: traceId 12 with
        /// channelId 1 gives "Persistance B", columnSpan 3 and ySize 256; traceId 21 with channelId
        /// 0 gives "TrendPlot 1". A last digit from 4 to 9, or the negative remainder of a negative
        /// traceId, gives "undefined undefined" with both sizes 0.
        /// </summary>
        private static string EncodeTitleLegacy(short traceId, short channelId, out int ySize, out int columnSpan)
        {
            string name;
            string channelName;

            if (traceId % 10 == 0)
            {
                name = "Input";
                channelName = ((char)(channelId + 'A')).ToString();
                columnSpan = 2;
                ySize = 65536;
            }
            else if (traceId % 10 == 1)
            {
                name = "TrendPlot";
                channelName = string.Format("{0}", channelId + 1);
                columnSpan = 4;
                ySize = 256;
            }
            else if (traceId % 10 == 2)
            {
                name = "Persistance";
                channelName = ((char)(channelId + 'A')).ToString();
                columnSpan = 3;
                ySize = 256;
            }
            else if (traceId % 10 == 3)
            {
                name = "Reference";
                channelName = ((char)(channelId + 'A')).ToString();
                columnSpan = 3;
                ySize = 256;
            }
            else
            {
                ySize = 0;
                name = "undefined";
                channelName = "undefined";
                columnSpan = 0;
            }

            var legacy = name + " " + channelName;
            return legacy;
        }

        /// <summary>
        /// Builds all 18 rows in memory and writes them only after every waveform has been added.
        /// This is needed because the CSV is written row by row, while each waveform adds one block
        /// of columns to every row. Rows 0 to 16 hold a label and a value, rows 8 and 14 a label
        /// and two values, and row 17 holds one space per waveform.
        /// </summary>
        public static void WriteHeader(SlimSnapshot snapshot, CsvStream csv)
        {
            const int headerRows = 18;

            var rows = new List<string>[headerRows];
            for (var i = 0; i < headerRows; i++)
            {
                rows[i] = new List<string>();
            }

            void AddColumns(int row, string[] columns)
            {
                foreach (var column in columns)
                {
                    rows[row].Add(column);
                }
            }

            var i2 = 0;
            foreach (var waveform in snapshot.Waveforms)
            {
                i2++;

                var i = waveform.Channel.Value;
                var traceType = (SelmetraTraceType)waveform.TraceType.Value;
                var dateTime = waveform.TimeStamp.Value;


                var date = Format.DateToString(dateTime);
                var time = Format.TimeToString(dateTime);
                var xScale = waveform.XScale.Value;
                var xZero = waveform.GetRawXZero() ?? 0;
                // Both resolutions are the scale divided by the stored resolution value: an XScale
                // of 0.001 over an XResolution of 100 gives 0.00001.
                var xResolution = xScale / waveform.XResolution.Value;
                var xSize = waveform.NumberOfSamples.Value;
                var xDivisions = waveform.XDivisions.Value;
                var xUnit = waveform.XUnitOrNone().ToString();
                var xLabel = UnitConverter.ConstructLabel((SelmetraUnitId)waveform.XUnit.Value, xScale);
                var yScale = waveform.YScale.Value;
                var yZero = waveform.YZero.Value;
                var yAt0 = waveform.Yat0.Value;
                var yResolution = yScale / waveform.YResolution.Value;
                var yDigits = UnitConverter.NumDecimals(waveform.YResolution.Value);
                var yDivisions = waveform.YDivisions.Value;
                var yUnit = waveform.YUnitOrNone().ToString();
                var yLabel = UnitConverter.ConstructLabel((SelmetraUnitId)waveform.YUnit.Value, yScale);
                // Midpoint of the Y span: yAt0 -4 with 8 divisions of scale 1 gives -4 + 8/2 = 0.
                var yAt50Prct = yAt0 + (yDivisions * yScale) / 2;
                // Only ySize is taken from the legacy encoding; columnSpan is replaced on the next
                // line.
                var encodedTitle = EncodeTitle(waveform.TraceId.Value, i, out var ySize, out var columnSpan);
                // The padding follows the data width: the X column and the trace type's Y columns.
                columnSpan = 1 + traceType.NumberOfValuesPerSample();
                var ySamples = waveform.NumberOfSamples.GetValueOrDefault();

                AddColumns(0, new[] { "Title", encodedTitle });
                // The ID is shown one-based, so channel 0 appears as 1.
                AddColumns(1, new[] { "ID", (i + 1).ToString() });
                AddColumns(2, new[] { "Type", traceType.ToString() });
                AddColumns(3, new[] { "Date", date });
                AddColumns(4, new[] { "Time", time });
                AddColumns(5, new[] { "X Scale", Format.DoubleToString(xScale) });
                AddColumns(6, new[] { "X At 0%", Format.DoubleToString(xZero) });
                AddColumns(7, new[] { "X Resolution", Format.DoubleToString(xResolution) });
                AddColumns(8, new[] { "X Size", ySamples.ToString(), xDivisions.ToString() });
                AddColumns(9, new[] { "X Unit", xUnit });
                AddColumns(10, new[] { "X Label", xLabel });
                AddColumns(11, new[] { "Y Scale", Format.DoubleToString(yScale) });
                AddColumns(12, new[] { "Y At 50%", Format.DoubleToString(yAt50Prct) });
                AddColumns(13, new[] { "Y Resolution", Format.DoubleToString(yResolution) });
                AddColumns(14, new[] { "Y Size", ySize.ToString(), yDivisions.ToString() });
                AddColumns(15, new[] { "Y Unit", yUnit });
                AddColumns(16, new[] { "Y Label", yLabel });

                // Padding follows every waveform except the last, making each header block
                // columnSpan + 1 cells wide: the label and value, columnSpan - 2 spaces, then one
                // empty cell. In rows 8 and 14 the extra value takes the place of that empty cell.
                // Example: columnSpan 3 gives label, value, " ", "" in most rows and label, size,
                // divisions, " " in rows 8 and 14, four cells each. A columnSpan other than 2, 3
                // or 4 adds no spaces.
                if (i2 < snapshot.Waveforms.Count)
                {
                    for (var i1 = 0; i1 < 17; i1++)
                    {
                        switch (columnSpan)
                        {
                            case 3:
                                AddColumns(i1, new[] { " " });
                                break;
                            case 4:
                                AddColumns(i1, new[] { " ", " " });
                                break;
                            case 2:
                                break;
                        }

                        switch (i1)
                        {
                            case 8:
                            case 14:
                                break;
                            default:
                                AddColumns(i1, new[] { string.Empty });
                                break;
                        }

                    }
                }


                // Row 17 is left out of the padding loop and gets exactly one space per waveform.
                AddColumns(17, new[] { " " });
            }

            foreach (var row in rows)
            {
                csv.WriteRow(row);
            }
        }
    }
}
