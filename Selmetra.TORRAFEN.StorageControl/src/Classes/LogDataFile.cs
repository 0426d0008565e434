/*
 * Records data-log samples to a semicolon-separated CSV file in the common database folder, and
 * later loads that file back into a snapshot's waveforms. Start writes a two-line header and
 * stores the snapshot, the parameter list and the x grid in fields. LogData or LogData1 then
 * append data rows, and Stop closes the file. The static ReadData parses the same layout into
 * per-column sample arrays with their minimum and maximum, gives them to the snapshot's waveforms
 * in order with x and y scaling, and deletes the file. SnapshotID reads back the id from the
 * header's first line.
 */
using Selmetra.TORRAFEN.BuildingBlocks.Collections;
using Selmetra.TORRAFEN.Logger;
using Selmetra.TORRAFEN.DatabaseControl;
using Selmetra.TORRAFEN.SubsystemControl.Classes;
using Selmetra.TORRAFEN.SubsystemControl.Defines;
using SelmetraWaveformID = Selmetra.TORRAFEN.DatabaseControl.SelmetraWaveformID;

using System;
using System.Collections.Generic;
using System.Globalization;

using System.IO;
using System.Text;


namespace Selmetra.TORRAFEN.StorageControl.Classes
{
    public class LogDataFile
    {
        private static readonly ILogger log = Log.ForContext<LogDataFile>();

        /// <summary>
        /// The stream and writer are opened by Start and closed by Stop; the row-writing methods
        /// write only while the writer is non-null.
        /// </summary>
        private FileStream fileStream = null;
        private StreamWriter streamWriter = null;
        private Snapshot parentSnapshot = null;
        /// <summary>
        /// Column list passed to Start: its order sets the header names and the column that each
        /// waveform writes into.
        /// </summary>
        private SelmetraReadingID[] parameters = null;

        /// <summary>
        /// Grid state used by LogData1. xValue starts at 0, so the first row is written at time 0;
        /// every later grid point is xZero + n * xResolution.
        /// </summary>
        private long sampleCount = 0;
        /// <summary>
        /// Default grid origin, kept when no waveform in Start supplies an XZero.
        /// </summary>
        private double xZero = 2;
        private double xResolution = 0;
        private double xValue = 0;

        /// <summary>
        /// Holds the merged map from the previous call; it is set on every LogData or LogData1
        /// call.
        /// </summary>
        private IValueMap<SelmetraReadingID, double> lastSampleMap = null;

        /// <summary>
        /// Exists
        /// </summary>
        /// <returns></returns>
        public static bool Exists()
        {
            return File.Exists(LocationId.CommonFolderDatabase + "LogData.csv");
        }

        /// <summary>
        /// Delete
        /// </summary>
        public static void Delete()
        {
            if (Exists())
            {
                File.Delete(LocationId.CommonFolderDatabase + "LogData.csv");
            }
        }

