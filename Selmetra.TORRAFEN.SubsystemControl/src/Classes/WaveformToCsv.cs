/*
 * Turns a snapshot's waveforms into a separator-delimited table in which each waveform gets its
 * own group of columns, placed side by side. SaveSnaphostToStream writes straight to a FileStream
 * in three steps. It first finds the longest sample count, then appends every waveform's fields to
 * 18 shared header lines and writes them. Last, it collects each waveform's x and y arrays and
 * writes one row per sample index. Convert builds the same layout as one string with unquoted
 * labels, an optional row cap and a start offset, and it fills header and sample lines waveform by
 * waveform in a single pass. In both, the trace type sets a group's width (Waveform 2, Envelope 3,
 * any other 4 cells), and a blank column separates neighbouring groups.
 */
using System;
using System.Data.Entity;
using Selmetra.TORRAFEN.BuildingBlocks.Customization;
using Selmetra.TORRAFEN.Common;
using Selmetra.TORRAFEN.DatabaseControl;
using Selmetra.TORRAFEN.SubsystemControl.Defines;
using System.Linq;
using System.IO;
using System.Text;
using TraceType = Selmetra.TORRAFEN.SubsystemControl.Defines.TraceType;

namespace Selmetra.TORRAFEN.SubsystemControl.Classes
{
    /// <summary>
    /// Converts the waveforms of a snapshot to csv.
    /// </summary>
    public class WaveformToCsv
    {
        #region SaveSnaphostToStream
        /// <summary>
        /// Saves the line to stream.
        /// </summary>
        /// <param name="waveformStream">The waveform stream.</param>
        /// <param name="line">The line.</param>
        /// <returns>true if all went ok.</returns>
        private static bool SaveLineToStream(FileStream waveformStream, string line)
        {
            // Encoding.ASCII turns each character outside 7-bit ASCII into '?', so unit labels
            // with such characters reach the file altered.
            byte[] info = Encoding.ASCII.GetBytes(line);
            waveformStream.Write(info, 0, info.Length);
            // The result is always true; a failed Write throws rather than returning false.
            return true;
        }

