/*
 * Loads a recorded scope trace from raw data files into a database snapshot, as one or two
 * waveforms. Each waveform holds envelope samples, a min/max float pair per point.
 * StartFillSnapshot stores its arguments, marks the instance as loading and publishes it in a
 * static field. It then runs FillSnapshot on a new thread. FillSnapshot reads every data file of
 * channel A, and of channel B when there are two channels, through LoadDataFile. LoadDataFile
 * bumps the published instance's LoadCounter once per pair, so callers can poll IsLoading and
 * LoadCounter for progress and read LoadingResult when loading ends.
 */
using Selmetra.TORRAFEN.DatabaseControl;
using Selmetra.TORRAFEN.Logger;
using Selmetra.TORRAFEN.StorageControl.Classes.PrismRecording.DataTypes;
using Selmetra.TORRAFEN.SubsystemControl.Classes;
using Selmetra.TORRAFEN.SubsystemControl.Defines;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;

namespace Selmetra.TORRAFEN.StorageControl.Classes.PrismRecording
{
    public class PrismScopeRecordingDataFile
    {
        private readonly ILogger log = Log.ForContext<PrismScopeRecordingDataFile>();
        private readonly object mutexLoader = new object();
        private bool isLoading = false;
        /// <summary>
        /// Each entry is the running channel extreme after one more data file, so values are
        /// cumulative across files rather than per file.
        /// </summary>
        public List<float> ValuesMinA;
        public List<float> ValuesMaxA;
        public List<float> ValuesMinB;
        public List<float> ValuesMaxB;

        private Thread thread;
        /// <summary>
        /// Set by StartFillSnapshot so the static LoadDataFile knows whose LoadCounter to increase;
        /// null when no background load is running.
        /// </summary>
        private static PrismScopeRecordingDataFile dataParser = null;
        private PrismScopeRecordingInfoFile info;
        private Selmetra.TORRAFEN.DatabaseControl.Snapshot parentSnapshot;
        private int startDataIndex;

        public bool IsLoading
        {
            get { lock (mutexLoader) return isLoading; }
            private set
            {
                lock (mutexLoader) isLoading = value;
            }
        }

        /// <summary>
        /// Counts decoded sample pairs over all loads of this instance; it is never reset here.
        /// </summary>
        public long LoadCounter { get; set; }
        public bool LoadingResult { get; private set; }

        /// <summary>
        /// Background-thread body: an exception from FillSnapshot, such as indexing waveforms[0]
        /// when NumChannels is zero, becomes a false LoadingResult instead of ending the thread.
        /// </summary>
        private void RunFillSnapshot()
        {
            try
            {
                LoadingResult = FillSnapshot(info, parentSnapshot, startDataIndex);
            }
            catch (Exception ex)
            {
                log.Debug("PrismScopeRecordingDataFile::RunFillSnapshot - load failed: " + ex);
                LoadingResult = false;
            }

            // Cleared only after LoadingResult is set, so a poller that sees IsLoading false reads
            // the final result.
            IsLoading = false;
            // Clears the static only if it still points here, so a newer load started meanwhile
            // keeps receiving progress counts.
            Interlocked.CompareExchange(ref dataParser, null, this);
        }

        public void StartFillSnapshot(PrismScopeRecordingInfoFile info, Selmetra.TORRAFEN.DatabaseControl.Snapshot parentSnapshot, int startDataIndex)
        {
            // Set before the thread starts, so a caller polling right after this call already sees
            // true.
            IsLoading = true;
            dataParser = this;
            this.info = info;
            this.parentSnapshot = parentSnapshot;
            this.startDataIndex = startDataIndex;

            thread = new Thread(RunFillSnapshot);
            thread.Name = "PrismScopeRecordingDataFile.FillSnapshot";
            thread.Priority = ThreadPriority.Normal;
            thread.Start();
        }