        /// <summary>
        /// SnapshotID
        /// </summary>
        /// <returns></returns>
        public static int SnapshotID()
        {
            using (FileStream fs = File.Open(LocationId.CommonFolderDatabase + "LogData.csv", FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (StreamReader sr = new StreamReader(fs))
            {
                string line0 = sr.ReadLine();
                string[] dataLine = line0.Split(':');
                // Reads the number after the colon on the first line, written by Start as
                // "SnapshotID: n".
                return int.Parse(dataLine[1]);
            }
        }


        /// <summary>
        /// Scales currentMax by powers of ten until it is the smallest such value at or above val.
        /// For example, val 250 with currentMax 10 goes to 100 and then 1000, and returns 1000. Val
        /// 3 with currentMax 1000 goes down to 100 and then 10, and returns 10.
        /// </summary>
        private static double FindFirstHigherMax(double val, double currentMax)
        {
            if (val == currentMax)
            {
                return currentMax;
            }
            double firstHigherMax = currentMax;
            if (val > firstHigherMax)
            {
                while (val > firstHigherMax)
                {
                    firstHigherMax *= 10;
                }
            }
            else
            {
                if (val < firstHigherMax)
                {
                    while (val < firstHigherMax / 10)
                    {
                     firstHigherMax /= 10;
                    }
                }
            }
            return firstHigherMax;
        }

        /// <summary>
        /// Maps the waveform's source channel to a trace id. InputExt, a missing channel and unknown
        /// channels all fall back to TrendTraceReadingA with an error logged. InputABorCD and
        /// InputBAorDC map to the virtual trend traces.
        /// </summary>
        static private SelmetraWaveformID CreateTraceId(Waveform waveform, ILogger log)
        {
            SelmetraWaveformID traceId;
            SourceChannelID? sourceChannelId = SlimWaveform.FromWaveform(waveform).ChannelEnum();
            if (!sourceChannelId.HasValue)
            {
                log.Error($"channel is null, using fallback {SelmetraWaveformID.TrendTraceReadingA}");
                traceId = SelmetraWaveformID.TrendTraceReadingA;
            } else switch (sourceChannelId.Value)
            {
                case SourceChannelID.InputA:
                {
                    traceId = SelmetraWaveformID.TrendTraceReadingA;
                    break;
                }
                case SourceChannelID.InputB:
                {
                    traceId = SelmetraWaveformID.TrendTraceReadingB;
                    break;
                }
                case SourceChannelID.InputC:
                {
                    traceId = SelmetraWaveformID.TrendTraceReadingC;
                    break;
                }
                case SourceChannelID.InputD:
                {
                    traceId = SelmetraWaveformID.TrendTraceReadingD;
                    break;
                }
                case SourceChannelID.InputExt:
                {
                    log.Error($"don't know TraceId for {sourceChannelId}, using fallback {SelmetraWaveformID.TrendTraceReadingA}");
                    traceId = SelmetraWaveformID.TrendTraceReadingA;
                    break;
                }
                case SourceChannelID.InputABorCD:
                {
                    traceId = SelmetraWaveformID.TrendTraceReadingABorCDVirtual;
                    break;
                }
                case SourceChannelID.InputBAorDC:
                {
                    traceId = SelmetraWaveformID.TrendTraceReadingBAorDCVirtual;
                    break;
                }
                default:
                {
                    log.Error($"invalid channel {sourceChannelId}, using fallback {SelmetraWaveformID.TrendTraceReadingA}");
                    traceId = SelmetraWaveformID.TrendTraceReadingA;
                    break;
                }
            }
            return traceId;
        }
        /// <summary>
        /// ReadData
        /// </summary>
        /// <param name="parentSnapshot"></param>
        public static void ReadData(Snapshot parentSnapshot, ILogger log)
        {
            string[] logData = System.IO.File.ReadAllLines(LocationId.CommonFolderDatabase + "LogData.csv");
            long lineCount = logData.Length;

            float[][] channelArray = null;
            float[] minArr = null;
            float[] maxArr = null;

            //Fill 2 dimensional array with values from column 1, row 3 to last row, even for empty cells
            long lastLine = lineCount - 2;
            double xSampleCount = 0, time1 = 0, time2 = 0, xResolution = 0;
            if (lastLine > 0)
            {
                string line = logData[1]; // line 2, bevat channel namen
                string[] channels = line.Split(';');
                // The first header column is the x axis, so the number of channels is the column
                // count minus one.
                int nrOfChannels = channels.Length - 1;
                channelArray = new float[nrOfChannels][];
                minArr = new float[nrOfChannels];
                maxArr = new float[nrOfChannels];

                for (int i = 0; i < nrOfChannels; i++)
                {
                    channelArray[i] = new float[lastLine];
                    // Min starts at float.MaxValue and max at float.MinValue. A column with no
                    // valid value keeps these extremes, and they are what SerieInfo receives
                    // later.
                    minArr[i] = float.MaxValue;
                    maxArr[i] = float.MinValue;
                }

                for (long i = 2; i < lineCount; i++) // start bij lijn  3
                {
                    line = logData[i];
                    channels = line.Split(';');

                    // Parsed with the current culture, in which LogData and LogData1 write.
                    time2 = float.Parse(channels[0]);
                    // simple way to calc avg val for xResolution: end time achter laatste value / nr samples 
                    xSampleCount += time2 - time1; // types!!! double - float = double
                    time1 = time2;

                    for (int k = 0; k < nrOfChannels; k++)
                    {
                        float value = float.Parse(channels[k + 1]);

                        if (DataExceptions.CheckValidData(value))
                        {
                            minArr[k] = Math.Min(minArr[k], value);
                            maxArr[k] = Math.Max(maxArr[k], value);
                        }
                        else
                        {
                            // Invalid readings are stored as NaN and are left out of the min and
                            // max.
                            value = float.NaN;
                        }
                        channelArray[k][i - 2] = value;
                    }
                }
                // The average step is the last timestamp divided by the row count. For example, a
                // last time of 10 over 5 rows gives 2.
                xResolution = time2 / lastLine;
            }
            if (channelArray != null)
            {
                double xScale = 30; // default starting scale-value
                int k = 0;
                int i = 0;
                // Waveforms take the CSV columns in enumeration order: the first waveform gets the
                // first data column, and so on.
                foreach (var w in parentSnapshot.Waveforms)
                {
                    SelmetraWaveformID traceId = CreateTraceId(w, log);

                    w.SetTraceId(traceId);

                    int h = k++;
                    // Compares the span of the logged data with the span shown at the default
                    // scale. Example: a step of 2 over 100 samples gives 200. With 10 divisions
                    // the default span is 30 * 10 = 300, so XScale stays 30. With 500 samples the
                    // span is 1000, which is above 300, so XScale becomes 1000 / 10 = 100.
                    double liveXDuration = xResolution * channelArray[h].Length;
                    double dbXDuration = xScale * w.XDivisions.Value;

                    w.XResolution = xResolution;
                    w.SetSamples(DatabaseControl.DbConverter.FloatToByteArray(channelArray[h]));

                    if (liveXDuration > dbXDuration)
                    {
                        // enlarge db-xScale to make it fit
                        w.XScale = liveXDuration / w.XDivisions;
                    }
                    else
                    {
                        w.XScale = xScale;
                    }

                    // SerieInfo is given the column's minimum and maximum, and the y origin and
                    // size per division are taken from it.
                    SerieInfo serieInfo = new SerieInfo(w.YDivisions.GetValueOrDefault());
                    serieInfo.Recalculate(minArr[i]);
                    serieInfo.Recalculate(maxArr[i]);
                    w.Yat0 = serieInfo.Yat0;
                    w.YScale = serieInfo.OneDivSize;
                    w.NumberOfSamples = lastLine;
                    i++;
                }
            }
            // The file is consumed: after this, Exists returns false and SnapshotID can no longer
            // read it.
            Delete();
        }


        /// <summary>
        /// Start
        /// </summary>
        /// <param name="parameters"></param>
        public void Start(Snapshot parentSnapshot, SelmetraReadingID[] parameters)
        {
            // Start a new file (and overwrite any existing file with the same name)
            Delete();
            // CreateNew would throw if the file still existed, which is why Delete runs first.
            // FileShare.ReadWrite lets SnapshotID open the file for reading while it is being
            // written.
            this.fileStream = File.Open(LocationId.CommonFolderDatabase + "LogData.csv", FileMode.CreateNew, FileAccess.Write, FileShare.ReadWrite);
            this.streamWriter = new StreamWriter(fileStream, Encoding.UTF8);

            this.parentSnapshot = parentSnapshot;
            this.parameters = parameters;

            if (streamWriter != null)
            {
                string line = string.Empty;
                // This line is the one that SnapshotID splits on ':' to read the id.
                line = "SnapshotID: " + parentSnapshot.SnapshotId.ToString();
                streamWriter.WriteLine(line);

                line = "XAxis";
                foreach (SelmetraReadingID item in this.parameters)
                {
                    line = line + "; " + item.ToString();
                }
                streamWriter.WriteLine(line);
                // Flushed at once, so a reader sees the header before any rows arrive.
                streamWriter.Flush();
            }

            // Only the last waveform's XZero and XResolution are kept. These set the x grid used
            // by the LogData methods; a waveform without an XZero (as the data-log screen makes
            // them) keeps the default.
            foreach (var w in parentSnapshot.Waveforms)
            {
                xZero = w.XZero ?? xZero;
                // Sets Xat0 on every waveform to 2, which is the same number as the default xZero.
                w.Xat0 = 2;
                // Value is read without a null check, so a waveform without an XResolution throws
                // here.
                xResolution = w.XResolution.Value;
            }
        }

        /// <summary>
        /// LogData1
        /// </summary>
        /// <param name="valueMap"></param>
        public void LogData1(IValueMap<SelmetraReadingID, double> valueMap)
        {
            // Works on a merged copy, so the map stored in lastSampleMap is a separate instance
            // from the caller's map.
            IValueMap<SelmetraReadingID, double> valueMap1 = new ValueMap<SelmetraReadingID, double>("LogData", 0);
            valueMap1.Merge(valueMap);

            if (this.lastSampleMap == null)
            {
                this.lastSampleMap = valueMap1;
            }

            double thisSampleTime = 0;
            valueMap1.TryGetValue(SelmetraReadingID.AbsoluteTime, out thisSampleTime);

            // Writes one row for each grid point up to this sample's time, and every such row
            // repeats this sample's values. Example: with xZero 2, a step of 0.5 and a sample time
            // of 3, rows are written at 0, 2, 2.5 and 3. The loop then stops with xValue at 3.5,
            // and that grid point waits for a later sample.
            while (xValue <= thisSampleTime)
            {
                string line = string.Empty;
                line += xValue.ToString(CultureInfo.CurrentCulture);

                foreach (var w in parentSnapshot.Waveforms)
                {
                    // The column is chosen by the waveform's channel number used as an index into
                    // parameters, not by the waveform's position.
                    SelmetraReadingID item = parameters[(int)w.Channel.Value];
                    double val = 0;
                    valueMap1.TryGetValue(item, out val);
                    // The format gives, for example, 1234.5 as "1.2345E03" and 0.00123 as
                    // "1.23E-03". The exponent shows a sign only when it is negative.
                    line = line + "; " + string.Format(CultureInfo.CurrentCulture, "{0:0.####E-00}", val);
                }
                if (streamWriter != null)
                {
                    streamWriter.WriteLine(line);
                    streamWriter.Flush();
                }
                // The post-increment makes the step after the first row go to xZero itself (n =
                // 0), then xZero + step, and so on.
                xValue = xZero + sampleCount++ * xResolution;
            }
            this.lastSampleMap = valueMap1;

        }


        /// <summary>
        /// LogData
        /// </summary>
        /// <param name="valueMap"></param>
        public void LogData(IValueMap<SelmetraReadingID, double> valueMap)
        {
            IValueMap<SelmetraReadingID, double> valueMap1 = new ValueMap<SelmetraReadingID, double>("LogData", 0);
            valueMap1.Merge(valueMap);

            if (this.lastSampleMap == null)
            {
                this.lastSampleMap = valueMap1;
            }

            double thisSampleTime = 0;
            valueMap1.TryGetValue(SelmetraReadingID.AbsoluteTime, out thisSampleTime);

            sampleCount++;
            // Unlike LogData1, each call writes exactly one row, stamped with the sample's own
            // time rather than a grid time.
            xValue = thisSampleTime;
            string line = string.Empty;
            // Uses the current culture, as the float.Parse calls in ReadData do.
            line += xValue.ToString("0.####");

            int k = 0;
            foreach (var w in parentSnapshot.Waveforms)
            {
                // Here the column is chosen by the waveform's position in the enumeration,
                // matching the order of the header names.
                SelmetraReadingID item = parameters[k++];
                double val = 0;
                valueMap1.TryGetValue(item, out val);
                line = line + "; " + string.Format(CultureInfo.CurrentCulture, "{0:0.####E-00}", val);
            }
            if (streamWriter != null)
            {
                streamWriter.WriteLine(line);
                streamWriter.Flush();
            }
            // xValue is replaced by the sample time at the start of the next call, so this grid
            // value never appears in a written row.
            xValue = xZero + sampleCount++ * xResolution;
            this.lastSampleMap = valueMap1;
        }

        /// <summary>
        /// Stop
        /// </summary>
        public void Stop()
        {
            if (this.streamWriter != null)
            {
                streamWriter.Flush();
                // Closing the StreamWriter also closes the FileStream it wraps. The separate close
                // below only releases the field.
                streamWriter.Close();
                streamWriter = null;
            }

            if (this.fileStream != null)
            {
                fileStream.Close();
                fileStream = null;
            }
        }

        /// <summary>
        /// Dispose
        /// </summary>
        public void Dispose()
        {
            // Only the writer is disposed here; fileStream keeps its reference.
            if (this.streamWriter != null)
            {
                streamWriter.Dispose();
                streamWriter = null;
            }
        }
    }
}