        /// <summary>
        /// Converts the snaphost to tab separated flukeview format.
        /// </summary>
        /// <param name="waveformStream">The waveform stream.</param>
        /// <param name="snapshot">The snapshot.</param>
        /// <param name="separator">The separator.</param>
        /// <returns>True if the everything went ok.</returns>
        public static bool SaveSnaphostToStream(FileStream waveformStream, Snapshot snapshot, char separator)
        {
            // Indices 0 to 16 hold the labelled header fields and index 17 a spacer line. Every
            // entry starts null, and the first += on a null string simply yields the appended
            // text.
            var waveformHeaderlines = 18;
            var linesToWrite = new string[waveformHeaderlines];
            var maxSamples = 0;
            foreach (var waveform in snapshot.Waveforms)
            {
                try
                {
                    // The longest waveform sets the row count. A waveform whose count can't be
                    // read resets the running maximum to 0, and later waveforms may raise it
                    // again.
                    maxSamples = Math.Max(maxSamples, (int)waveform.NumberOfSamples.Value);
                }
                catch (Exception)
                {
                    maxSamples = 0;
                }
            }

            if (maxSamples == 0)
            {
                // With no samples nothing is written to the stream, not even the header.
                return false;
            }

            var totalNumberOfWaveforms = snapshot.Waveforms.Count;
            var waveformCounter = 0;
            foreach (var waveform in snapshot.Waveforms)
            {
                // Incremented first, so it is 1-based; it equals the total only on the last
                // waveform, which the padding check below relies on.
                waveformCounter++;
                var channel = waveform.Channel.Value;
                var traceType = (TraceType)waveform.TraceType.Value;
                var timeStamp = waveform.TimeStamp.Value;
                // The invariant culture keeps '/' and ':' literal whatever the machine locale, so
                // dates always come out as two-digit month, day and year.
                var cultureInfo = CustomFormatProvider.InvariantCulture;
                var dateString = timeStamp.ToString("MM/dd/yy", cultureInfo);
                var timeString = timeStamp.ToString("HH:mm:ss", cultureInfo);
                var xScale = waveform.XScale.Value;
                var xZero = waveform.XZero.Value;
                // The header resolution is scale divided by the stored value: XScale 0.001 and
                // XResolution 50 give 2E-05 under the "0.####E-00" format below.
                var xResolution = xScale / waveform.XResolution.Value;
                var numberOfSamples = waveform.NumberOfSamples.Value;
                var xDivs = waveform.XDivisions.Value;
                var xUnit = UnitConverter.ConvertUnitToAlias((SelmetraUnitID)waveform.XUnit.Value);
                var xLabel = UnitConverter.ConstructLabel((SelmetraUnitId)waveform.XUnit.Value, xScale, true);
                var yScale = waveform.YScale.Value;
                var yZero = waveform.YZero.Value;
                var yAt0 = waveform.Yat0.Value;
                var yResolution = yScale / waveform.YResolution.Value;
                var accuracy = UnitConverter.NumDecimals(waveform.YResolution.Value);
                var yDivs = waveform.YDivisions.Value;
                var yUnit = UnitConverter.ConvertUnitToAlias((SelmetraUnitID)waveform.YUnit.Value);
                var yLabel = UnitConverter.ConstructLabel((SelmetraUnitId)waveform.YUnit.Value, yScale, false);
                // Example: Yat0 -2 and YScale 0.5 give yTop = -2 + 4 * 0.5 = 0, which is written
                // on the "Y At 50%" line.
                var yTop = yAt0 + 4 * yScale;

                var traceNr = waveform.TraceId.Value;
                var type = @"undefined";
                var title = @"undefined";
                var lineTemplate = 0;
                var yMax = 0;
                // The last decimal digit of TraceId selects the trace kind: 0 Input, 1 TrendPlot,
                // 2 Persistance, 3 Reference. Other values leave "undefined".
                if ((traceNr % 10) == 0)
                {
                    type = @"Input";
                    // Adding 65 maps channel 0 to 'A', 1 to 'B' and 3 to 'D', so TraceId 20 on
                    // channel 2 is titled "Input C".
                    title = ((char)(channel + 65)).ToString();
                    lineTemplate = 2;
                    // 0x10000 is 65536 and 0x100 is 256; the "Y Size" line prints them as
                    // 6.5536E04 and 2.56E02.
                    yMax = 0x10000;
                }
                else if ((traceNr % 10) == 1)
                {
                    type = @"TrendPlot";
                    // Trend plots are titled by number instead: TraceId 21 on channel 0 gives
                    // "TrendPlot 1".
                    title = $"{(channel + 1)}";
                    lineTemplate = 4;
                    yMax = 0x100;
                }
                else if ((traceNr % 10) == 2)
                {
                    type = @"Persistance";
                    title = ((char)(channel + 65)).ToString();
                    lineTemplate = 3;
                    yMax = 0x100;
                }
                else if ((traceNr % 10) == 3)
                {
                    type = @"Reference";
                    title = ((char)(channel + 65)).ToString();
                    lineTemplate = 3;
                    yMax = 0x100;
                }

                // The group width is set here from the trace type alone: Waveform 2, any other
                // type 4, and Envelope is changed to 3 just below.
                lineTemplate = traceType == TraceType.Waveform ? 2 : 4;

                if (traceType == TraceType.Envelope)
                {
                    lineTemplate = 3;
                    yMax = 0x100;
                }

                var trace = $"{type} {title}";
                // Labels and text values are quoted and numbers are left bare. Each waveform
                // appends its label and value after the cells of the waveforms before it on the
                // same line.
                linesToWrite[0] += string.Format(CustomFormatProvider.NumberFormat, "\"Title\"{0}\"{1}\"", separator, trace);
                // The ID is 1-based, so channel 0 writes 1.
                linesToWrite[1] += string.Format(CustomFormatProvider.NumberFormat, "\"ID\"{0}{1}", separator, channel + 1);
                linesToWrite[2] += string.Format(CustomFormatProvider.NumberFormat, "\"Type\"{0}\"{1}\"", separator, traceType.ToString());
                linesToWrite[3] += string.Format(CustomFormatProvider.NumberFormat, "\"Date\"{0}{1}", separator, dateString);
                linesToWrite[4] += string.Format(CustomFormatProvider.NumberFormat, "\"Time\"{0}{1}", separator, timeString);
                // "0.####E-00" keeps up to four decimals and a two-digit exponent that is signed
                // only when negative: 0.00125 prints as 1.25E-03 and 1500 as 1.5E03.
                linesToWrite[5] += string.Format(CustomFormatProvider.NumberFormat, "\"X Scale\"{0}{1:0.####E-00}", separator, xScale);
                linesToWrite[6] += string.Format(CustomFormatProvider.NumberFormat, "\"X At 0%\"{0}{1:0.####E-00}", separator, xZero);
                linesToWrite[7] += string.Format(CustomFormatProvider.NumberFormat, "\"X Resolution\"{0}{1:0.####E-00}", separator, xResolution);
                // X Size, and Y Size below, carry two values (count and divisions), so they fill
                // three cells instead of two, which is why the padding below treats them apart.
                linesToWrite[8] += string.Format(CustomFormatProvider.NumberFormat, "\"X Size\"{0}{1}{2}{3}", separator, numberOfSamples, separator, xDivs);
                linesToWrite[9] += string.Format(CustomFormatProvider.NumberFormat, "\"X Unit\"{0}\"{1}\"", separator, xUnit);
                linesToWrite[10] += string.Format(CustomFormatProvider.NumberFormat, "\"X Label\"{0}\"{1}\"", separator, xLabel);
                linesToWrite[11] += string.Format(CustomFormatProvider.NumberFormat, "\"Y Scale\"{0}{1:0.####E-00}", separator, yScale);
                linesToWrite[12] += string.Format(CustomFormatProvider.NumberFormat, "\"Y At 50%\"{0}{1:0.####E-00}", separator, yTop);
                linesToWrite[13] += string.Format(CustomFormatProvider.NumberFormat, "\"Y Resolution\"{0}{1:0.####E-00}", separator, yResolution);
                linesToWrite[14] += string.Format(CustomFormatProvider.NumberFormat, "\"Y Size\"{0}{1:0.####E-00}{2}{3}", separator, yMax, separator, yDivs);
                linesToWrite[15] += string.Format(CustomFormatProvider.NumberFormat, "\"Y Unit\"{0}\"{1}\"", separator, yUnit);
                linesToWrite[16] += string.Format(CustomFormatProvider.NumberFormat, "\"Y Label\"{0}\"{1}\"", separator, yLabel);

                // Only waveforms before the last get padding, so the final group ends without
                // trailing separators.
                if (waveformCounter < totalNumberOfWaveforms)
                {
                    for (int i = 0; i < waveformHeaderlines - 1; i++)
                    {
                        // Each header group must span as many cells as its data rows plus the
                        // blank column. Template 3 adds one filler cell and template 4 adds two.
                        // With ';' and an Envelope, the title line becomes "Title";"Input A"; ;;
                        // and the next group starts there, giving 4 cells, like x;y;max plus the
                        // blank column.
                        switch (lineTemplate)
                        {
                            case 3:
                                linesToWrite[i] += string.Format("{0}{1}", separator, " ");
                                break;
                            case 4:
                                linesToWrite[i] += string.Format("{0}{1}{2}{3}", separator, " ", separator, " ");
                                break;
                            case 2:
                            default:
                                break;
                        }

                        // Ordinary entries (not indices 8 or 14) still need their empty cell and
                        // the separator that opens the next group. The two-value size entries
                        // already used that cell for divisions, so they get the separator alone.
                        if (i != 8 && i != 14)
                        {
                            linesToWrite[i] += string.Format("{0}{1}{2}", separator, string.Empty, separator);
                        }
                        else
                        {
                            linesToWrite[i] += string.Format("{0}", separator);
                        }
                    }
                }

                // The spacer line gets one space per waveform and no separators, so three
                // waveforms give "   ".
                linesToWrite[17] += string.Format(CustomFormatProvider.NumberFormat, " ");
            }

            for (int i = 0; i < waveformHeaderlines; i++)
            {
                SaveLineToStream(waveformStream, linesToWrite[i] + "\n");
            }

            // These parallel arrays are filled in the same enumeration order as the header loop,
            // so index k in each array and column group k describe the same waveform.
            var numberOfSamples1 = new long[snapshot.Waveforms.Count];
            var traceTypes = new TraceType[snapshot.Waveforms.Count];
            var xzeros = new double[snapshot.Waveforms.Count];
            var xValues = new double[snapshot.Waveforms.Count][];
            var yValues = new double[snapshot.Waveforms.Count][];
            var ymaxValues = new double[snapshot.Waveforms.Count][];
            var yMinValues = new double[snapshot.Waveforms.Count][];
            var decimalsValue = new int[snapshot.Waveforms.Count];

            waveformCounter = 0;
            foreach (var waveform in snapshot.Waveforms)
            {
                decimalsValue[waveformCounter] = UnitConverter.NumDecimals(waveform.YResolution.Value);
                traceTypes[waveformCounter] = (TraceType)waveform.TraceType.Value;
                xzeros[waveformCounter] = waveform.XZero.Value;
                var waveformXzero = waveform;
                double xzeroValue = xzeros[waveformCounter];

                // The per-waveform count returned here, not maxSamples, bounds how many rows of
                // that waveform hold values. The overload, underload and invalid markers are
                // passed along with the waveform.
                WaveformData.GetXandYvalues(waveformXzero, xzeroValue, out xValues[waveformCounter], out yValues[waveformCounter], out ymaxValues[waveformCounter], out yMinValues[waveformCounter], out numberOfSamples1[waveformCounter], waveform.OverLoad.Value, waveform.UnderLoad.Value, waveform.Invalid.Value);

                waveformCounter++;
            }

            // One row per index up to the longest waveform; sample values use six decimals instead
            // of the header's four.
            for (int sampleIxd = 0; sampleIxd < maxSamples; sampleIxd++)
            {
                string lineToWrite = string.Empty;
                int waveformIxd;
                for (waveformIxd = 0; waveformIxd < snapshot.Waveforms.Count; waveformIxd++)
                {
                    // A waveform shorter than maxSamples writes empty cells for each
                    // missing row.
                    if (sampleIxd < numberOfSamples1[waveformIxd])
                    {
                        if (traceTypes[waveformIxd] == TraceType.Waveform)
                        {
                            lineToWrite += string.Format(CustomFormatProvider.NumberFormat, "{0}{1}{2}", xValues[waveformIxd][sampleIxd].ToString("0.######E-00", CustomFormatProvider.NumberFormat), separator, yValues[waveformIxd][sampleIxd].ToString("0.######E-00", CustomFormatProvider.NumberFormat));
                        }
                        else if (traceTypes[waveformIxd] == TraceType.Envelope)
                        {
                            lineToWrite += string.Format(CustomFormatProvider.NumberFormat, "{0}{1}{2}{3}{4}", xValues[waveformIxd][sampleIxd].ToString("0.######E-00", CustomFormatProvider.NumberFormat), separator, yValues[waveformIxd][sampleIxd].ToString("0.######E-00", CustomFormatProvider.NumberFormat), separator, ymaxValues[waveformIxd][sampleIxd].ToString("0.######E-00", CustomFormatProvider.NumberFormat));
                        }
                        else if (traceTypes[waveformIxd] == TraceType.MinAvgMax)
                        {
                            lineToWrite += string.Format(CustomFormatProvider.NumberFormat, "{0}{1}{2}{3}{4}{5}{6}", xValues[waveformIxd][sampleIxd].ToString("0.######E-00", CustomFormatProvider.NumberFormat), separator, yValues[waveformIxd][sampleIxd].ToString("0.######E-00", CustomFormatProvider.NumberFormat), separator, ymaxValues[waveformIxd][sampleIxd].ToString("0.######E-00", CustomFormatProvider.NumberFormat), separator, yMinValues[waveformIxd][sampleIxd].ToString("0.######E-00", CustomFormatProvider.NumberFormat));
                        }
                    }
                    else
                    {
                        // An absent sample still needs its group's inner separators so later
                        // groups stay aligned: Envelope (x, y, max) takes 2, MinAvgMax 3 and any
                        // other type 1.
                        lineToWrite += new string(separator, traceTypes[waveformIxd] == TraceType.Envelope ? 2 : (traceTypes[waveformIxd] == TraceType.MinAvgMax ? 3 : 1));
                    }

                    // The empty cell plus separator forms the blank column between groups; the
                    // last group gets none.
                    if (waveformIxd < totalNumberOfWaveforms - 1)
                    {
                        lineToWrite += string.Format("{0}{1}{2}", separator, string.Empty, separator);
                    }
                }

                // Rows end with "\n" only, as the header lines do.
                SaveLineToStream(waveformStream, lineToWrite + "\n");
            }

            return true;
        }
        #endregion