        /// <summary>
        /// Returns false for null inputs without touching the snapshot; otherwise adds channel A's
        /// waveform and, with more than one channel, channel B's. Only the first two waveforms are
        /// filled, even when NumChannels is higher.
        /// </summary>
        public bool FillSnapshot(PrismScopeRecordingInfoFile info, Selmetra.TORRAFEN.DatabaseControl.Snapshot parentSnapshot, int startDataIndex)
        {
            log.Debug("PrismScopeRecordingDataFile::FillSnapshot - START");
            if (info == null)
            {
                return false;
            }

            if (parentSnapshot == null)
            {
                return false;
            }

            float[] channelMin = new float[info.NumChannels];
            float[] channelMax = new float[info.NumChannels];
            List<Waveform> waveforms = new List<Waveform>();

            for (int i = 0; i < info.NumChannels; i++)
            {
                waveforms.Add(InitializeWaveform(new Waveform(), info, i == 0));
                channelMin[i] = float.MaxValue;
                channelMax[i] = float.MinValue;
            }

            ValuesMinA = new List<float>();
            ValuesMaxA = new List<float>();
            // Despite their names, these hold the running minimum and maximum. They start at the
            // opposite float extremes, so they stay there if no valid pair is read.
            float globalMaxMinA = float.MaxValue;
            float globalMinMaxA = float.MinValue;
            BigArrayBuilder allValuesA = new BigArrayBuilder(1000 * 1000);
            log.Debug("PrismScopeRecordingDataFile::FillSnapshot - read DataFilesChannelA - START");
            foreach (string dataFileA in info.DataFilesChannelA)
            {
                string file = info.DataFolder + dataFileA;
                log.Debug("PrismScopeRecordingDataFile::FillSnapshot - LoadDataFile " + file + " START");
                LoadDataFile(file, ref ValuesMinA, ref ValuesMaxA,
                    info.TraceInfoA.YResolution, info.ChannelAInfo.dobHead.traceAdmin.verticalOffset.ToFloat(),
                    info.SamplesACount, startDataIndex, ref globalMaxMinA, ref globalMinMaxA, allValuesA);
                log.Debug("PrismScopeRecordingDataFile::FillSnapshot - LoadDataFile " + file + " END");
            }
            log.Debug("PrismScopeRecordingDataFile::FillSnapshot - read DataFilesChannelA - END");
            channelMin[0] = globalMaxMinA;
            channelMax[0] = globalMinMaxA;
            // Each pair takes 8 bytes (two floats), so dividing the byte count by 8 gives the
            // number of envelope points.
            waveforms[0].NumberOfSamples = allValuesA.Count / 8;
            waveforms[0].SetSamples(allValuesA.ToArray());
            // Must be cleared because channel B reuses this same builder. Leftover A bytes would
            // be copied into B and would count against B's sample limit.
            allValuesA.Clear();
            waveforms[0].TimeStamp = parentSnapshot.TimeStamp;

            // Falls back to 8 horizontal divisions when the trace info gives none.
            double numXDiv = waveforms[0].XDivisions ?? 8d;
            SerieInfo serie = new SerieInfo(waveforms[0].YDivisions.GetValueOrDefault());
            // Both channel extremes are fed in, and the resulting division size and Yat0 become
            // the waveform's vertical scale and zero position.
            serie.Recalculate(channelMin[0]);
            serie.Recalculate(channelMax[0]);
            waveforms[0].YScale = serie.OneDivSize;
            waveforms[0].Yat0 = serie.Yat0;

            TimeSpan dt = info.ChannelAInfo.endTime.time - info.ChannelAInfo.beginTime.time;
            double elapsed = dt.TotalSeconds;
            // Seconds per point, for example 60 s over 6000 points gives 0.01 s. With zero points
            // the double division yields infinity or NaN instead of throwing.
            double resolutionX = elapsed / waveforms[0].NumberOfSamples.Value;
            waveforms[0].XResolution = resolutionX;
            waveforms[0].XScale = SmartNumber.CalculateTimeScalePerDivision(elapsed, (int)numXDiv);
            parentSnapshot.Waveforms.Add(waveforms[0]);
            if (info.NumChannels > 1)
            {
                ValuesMinB = new List<float>();
                ValuesMaxB = new List<float>();
                float globalMaxMinB = float.MaxValue;
                float globalMinMaxB = float.MinValue;
                BigArrayBuilder allValuesB = allValuesA;
                log.Debug("PrismScopeRecordingDataFile::FillSnapshot - read DataFilesChannelB - START");
                foreach (string dataFileB in info.DataFilesChannelB)
                {
                    string file = info.DataFolder + dataFileB;
                    log.Debug("PrismScopeRecordingDataFile::FillSnapshot - LoadDataFile " + file + " START");
                    LoadDataFile(file, ref ValuesMinB, ref ValuesMaxB,
                        info.TraceInfoB.YResolution, info.ChannelBInfo.dobHead.traceAdmin.verticalOffset.ToFloat(),
                        info.SamplesBCount, startDataIndex, ref globalMaxMinB, ref globalMinMaxB, allValuesB);
                    log.Debug("PrismMeterRecordingDataFile::FillSnapshot - LoadDataFile " + file + " END");
                }
                log.Debug("PrismScopeRecordingDataFile::FillSnapshot - read DataFilesChannelB - END");
                channelMin[1] = globalMaxMinB;
                channelMax[1] = globalMinMaxB;
                waveforms[1].NumberOfSamples = allValuesB.Count / 8;
                waveforms[1].SetSamples(allValuesB.ToArray());
                allValuesB.Clear();
                waveforms[1].TimeStamp = parentSnapshot.TimeStamp;

                SerieInfo serieB = new SerieInfo(waveforms[1].YDivisions.GetValueOrDefault());
                serieB.Recalculate(channelMin[1]);
                serieB.Recalculate(channelMax[1]);
                waveforms[1].YScale = serieB.OneDivSize;
                waveforms[1].Yat0 = serieB.Yat0;

                // Channel B shares channel A's time axis, so B's own begin and end times are not
                // used.
                waveforms[1].XResolution = waveforms[0].XResolution;
                waveforms[1].XScale = waveforms[0].XScale;
                parentSnapshot.Waveforms.Add(waveforms[1]);
            }
            log.Debug("PrismMeterRecordingDataFile::FillSnapshot - END");
            return true;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static float GetOutputValue(UInt16 val, float resolution, float intOffset)
        {
            // Raw values of 0 and of 4095 or more become NaN. Others are offset and scaled, for
            // example val 2148, offset 2048, resolution 0.01 gives 1.0.
            return (val < 4095 && val > 0) ? (val - intOffset) * resolution : float.NaN;
        }

        /// <summary>
        /// Appends decoded pairs to allValues and updates the running extremes passed by ref.
        /// Because the builder and extremes are shared across calls, all files of one channel
        /// accumulate into one array and one range.
        /// </summary>
        public static void LoadDataFile(string file, ref List<float> minValues, ref List<float> maxValues,
            float resolution, float intOffset, int maxNumValues, int startDataIndex,
            ref float minValue, ref float maxValue, BigArrayBuilder allValues)
        {
            byte[] bytes = System.IO.File.ReadAllBytes(file);
            int idx = 0;
            DOB_TR_UINT16_PAIR dobValue = new DOB_TR_UINT16_PAIR();
            // Two NaN floats, 8 bytes, so a rejected pair keeps the same stride as a valid one.
            byte[] NanBytes = BitConverter.GetBytes(float.NaN).Concat(BitConverter.GetBytes(float.NaN)).ToArray();
            // The cap is checked before reading, so no bytes are consumed once it is reached. The
            // count covers every file of the channel, so with maxNumValues 1000 and startDataIndex
            // 200 at most 800 pairs are kept in total. startDataIndex only lowers the cap and
            // skips no data.
            while (startDataIndex + allValues.Count / 8 < maxNumValues && dobValue.LoadFromBytes(bytes, ref idx))
            {
                float min = GetOutputValue(dobValue.MinSample, resolution, intOffset);
                float max = GetOutputValue(dobValue.MaxSample, resolution, intOffset);

                // If either value fails the check, both are stored as NaN and the extremes stay
                // unchanged.
                if (DataExceptions.CheckValidData(min) && DataExceptions.CheckValidData(max))
                {
                    allValues.Add(BitConverter.GetBytes(min));
                    allValues.Add(BitConverter.GetBytes(max));
                    if (min < minValue) minValue = min;
                    if (max > maxValue) maxValue = max;
                }
                else
                {
                    allValues.Add(NanBytes);
                }
                // Uses the static instance set by StartFillSnapshot; without a running load no
                // progress is counted.
                PrismScopeRecordingDataFile parser = dataParser;
                if (parser != null) parser.LoadCounter++;
            }
            // Records the running extremes after this file, including values from earlier files.
            maxValues.Add(maxValue);
            minValues.Add(minValue);
        }

        /// <summary>
        /// Copies axis settings from channel A's or B's trace info by the flag, with trace id 10
        /// for A and 20 for B. For channel A, FillSnapshot later overwrites Yat0, YScale,
        /// XResolution and XScale.
        /// </summary>
        public Waveform InitializeWaveform(Waveform waveform, PrismScopeRecordingInfoFile overviewInfo, bool initfromAChannel)
        {
            waveform.SetChannel(initfromAChannel ? SourceChannelID.InputA : SourceChannelID.InputB);
            waveform.TraceId = (short)(initfromAChannel ? 10 : 20);
            waveform.MiscSetup = 0;
            waveform.TraceResult = 1;
            waveform.XDivisions = initfromAChannel ? overviewInfo.TraceInfoA.XDivisions : overviewInfo.TraceInfoB.XDivisions;
            waveform.YDivisions = initfromAChannel ? overviewInfo.TraceInfoA.YDivisions : overviewInfo.TraceInfoB.YDivisions;
            waveform.XUnit = (short)(initfromAChannel ? overviewInfo.TraceInfoA.XUnit : overviewInfo.TraceInfoB.XUnit);
            waveform.YUnit = (short)(initfromAChannel ? overviewInfo.TraceInfoA.YUnit : overviewInfo.TraceInfoB.YUnit);
            waveform.XStep = 1;
            waveform.YStep = 1;
            waveform.Xat0 = (0);
            waveform.Yat0 = (0);
            waveform.XZero = (0);
            waveform.YZero = (0);
            waveform.XScale = (initfromAChannel ? overviewInfo.TraceInfoA.XScale : overviewInfo.TraceInfoB.XScale);
            waveform.YScale = (initfromAChannel ? overviewInfo.TraceInfoA.YScale : overviewInfo.TraceInfoB.YScale);
            waveform.XResolution = (initfromAChannel ? overviewInfo.TraceInfoA.XResolution : overviewInfo.TraceInfoB.XResolution);
            waveform.YResolution = (initfromAChannel ? overviewInfo.TraceInfoA.YResolution : overviewInfo.TraceInfoB.YResolution);
            // Envelope format matches the min/max pairs produced by LoadDataFile.
            waveform.SampleFormat = SampleFormat.Envelope.Value;
            waveform.TraceType = 4;
            waveform.TraceResult = 1;
            waveform.MiscSetup = 0;
            waveform.OverLoad = 247;
            waveform.UnderLoad = 9;
            waveform.Invalid = 0;
            // This final assignment decides TraceType, so the 4 set earlier does not survive.
            waveform.TraceType = (short)(initfromAChannel ? overviewInfo.TraceDataTypeA.SampleFormat.TraceType : overviewInfo.TraceDataTypeB.SampleFormat.TraceType);
            return waveform;
        }
    }
}
