/*
 * Loads a recorded meter trace from its binary data files and turns it into one or two Waveform
 * objects added to a Snapshot. FillSnapshot sets up a waveform per channel with
 * InitializeWaveform. It then reads channel A's files, and channel B's when the info reports more
 * than one channel, through the static LoadDataFile, which packs each record's min and max into a
 * byte list. From those bytes and the channel extremes it sets sample count, vertical scale and
 * time axis. StartFillSnapshot runs the same work on a background thread, with IsLoading,
 * LoadingResult and LoadCounter letting other threads follow progress.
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
using System.Threading;

namespace Selmetra.TORRAFEN.StorageControl.Classes.PrismRecording
{
    public class PrismMeterRecordingDataFile
    {

        /// <summary>
        /// Samples reach these lists only through the single-value branch of LoadDataFile;
        /// FillSnapshot resets them to empty lists but loads through the min/max byte branch.
        /// </summary>
        public List<float> ChannelAValues;
        public List<float> ChannelBValues;
        /// <summary>
        /// Counts min/max records read by LoadDataFile across both channels; it is accessed through
        /// LoadCounter under mutexCounter.
        /// </summary>
        private long loadCounter;
        private bool isLoading;

        private double GetXScale(double finalDurationInSecs, int xdivisions)
        {
            double result = 0;

            const double SECOND = 1;
            const double MINUTE = 60;
            const double HOUR = MINUTE * 60;
            const double DAY = HOUR * 24;
            const double WEEK = DAY * 7;

            double candidate = finalDurationInSecs / xdivisions;

            if (candidate > SECOND && candidate <= MINUTE)
            {
                if (finalDurationInSecs <= xdivisions)
                {
                    result = SECOND;
                }
                else
                {
                    long num = xdivisions;

                    long denominator = (long)(finalDurationInSecs / num);
                    result = denominator;

                    while (finalDurationInSecs > (result * xdivisions))
                    {
                        result += denominator;
                    }
                }
            }
            else if (candidate > MINUTE && candidate <= HOUR)
            {
                result = MINUTE;
                while (finalDurationInSecs > (result * xdivisions))
                {
                    result += MINUTE;
                }
            }
            else if (candidate > HOUR && candidate <= DAY)
            {
                if ((finalDurationInSecs / (double)DAY) < xdivisions)
                {
                    result = DAY;
                }
                else
                {
                    result = HOUR;
                    while (finalDurationInSecs > (result * xdivisions))
                    {
                        result += HOUR;
                    }
                }
            }
            else if (candidate > DAY && candidate <= WEEK)
            {
                result = DAY;
                while (finalDurationInSecs > (result * xdivisions))
                {
                    result += DAY;
                }
            }

            return result;
        }
        /// <summary>
        /// Set to true by StartFillSnapshot before the worker starts and back to false when
        /// RunFillSnapshot finishes, whether the load succeeded or threw.
        /// </summary>
        public bool IsLoading
        {
            get
            {
                lock (mutexLoader)
                {
                    return isLoading;
                }
            }

            private set
            {
                lock (mutexLoader)
                {
                    isLoading = value;
                }
            }
        }

        /// <summary>
        /// The setter is public, so a caller can reset the count to zero before starting a new
        /// load.
        /// </summary>
        public long LoadCounter
        {
            get
            {
                lock (mutexCounter)
                {
                    return loadCounter;
                }
            }
            set
            {
                lock (mutexCounter)
                {
                    loadCounter = value;
                }
            }
        }

        /// <summary>
        /// Written by RunFillSnapshot before IsLoading is cleared, so a caller that waits for
        /// IsLoading to become false reads the final result.
        /// </summary>
        public bool LoadingResult { get; private set; }


        private Thread thread;
        /// <summary>
        /// Shared by every instance: StartFillSnapshot stores the instance being loaded here so the
        /// static LoadDataFile can advance its LoadCounter, and RunFillSnapshot sets it back to
        /// null when done.
        /// </summary>
        private static PrismMeterRecordingDataFile dataParser = null;

        private PrismMeterRecordingInfoFile info;
        private PrismMeterRecordingOverviewFile overviewInfo;
        private Snapshot parentSnapshot;
        private int startDataIndex;

        private readonly ILogger log = Log.ForContext<PrismMeterRecordingDataFile>();

        /// <summary>
        /// Separate lock objects, so reading the counter never waits on the loading flag and the
        /// reverse.
        /// </summary>
        private object mutexCounter = new object();
        private object mutexLoader = new object();

        /// <summary>
        /// Thread entry point; it catches every exception from FillSnapshot, logs it at debug level
        /// and reports it as a false LoadingResult instead of ending the thread with an error.
        /// </summary>
        private void RunFillSnapshot()
        {
            try
            {
                LoadingResult = FillSnapshot(info, overviewInfo, parentSnapshot, startDataIndex);
            }
            catch (Exception ex)
            {
                log.Debug("PrismMeterRecordingDataFile::RunFillSnapshot - load failed: " + ex.Message);
                LoadingResult = false;
            }

            // This runs after LoadingResult is assigned, so the flag only drops once the outcome
            // is known.
            IsLoading = false;

            dataParser = null;
        }
        /// <summary>
        /// Returns at once; poll IsLoading, then read LoadingResult, to learn when and how the
        /// background load ended.
        /// </summary>
        public void StartFillSnapshot(PrismMeterRecordingInfoFile info, PrismMeterRecordingOverviewFile overviewInfo, Snapshot parentSnapshot, int startDataIndex)
        {
            IsLoading = true;
            dataParser = this;

            // The arguments are kept in fields because the thread entry point takes no parameters.
            this.info = info;
            this.overviewInfo = overviewInfo;
            this.parentSnapshot = parentSnapshot;
            this.startDataIndex = startDataIndex;

            thread = new Thread(this.RunFillSnapshot);
            thread.Name = "PrismMeterRecordingDataFile.FillSnapshot";
            thread.Priority = ThreadPriority.Normal;
            thread.Start();
        }

        private double CalculateOneDivisionRange(double maxVisibleValue, int numDivisions)
        {
            int maxValueExp;
            double maxValueMantissa;
            SmartNumber.GetExpMantissa(maxVisibleValue, out maxValueExp, out maxValueMantissa, false);

            int mantissaExp;
            double mantissaOfMantissa;
            SmartNumber.GetExpMantissa(maxValueMantissa, out mantissaExp, out mantissaOfMantissa, false);

            return Math.Pow(10, mantissaExp) * Math.Pow(10, maxValueExp);
        }

        /// <summary>
        /// Returns false without touching the snapshot when info or parentSnapshot is null, and
        /// true after the waveforms are added. Exceptions from file reads or a missing overviewInfo
        /// propagate to the caller; only RunFillSnapshot catches them.
        /// </summary>
        public bool FillSnapshot(PrismMeterRecordingInfoFile info, PrismMeterRecordingOverviewFile overviewInfo, Snapshot parentSnapshot, int startDataIndex)
        {
            log.Debug("PrismMeterRecordingDataFile::FillSnapshot - START");

            if (info == null)
            {
                return false;
            }

            if (parentSnapshot == null)
            {
                return false;
            }

            // Per-channel extremes start at opposite sentinels so the first valid sample replaces
            // both; a channel with no valid sample keeps MaxValue as min and MinValue as max.
            float[] minValues = new float[info.NumChannels];
            float[] maxValues = new float[info.NumChannels];

            var waveforms = new List<Waveform>();

            // Index 0 is set up from channel A's trace info and every other index from channel
            // B's.
            for (int i = 0; i < info.NumChannels; i++)
            {
                waveforms.Add(InitializeWaveform(new Waveform(), info, overviewInfo, (i == 0)));

                minValues[i] = float.MaxValue;
                maxValues[i] = float.MinValue;
            }

            // allValues is one buffer reused for both channels; its byte count also drives the
            // record cap inside LoadDataFile.
            ChannelAValues = new List<float>();
            int counter = 0;
            float minValue = float.MaxValue;
            float maxValue = float.MinValue;
            var allValues = new List<byte>();

            log.Debug("PrismMeterRecordingDataFile::FillSnapshot - read DataFilesChannelA - START");
            // Files are read in list order into the same buffer, so the maxNumValues cap applies
            // to the channel's total, not to each file.
            foreach (string f in info.DataFilesChannelA)
            {
                string fileChannelA = info.DataFolder + f;
                log.Debug("PrismMeterRecordingDataFile::FillSnapshot - LoadDataFile " + fileChannelA + " START");
                LoadDataFile(fileChannelA, ref ChannelAValues, info.SamplesACount, startDataIndex, ref minValue, ref maxValue, allValues);
                log.Debug("PrismMeterRecordingDataFile::FillSnapshot - LoadDataFile " + fileChannelA + " END");
                counter++;
            }
            log.Debug("PrismMeterRecordingDataFile::FillSnapshot - read DataFilesChannelA - END");

            minValues[0] = minValue;
            maxValues[0] = maxValue;

            // Each record adds 8 bytes (a 4-byte min and a 4-byte max), so 8000 bytes give 1000
            // samples.
            waveforms[0].NumberOfSamples = (long)allValues.Count / 8;
            waveforms[0].SetSamples(allValues.ToArray());
            // Emptying the buffer here is required: channel B reuses it, and leftover bytes would
            // both mix A's data into B and count against B's record cap.
            allValues.Clear();
            waveforms[0].TimeStamp = parentSnapshot.TimeStamp;

            double halfYDivisions = (waveforms[0].YDivisions ?? 10) / 2.0;

            double yScale = waveforms[0].YScale ?? 0.001;

            int numDivX = waveforms[0].XDivisions ?? 12;

            double peakAbsValue = Math.Abs(Math.Max(maxValues[0], Math.Abs(minValues[0])));
            if (peakAbsValue >= float.MaxValue)
            {
                peakAbsValue = 1.0;
            }
            else if (Math.Abs(peakAbsValue) < double.Epsilon)
            {
                peakAbsValue = yScale * halfYDivisions;
            }

            //The Y Scale will have to be calculated after all data is loaded
            SerieInfo firstSerieInfo = new SerieInfo(waveforms[0].YDivisions ?? 0);
            {
                // SerieInfo is fed both extremes to work out the division size and zero offset;
                // with no valid samples it receives the float.MaxValue and float.MinValue
                // sentinels.
                firstSerieInfo.Recalculate(minValues[0]);
                firstSerieInfo.Recalculate(maxValues[0]);
            }

            // These replace the scale and offset InitializeWaveform took from the recording's
            // trace settings.
            waveforms[0].YScale = firstSerieInfo.OneDivSize;
            waveforms[0].Yat0 = firstSerieInfo.Yat0;

            double seconds = 0;
            double xres = 0;
            double scaledTime;

            // The recording span is measured from channel A's begin time to the timestamp of its
            // averaged-seconds block.
            TimeSpan spanFirst2 = info.ChannelAInfo.mrNum.secAvg.timeStamp.time.Subtract(info.ChannelAInfo.beginTime.time);
            seconds = spanFirst2.TotalSeconds;

            // Seconds per sample: a 3600 s recording with 1800 samples gives 2.0. A sample count
            // of zero gives an infinite or NaN result from double division, not an exception.
            xres = seconds / waveforms[0].NumberOfSamples.Value;

            scaledTime = seconds;

            waveforms[0].XResolution = xres;
            // Divides the whole span over numDivX divisions, which defaults to 12 when the
            // overview gives no count.
            waveforms[0].XScale = SmartNumber.CalculateTimeScalePerDivision(scaledTime, numDivX);

            parentSnapshot.Waveforms.Add(waveforms[0]);

            // Only the first two channels are processed; any waveforms built for further channels
            // are not added to the snapshot.
            if (info.NumChannels > 1)
            {
                ChannelBValues = new List<float>();
                minValue = float.MaxValue;
                maxValue = float.MinValue;

                log.Debug("PrismMeterRecordingDataFile::FillSnapshot - read DataFilesChannelB - START");
                foreach (string f in info.DataFilesChannelB)
                {
                    string fileChannelB = info.DataFolder + f;
                    log.Debug("PrismMeterRecordingDataFile::FillSnapshot - LoadDataFile " + fileChannelB + " START");
                    LoadDataFile(fileChannelB, ref ChannelBValues, info.SamplesBCount, startDataIndex, ref minValue, ref maxValue, allValues);
                    log.Debug("PrismMeterRecordingDataFile::FillSnapshot - LoadDataFile " + fileChannelB + " END");
                }
                log.Debug("PrismMeterRecordingDataFile::FillSnapshot - read DataFilesChannelB - END");

                minValues[1] = minValue;
                maxValues[1] = maxValue;

                // Same 8-bytes-per-sample rule as channel A; the buffer starts empty because it
                // was cleared after channel A.
                waveforms[1].NumberOfSamples = (long)allValues.Count / 8;
                waveforms[1].SetSamples(allValues.ToArray());
                allValues.Clear();
                waveforms[1].TimeStamp = parentSnapshot.TimeStamp;

                halfYDivisions = (waveforms[1].YDivisions ?? 10) / 2.0;

                yScale = waveforms[1].YScale ?? 0.001;

                numDivX = waveforms[1].XDivisions ?? 8;

                peakAbsValue = Math.Abs(Math.Max(maxValues[1], Math.Abs(minValues[1])));
                if (peakAbsValue >= float.MaxValue)
                {
                    peakAbsValue = 1.0;
                }
                else if (Math.Abs(peakAbsValue) < double.Epsilon)
                {
                    peakAbsValue = yScale * halfYDivisions;
                }

                //Set Vertical resolution offset
                SerieInfo secondSerieInfo = new SerieInfo(waveforms[1].YDivisions ?? 0);
                secondSerieInfo.Recalculate(minValues[1]);
                secondSerieInfo.Recalculate(maxValues[1]);

                waveforms[1].YScale = secondSerieInfo.OneDivSize;
                waveforms[1].Yat0 = secondSerieInfo.Yat0;

                // Channel B reuses channel A's time axis, so both traces line up in time even
                // though B's own span is never computed.
                waveforms[1].XResolution = waveforms[0].XResolution;
                waveforms[1].XScale = waveforms[0].XScale;

                parentSnapshot.Waveforms.Add(waveforms[1]);
            }
            log.Debug("PrismMeterRecordingDataFile::FillSnapshot - END");
            return true;
        }

        /// <summary>
        /// Throws ArgumentNullException for a null normalValues list even when allValues is given.
        /// With allValues, each record becomes a min/max float pair appended as bytes; without it,
        /// each record's single value goes into normalValues. minValue and maxValue are only
        /// widened, so callers seed them with sentinels and can carry them across several files.
        /// </summary>
        public static void LoadDataFile(string file, ref List<float> normalValues, int maxNumValues, int startDataIndex, ref float minValue, ref float maxValue, List<byte> allValues = null)
        {
            if (normalValues == null)
            {
                throw new ArgumentNullException(nameof(normalValues));
            }

            // The whole file is read into memory and decoded record by record from arrayIndex,
            // which is passed by ref so each LoadFromBytes call can move it forward.
            byte[] rawData = File.ReadAllBytes(file);
            RFM_MRBUF_TYPE recordedData = new RFM_MRBUF_TYPE();

            int arrayIndex = 0;
            int arrayOffset;

            // arrayOffset is the byte size of one stored sample pair, used to turn the buffer
            // length back into a record count.
            if (allValues != null)
            {
                arrayOffset = 8;

                // Stops when LoadFromBytes returns false or the records already in the buffer plus
                // startDataIndex reach maxNumValues; with startDataIndex 100 and maxNumValues
                // 1000, at most 900 records fit, counted across all files of the channel.
                while (!(startDataIndex + allValues.Count() / arrayOffset >= maxNumValues) && recordedData.LoadFromBytes(rawData, ref arrayIndex))
                {
                    // A record whose min or max status is 6 or 7 is stored as a NaN pair and
                    // leaves minValue and maxValue unchanged.
                    if ((recordedData.normalMinValue.status == 6) || (recordedData.normalMinValue.status == 7)
                        || (recordedData.normalMaxValue.status == 6) || (recordedData.normalMaxValue.status == 7))
                    {
                        byte[] byteArray = BitConverter.GetBytes(float.NaN);
                        //Max
                        allValues.Add(byteArray[0]);
                        allValues.Add(byteArray[1]);
                        allValues.Add(byteArray[2]);
                        allValues.Add(byteArray[3]);
                        //Min
                        allValues.Add(byteArray[0]);
                        allValues.Add(byteArray[1]);
                        allValues.Add(byteArray[2]);
                        allValues.Add(byteArray[3]);
                    }
                    else
                    {
                        float normalMinValue = recordedData.normalMinValue.value.ToFloat();
                        float normalMaxValue = recordedData.normalMaxValue.value.ToFloat();

                        minValue = Math.Min(minValue, normalMinValue);
                        maxValue = Math.Max(maxValue, normalMaxValue);

                        // BitConverter writes the platform's byte order, and the pair is stored
                        // min first, then max.
                        byte[] byteArray = BitConverter.GetBytes(normalMinValue);
                        //Min
                        allValues.Add(byteArray[0]);
                        allValues.Add(byteArray[1]);
                        allValues.Add(byteArray[2]);
                        allValues.Add(byteArray[3]);

                        byteArray = BitConverter.GetBytes(normalMaxValue);
                        //Max
                        allValues.Add(byteArray[0]);
                        allValues.Add(byteArray[1]);
                        allValues.Add(byteArray[2]);
                        allValues.Add(byteArray[3]);
                    }
                    // Increments the counter of the instance in the static dataParser field, which
                    // StartFillSnapshot sets.
                    dataParser.LoadCounter++;
                }

            }
            else
            {
                // Cap here counts list entries instead of bytes, and entries already in
                // normalValues from earlier calls count too.
                while (startDataIndex + normalValues.Count() < maxNumValues && recordedData.LoadFromBytes(rawData, ref arrayIndex))
                {
                    float normalValue = recordedData.normalValue.ToFloat();
                    // Values rejected by CheckValidData are kept as NaN placeholders so sample
                    // positions stay aligned, but they do not affect the extremes.
                    if (DataExceptions.CheckValidData(normalValue))
                    {
                        normalValues.Add(normalValue);
                        minValue = Math.Min(minValue, normalValue);
                        maxValue = Math.Max(maxValue, normalValue);
                    }
                    else
                    {
                        normalValues.Add(float.NaN);
                    }
                }
            }
        }

        /// <summary>
        /// Fills the passed waveform in place and returns it. Requires a non-null overviewInfo,
        /// since every branch reads its trace info.
        /// </summary>
        public Waveform InitializeWaveform(Waveform waveform, PrismMeterRecordingInfoFile info, PrismMeterRecordingOverviewFile overviewInfo, bool initfromAChannel)
        {
            // True selects input A with trace id 10; false selects input B with trace id 20.
            waveform.SetChannel(initfromAChannel ? SourceChannelID.InputA : SourceChannelID.InputB);
            waveform.TraceId = (short)(initfromAChannel ? 10 : 20);
            waveform.MiscSetup = 0;
            waveform.TraceResult = 1;
            waveform.XDivisions = initfromAChannel ? overviewInfo.TraceInfoA.XDivisions : overviewInfo.TraceInfoB.XDivisions;
            waveform.YDivisions = initfromAChannel ? overviewInfo.TraceInfoA.YDivisions : overviewInfo.TraceInfoB.YDivisions;
            waveform.XUnit = (short?)(initfromAChannel ? overviewInfo.TraceInfoA.XUnit : overviewInfo.TraceInfoB.XUnit);
            waveform.YUnit = (short?)(initfromAChannel ? overviewInfo.TraceInfoA.YUnit : overviewInfo.TraceInfoB.YUnit);
            waveform.XStep = 1;
            waveform.YStep = 1;
            waveform.Xat0 = 0;
            waveform.Yat0 = (double)(initfromAChannel ? info.ChannelAInfo.mrNum.mrTrace.verticalOffset.ToFloat() : info.ChannelBInfo.mrNum.mrTrace.verticalOffset.ToFloat());
            waveform.Yat0 = 0;
            waveform.XZero = waveform.YZero = 0;
            // The scale and resolution values set here are defaults that FillSnapshot later
            // replaces with values derived from the loaded data.
            waveform.XScale = initfromAChannel ? info.ChannelAInfo.mrNum.mrTrace.horizontalScale.ToFloat() : info.ChannelBInfo.mrNum.mrTrace.horizontalScale.ToFloat();
            waveform.YScale = initfromAChannel ? info.ChannelAInfo.mrNum.mrTrace.verticalScale.ToFloat() : info.ChannelBInfo.mrNum.mrTrace.verticalScale.ToFloat();
            waveform.XResolution = initfromAChannel ? overviewInfo.TraceInfoA.XResolution : overviewInfo.TraceInfoB.XResolution;
            waveform.YResolution = initfromAChannel ? info.ChannelAInfo.mrNum.mrTrace.verticalResolution.ToFloat() : info.ChannelBInfo.mrNum.mrTrace.verticalResolution.ToFloat();
            waveform.TraceResult = 1;
            waveform.MiscSetup = 1;
            waveform.OverLoad = 14848;
            waveform.UnderLoad = -15616;
            waveform.Invalid = -32767;
            waveform.SampleFormat = (long)SampleFormat.Waveform.Value;
            // The trace type comes from the overview's per-channel data type, while SampleFormat
            // is always the waveform format.
            waveform.TraceType = (short?)(initfromAChannel ? overviewInfo.TraceDataTypeA.SampleFormat.TraceType : overviewInfo.TraceDataTypeB.SampleFormat.TraceType);

            return waveform;
        }


    }
}