        #region Convert
        /// <summary>
        /// Gets the maximum of the snapshot.
        /// </summary>
        /// <param name="snapshot">Snapshot to measure.</param>
        /// <returns>Number of max samples in the snapshot.</returns>
        public static int GetMaxNumberOfSamples(Snapshot snapshot)
        {
            // An empty snapshot returns 0. A waveform whose count can't be read resets the running
            // maximum, as in the two methods below.
            var numberOfSamples = 0;
            foreach (var waveform in snapshot.Waveforms)
            {
                try
                {
                    numberOfSamples = Math.Max(numberOfSamples, (int)waveform.NumberOfSamples.Value);
                }
                catch (Exception)
                {
                    numberOfSamples = 0;
                }
            }

            return numberOfSamples;
        }

        /// <summary>
        /// Converts the snaphost to tab separated flukeview format.
        /// </summary>
        /// <param name="snapshot">The snapshot.</param>
        /// <param name="separator">The separator.</param>
        /// <param name="maxSamples">Max amount of samples in the csv file.</param>
        /// <param name="fromIndex">Index of the first sample to write.</param>
        /// <returns>The csv text, or null if there are no samples.</returns>
        public static string Convert(Snapshot snapshot, char separator, int maxSamples = -1, int fromIndex = 0)
        {
            // It stays null until the first waveform is processed, when the row count is known.
            string[] linesToWrite = null;
            var waveformHeaderlines = 18;
            var numberOfSamples1 = 0;
            foreach (var waveform in snapshot.Waveforms)
            {
                try
                {
                    numberOfSamples1 = Math.Max(numberOfSamples1, (int)waveform.NumberOfSamples.Value);
                }
                catch (Exception)
                {
                    numberOfSamples1 = 0;
                }
            }

            if (numberOfSamples1 == 0)
            {
                // Convert returns null, not an empty string, when no waveform has samples.
                return null;
            }

            if (maxSamples != -1)
            {
                // -1 means no cap. With a longest waveform of 1000 samples, maxSamples 200 gives
                // 200 rows.
                numberOfSamples1 = Math.Min(numberOfSamples1, maxSamples);
            }

            var totalNumberOfWaveforms = snapshot.Waveforms.Count;
            var nrOfType1 = 0;
            foreach (var waveform in snapshot.Waveforms)
            {
                // 1-based, so nrOfType1 equals the total only on the last waveform.
                nrOfType1++;
                var channel = waveform.Channel.Value;
                var traceType = (TraceType)waveform.TraceType.Value;
                var timeStamp = waveform.TimeStamp.Value;
                var cultureInfo = CustomFormatProvider.InvariantCulture;
                var dateString = timeStamp.ToString("MM/dd/yy", cultureInfo);
                var timeString = timeStamp.ToString("HH:mm:ss", cultureInfo);
                var xScale = waveform.XScale.Value;
                var xZero = waveform.XZero.Value;
                var xResolution = xScale / waveform.XResolution.Value;
                var numberOfSamples = waveform.NumberOfSamples.Value;
                var xDivs = waveform.XDivisions.Value;
                var xUnit = UnitConverter.ConvertUnitToAlias((SelmetraUnitID)waveform.XUnit.Value);
                var xLabel = UnitConverter.ConstructLabel((SelmetraUnitId)waveform.XUnit.Value, xScale, true);

                var yScale = waveform.YScale.Value;
                var yZero = waveform.YZero.Value;
                var yAt0 = waveform.Yat0.Value;
                var yResolution = yScale / waveform.YResolution.Value;
                var yDivs = waveform.YDivisions.Value;
                var yUnit = UnitConverter.ConvertUnitToAlias((SelmetraUnitID)waveform.YUnit.Value);
                var yLabel = UnitConverter.ConstructLabel((SelmetraUnitId)waveform.YUnit.Value, yScale, false);
                // Half the divisions times the scale: with 8 divisions, YScale 0.5 and Yat0 -2,
                // yTop = -2 + 4 * 0.5 = 0.
                var yTop = yAt0 + waveform.YDivisions.Value / 2 * yScale;

                var traceNr = waveform.TraceId.Value;
                double[] xValues = null;
                double[] yValues = null;
                double[] yMaxValues = null;
                double[] yMinValues = null;
                var numberOfSamples11 = numberOfSamples;

                // numberOfSamples11 is replaced by the count returned here; it bounds the reads
                // below and is what "X Size" reports.
                WaveformData.GetXandYvalues(waveform, xZero, out xValues, out yValues, out yMaxValues, out yMinValues, out numberOfSamples11, waveform.OverLoad.Value, waveform.UnderLoad.Value, waveform.Invalid.Value);

                if (linesToWrite == null)
                {
                    // The array holds 18 header lines plus one line per row. Every waveform
                    // appends its cells to these same lines.
                    linesToWrite = new string[waveformHeaderlines + numberOfSamples1];
                }

                var type = @"undefined";
                var title = @"undefined";
                var lineTemplate = 0;
                var yMax = 0;
                if ((traceNr % 10) == 0)
                {
                    type = @"Input";
                    title = ((char)(channel + 65)).ToString();
                    yMax = 0x10000;
                }
                else if ((traceNr % 10) == 1)
                {
                    type = @"TrendPlot";
                    title = $"{(channel + 1)}";
                    yMax = 0x100;
                }
                else if ((traceNr % 10) == 2)
                {
                    type = @"Persistance";
                    title = ((char)(channel + 65)).ToString();
                    yMax = 0x100;
                }
                else if ((traceNr % 10) == 3)
                {
                    type = @"Reference";
                    title = ((char)(channel + 65)).ToString();
                    yMax = 0x100;
                }

                var trace = $"{type} {title}";
                // The same widths as in SaveSnaphostToStream: Envelope 3, Waveform 2, any other
                // type 4.
                switch (traceType)
                {
                    case TraceType.Envelope:
                        lineTemplate = 3;
                        break;
                    case TraceType.Waveform:
                        lineTemplate = 2;
                        break;
                    default:
                        lineTemplate = 4;
                        break;
                }

                // Unlike SaveSnaphostToStream, labels and text values here are written without
                // quotes.
                linesToWrite[0] += string.Format(CustomFormatProvider.NumberFormat, "Title{0}{1}", separator, trace);
                linesToWrite[1] += string.Format(CustomFormatProvider.NumberFormat, "ID{0}{1}", separator, channel + 1);
                linesToWrite[2] += string.Format(CustomFormatProvider.NumberFormat, "Type{0}{1}", separator, traceType.ToString());
                linesToWrite[3] += string.Format(CustomFormatProvider.NumberFormat, "Date{0}{1}", separator, dateString);
                linesToWrite[4] += string.Format(CustomFormatProvider.NumberFormat, "Time{0}{1}", separator, timeString);
                linesToWrite[5] += string.Format(CustomFormatProvider.NumberFormat, "X Scale{0}{1:0.####E-00}", separator, xScale);
                linesToWrite[6] += string.Format(CustomFormatProvider.NumberFormat, "X At 0%{0}{1:0.####E-00}", separator, xZero);
                linesToWrite[7] += string.Format(CustomFormatProvider.NumberFormat, "X Resolution{0}{1:0.####E-00}", separator, xResolution);
                linesToWrite[8] += string.Format(CustomFormatProvider.NumberFormat, "X Size{0}{1}{2}{3}", separator, numberOfSamples11, separator, xDivs);
                linesToWrite[9] += string.Format(CustomFormatProvider.NumberFormat, "X Unit{0}{1}", separator, xUnit);
                linesToWrite[10] += string.Format(CustomFormatProvider.NumberFormat, "X Label{0}{1}", separator, xLabel);
                linesToWrite[11] += string.Format(CustomFormatProvider.NumberFormat, "Y Scale{0}{1:0.####E-00}", separator, yScale);
                linesToWrite[12] += string.Format(CustomFormatProvider.NumberFormat, "Y At 50%{0}{1:0.####E-00}", separator, yTop);
                linesToWrite[13] += string.Format(CustomFormatProvider.NumberFormat, "Y Resolution{0}{1:0.####E-00}", separator, yResolution);
                linesToWrite[14] += string.Format(CustomFormatProvider.NumberFormat, "Y Size{0}{1:0.####E-00}{2}{3}", separator, yMax, separator, yDivs);
                linesToWrite[15] += string.Format(CustomFormatProvider.NumberFormat, "Y Unit{0}{1}", separator, yUnit);
                linesToWrite[16] += string.Format(CustomFormatProvider.NumberFormat, "Y Label{0}{1}", separator, yLabel);

                if (nrOfType1 < totalNumberOfWaveforms)
                {
                    for (int i = 0; i < waveformHeaderlines - 1; i++)
                    {
                        // Filler cells are ", " pairs, and the space of the last pair runs into
                        // the next group's label. On ordinary lines a Waveform gets 2 + 2 - 2 = 2
                        // pairs, giving Title, value, " ", " Title..." (3 cells, like x, y and the
                        // blank column). The size lines get one pair fewer because they already
                        // hold a third value.
                        var templateSize = (i != 8 && i != 14) ? 2 : 3;
                        var templateCount = lineTemplate + 2 - templateSize;

                        for (int templateIndex = 0; templateIndex < templateCount; templateIndex++)
                        {
                            linesToWrite[i] += string.Format("{0}{1}", separator, " ");
                        }
                    }
                }

                // One space per waveform on the spacer line, with no separators.
                linesToWrite[17] += string.Format(CustomFormatProvider.NumberFormat, " ");

                for (int sampleCounter = 0; sampleCounter < numberOfSamples1; sampleCounter++)
                {
                    // fromIndex shifts the window. With fromIndex 100, a cap of 50 rows and a
                    // waveform of 120 samples, rows 0 to 19 take samples 100 to 119 and rows 20 to
                    // 49 get empty cells.
                    if (fromIndex + sampleCounter < numberOfSamples11)
                    {
                        if (traceType == TraceType.Waveform)
                        {
                            // fromIndex shifts the source index, and the bound check above
                            // includes it.
                            linesToWrite[waveformHeaderlines + sampleCounter] += string.Format(CustomFormatProvider.NumberFormat, "{0}{1}{2}", xValues[fromIndex + sampleCounter].ToString("0.######E-00", CustomFormatProvider.NumberFormat), separator, yValues[fromIndex + sampleCounter].ToString("0.######E-00", CustomFormatProvider.NumberFormat));
                        }
                        else if (traceType == TraceType.Envelope)
                        {
                            linesToWrite[waveformHeaderlines + sampleCounter] += string.Format(CustomFormatProvider.NumberFormat, "{0}{1}{2}{3}{4}", xValues[fromIndex + sampleCounter].ToString("0.######E-00", CustomFormatProvider.NumberFormat), separator, yValues[fromIndex + sampleCounter].ToString("0.######E-00", CustomFormatProvider.NumberFormat), separator, yMaxValues[fromIndex + sampleCounter].ToString("0.######E-00", CustomFormatProvider.NumberFormat));
                        }
                        else if (traceType == TraceType.MinAvgMax)
                        {
                            linesToWrite[waveformHeaderlines + sampleCounter] += string.Format(CustomFormatProvider.NumberFormat, "{0}{1}{2}{3}{4}{5}{6}", xValues[fromIndex + sampleCounter].ToString("0.######E-00", CustomFormatProvider.NumberFormat), separator, yValues[fromIndex + sampleCounter].ToString("0.######E-00", CustomFormatProvider.NumberFormat), separator, yMaxValues[fromIndex + sampleCounter].ToString("0.######E-00", CustomFormatProvider.NumberFormat), separator, yMinValues[fromIndex + sampleCounter].ToString("0.######E-00", CustomFormatProvider.NumberFormat));
                        }
                    }
                    else
                    {
                        // lineTemplate - 1 separators leave the group's cells empty but keep its
                        // width: 1 for Waveform, 2 for Envelope, 3 for the others.
                        linesToWrite[waveformHeaderlines + sampleCounter] += new string(separator, lineTemplate - 1);
                    }

                    // This appends the blank column and the separator that opens the next
                    // waveform's group on this row; the last waveform gets none.
                    if (nrOfType1 < totalNumberOfWaveforms)
                    {
                        linesToWrite[waveformHeaderlines + sampleCounter] += string.Format("{0}{1}{2}", separator, string.Empty, separator);
                    }
                }
            }

            string result = null;
            if (linesToWrite != null)
            {
                foreach (var line in linesToWrite)
                {
                    // result starts null, and null + line yields line, so the text is the header
                    // and sample lines each ended with "\n".
                    result += line + "\n";
                }
            }

            return result;
        }
        #endregion
    }
}
