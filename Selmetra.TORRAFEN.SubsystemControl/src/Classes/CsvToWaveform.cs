/*
 * Turns a text export of one to eight traces into Waveform records and adds them, in column order,
 * to a Snapshot. Both public loaders follow the same path. One reads a FileStream line by line and
 * the other takes the lines as an array. The first line's token count gives the number of traces,
 * a 17-line header is parsed key by key into each trace's metadata, and the data rows are packed
 * as 4-byte floats into one byte buffer per trace. ExtractItems splits every line,
 * ExtractChannelAndTraceId and ExtractTraceType fill the identity and type fields, and
 * InitializeWaveform sets defaults that the header then overwrites. The Type row must come before
 * the data rows, since its per-trace column widths decide which cells each trace reads.
 */
using Selmetra.TORRAFEN.BuildingBlocks;
using Selmetra.TORRAFEN.BuildingBlocks.Assertion;
using Selmetra.TORRAFEN.BuildingBlocks.Customization;
using Selmetra.TORRAFEN.BuildingBlocks.Logging;
using Selmetra.TORRAFEN.DatabaseControl;
using Selmetra.TORRAFEN.SubsystemControl.Defines;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using TraceType = Selmetra.TORRAFEN.SubsystemControl.Defines.TraceType;

namespace Selmetra.TORRAFEN.SubsystemControl.Classes
{
    /// <summary>
    /// Every member is static and holds no state beyond the logger; each loader call builds its own
    /// Waveform list and byte buffers and only touches the Snapshot it is given.
    /// </summary>
    public class CsvToWaveform
    {
        /// <summary>
        /// Shared by all members; each path that returns false writes a warning or error here
        /// first.
        /// </summary>
        private static readonly ILogger Log = BuildingBlocks.Logging.Logger.GetLogger(2);

        /// <summary>
        /// Translate input text to english, to support all languages of the user interface
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        private static string ToEnglish(string input)
        {
            if (input != null)
            {
                // Case-sensitive match on the whole word: the German and French labels fold to the
                // English one, while TrendPlot and Persistance map to themselves. Null or any
                // other word yields an empty string, which equals none of the names
                // ExtractChannelAndTraceId compares against, so such titles fall through to its
                // later branches.
                switch (input)
                {
                    case "Eingang":
                    case "Entrée":
                    case "Input":
                        return "Input";

                    case "TrendPlot":
                        return "TrendPlot";

                    case "Referenz":
                    case "Référence":
                    case "Reference":
                        return "Reference";

                    case "Persistance":
                        return "Persistance";

                    case "Hüllkurve":
                    case "Enveloppe":
                    case "Envelope":
                        return "Envelope";
                }
            }

            return "";
        }

        /// <summary>
        /// New implementation 
        /// </summary>
        /// <param name="waveformStream">Stream with CSV file data</param>
        /// <param name="snapshot">snapshot to enrich with waveform</param>
        /// <returns></returns>
        public static bool LoadSnapshotFromStream(FileStream waveformStream, Snapshot snapshot)
        {
            // Fixed at 1 in this method, so NumberOfSamples equals the X Size value and each data
            // row fills exactly one sample slot.
            long frequencyTimes = 1;    // default
            // A null stream is refused before a reader is built; an open but empty stream is
            // caught next, because its first ReadLine returns null.
            if (waveformStream == null)
            {
                Log.Warning("Empty csv file");
                return false;
            }

            var sr = new StreamReader(waveformStream);
            // The first line is read here only to count the traces; the header loop below starts
            // from this same line, so it is also parsed as the first header row.
            string curLine = sr.ReadLine();

            if (curLine == null)
            {
                Log.Warning("cant read from stream");
                return false;
            }
            // putting types in a list
            List<string> listTokens = ExtractItems(curLine);

            // Each trace owns two cells on the first line, key and value. Example: ID;1;ID;2 gives
            // four tokens and two traces; five tokens also give two, since the integer division
            // truncates. Blank cells are dropped by ExtractItems and don't count. More than eight
            // is refused because the buffer table below has eight slots.
            int nrOfWaveforms = listTokens.Count / 2;
            if (nrOfWaveforms == 0 || nrOfWaveforms > 8)
            {
                Log.Warning("Invalid number of waveforms detected");
                return false;
            }
            var waveforms = new List<Waveform>();
            for (int waveIdx = 0; waveIdx < nrOfWaveforms; waveIdx++)
            {
                waveforms.Add(new Waveform());
            }
            foreach (var waveform in waveforms)
            {
                // Defaults go in before any header row is read, so fields the header doesn't
                // supply keep them, for example 12 X and 10 Y divisions when the size rows carry
                // no division cells.
                InitializeWaveform(waveform);
            }
            // waveformColumns receives each ExtractTraceType result. waveformColumnsList collects
            // those results in trace order, and it is the only source of each trace's column width
            // in the data rows.
            int waveformColumns = 0;
            // Holds the Date row's tokens until the Time row, which builds each trace's timestamp
            // from both rows.
            List<string> dateList = null;
            var waveformColumnsList = new List<int>();
            // Counts every line taken from the reader, blank ones included. It caps the header at
            // 17 lines and later stops the data loop at 17 plus the largest sample count.
            int lineCounter = 0;
            // loop over 17 lines in the CSV file
            while (lineCounter < 17 && curLine != null)
            {
                // On the first pass curLine still holds the line read above, so the counting line
                // is handled like any other header row.
                lineCounter++;
                listTokens = ExtractItems(curLine);
                int arrayIndex = 1;

                // The next line is fetched before the blank check, so continue moves on instead of
                // repeating the same line. A blank line still uses up one of the 17 header slots.
                curLine = sr.ReadLine();

                if (listTokens.Count == 0)
                {
                    continue;
                }

                // handle all waveforms on the current line
                foreach (var waveform in waveforms)
                {

                    // for the type the td type is thrown away, but not extracted such we get a increment of two, for the channels a column contains either 2 or 3 columns. Type of waveform defines the number.
                    var arrayIndexIncrement = 2;
                    // Only the first cell of the row picks the case, and that case applies to
                    // every trace. The other traces' key cells are stepped over by arrayIndex,
                    // which starts at 1 and grows by arrayIndexIncrement per trace. Example with
                    // two traces: Y Scale;0.5;Y Scale;2 reads 0.5 for the first trace at index 1
                    // and 2 for the second at index 3.
                    switch (listTokens[0])
                    {
                        case "ID":                      // "ID".
                        case "X Label":                 // "X Label".
                        case "Y Label":                 // "Y Label".
                            // no data stored
                            break;

                        case "Title":                   // "Title".
                            // The title cell keeps its inner spaces, because ExtractItems never
                            // splits on spaces; ExtractChannelAndTraceId splits it into words
                            // itself.
                            ExtractChannelAndTraceId(listTokens[arrayIndex], waveform);
                            break;

                        case "Type":                    // "Type".
                            // Appends one width per trace in trace order, so the Type row must
                            // appear once and before the data. A type that ExtractTraceType
                            // rejects appends 0, and that trace then takes no columns of its own
                            // in the data rows.
                            ExtractTraceType(listTokens[arrayIndex], waveform, out waveformColumns);
                            waveformColumnsList.Add(waveformColumns);
                            break;

                        // expect the date to be set. We extract the values on the line with time
                        case "Date":                    // "Date".
                            // Nothing is parsed yet; the same token positions are read again when
                            // the Time row arrives.
                            dateList = listTokens;
                            break;

                        // expect the time to be set, also updating the date
                        case "Time":                    // "Time".
                            var timesList = listTokens;

                            // The Date row must come before the Time row, because dateList is only
                            // set by the Date case.
                            var datesString = dateList[arrayIndex];
                            var timesString = timesList[arrayIndex];

                            // Dates are split on '-' and, when that yields a single piece, on '/'.
                            // The pieces are read as month, day and two-digit year, and the time
                            // is read as hours, minutes and seconds.
                            var datesTokens = datesString.Split(new char[] { '-' });
                            if (datesTokens.Length == 1)
                            {
                                datesTokens = datesString.Split(new char[] { '/' });
                            }
                            var timesTokens = timesString.Split(new char[] { ':' });
                            try
                            {
                                // Example: date 03/15/21 and time 14:05:09 give 2021-03-15
                                // 14:05:09. Too few pieces, non-numeric pieces or an impossible
                                // date throw inside the try, and the load ends with false.
                                var timeStamp = new DateTime(2000 + int.Parse(datesTokens[2]), int.Parse(datesTokens[0]), int.Parse(datesTokens[1]), int.Parse(timesTokens[0]), int.Parse(timesTokens[1]), int.Parse(timesTokens[2]));
                                waveform.TimeStamp = timeStamp;
                            }
                            catch
                            {
                                Log.Error("Invalid Data Time");
                                return false;
                            }
                            break;

                        case "X Scale":                 // "X Scale".
                            // Numbers are parsed with NumberStyles.Any and the application's
                            // number format; ExtractItems has already turned decimal commas into
                            // points.
                            var xScale = double.Parse(listTokens[arrayIndex], NumberStyles.Any, CustomFormatProvider.NumberFormat);
                            Assert.IsPositive(xScale, "Invalid X Scale");
                            waveform.XScale = xScale;
                            break;

                        case "X At 0%":                   // "X At 0%".
                            var xZero = double.Parse(listTokens[arrayIndex], NumberStyles.Any, CustomFormatProvider.NumberFormat);
                            // Stored as read, with no range check, so zero and negative values
                            // pass.
                            waveform.XZero = xZero;
                            break;

                        case "X Resolution":            // "X Resolution".
                            var xResolution = double.Parse(listTokens[arrayIndex], NumberStyles.Any, CustomFormatProvider.NumberFormat);
                            Assert.IsPositive(xResolution, "Invalid X Resolution");
                            Assert.NotNull(waveform.XScale, "XScale not available");
                            // Stores the step per sample rather than the value read: XScale
                            // divided by the resolution. Example: X Scale 0.01 with X Resolution
                            // 1000 gives 0.00001. The X Scale row must come earlier in the header,
                            // or XScale is still unset here.
                            waveform.XResolution = waveform.XScale / xResolution;
                            break;

                            case "X Size":                 // "X Size".
                            // The size is the trace's sample count. It is compared with the stream
                            // length in bytes, and that check is skipped for streams that can't
                            // seek.
                            var xSize = long.Parse(listTokens[arrayIndex], NumberStyles.Any, CustomFormatProvider.NumberFormat);
                            Assert.IsPositive(xSize, "Invalid X Size");
                            // every sample occupies at least one line of the file
                            if (waveformStream.CanSeek && xSize > waveformStream.Length)
                            {
                                Log.Error("Invalid X Size");
                                return false;
                            }
                            waveform.NumberOfSamples = xSize * frequencyTimes;
                            int extraTokens;
                            // With a division cell after each size, the row has exactly three
                            // tokens per trace. Example for two traces: X Size;1000;10;X
                            // Size;500;10 has six tokens, 6 - 3*2 = 0, so the cell after each size
                            // is read as divisions. Without division cells there are four tokens,
                            // the difference is -2, and XDivisions keeps its default of 12.
                            extraTokens = listTokens.Count - 3 * nrOfWaveforms;
                            if (extraTokens == 0)
                            {
                                var xDivisions = short.Parse(listTokens[arrayIndex + 1], NumberStyles.Any, CustomFormatProvider.NumberFormat);
                                Assert.IsPositive((int)xDivisions, "Invalid X Div");
                                waveform.XDivisions = xDivisions;
                            }
                            // The step per trace is recomputed from this row: six tokens over two
                            // traces give 3, four give 2. Either way arrayIndex lands on the next
                            // trace's size cell.
                            arrayIndexIncrement = listTokens.Count / nrOfWaveforms;
                            break;

                        case "X Unit":                  // "X Unit".
                            var xUnitText = listTokens[arrayIndex];
                            // The unit text goes through UnitConverter and is stored as a short
                            // code.
                            waveform.XUnit = (short)UnitConverter.ConvertAliasToUnit(xUnitText);
                            break;

                        case "Y Scale":                 // "Y Scale".
                            var yScale = double.Parse(listTokens[arrayIndex], NumberStyles.Any, CustomFormatProvider.NumberFormat);
                            Assert.IsPositive(yScale, "Invalid Y Scale");
                            waveform.YScale = yScale;
                            break;

                        case "Y At 50%":                  // "Y At 50%".
                            var yAt0 = double.Parse(listTokens[arrayIndex], NumberStyles.Any, CustomFormatProvider.NumberFormat);
                            Assert.NotNull(waveform.YScale, "YScale not available");
                            // Stores the value read minus four Y Scale steps. Example: Y At 50% of
                            // 2.0 with Y Scale 0.5 gives Yat0 = 2.0 - 4 * 0.5 = 0.0. The Y Scale
                            // row must come before this row.
                            waveform.Yat0 = yAt0 - 4 * waveform.YScale;
                            break;

                        case "Y Resolution":            // "Y Resolution".
                            var yResolution = double.Parse(listTokens[arrayIndex], NumberStyles.Any, CustomFormatProvider.NumberFormat);
                            Assert.IsPositive(yResolution, "Invalid Y Resolution");
                            Assert.NotNull(waveform.YScale, "YScale not available");
                            // Same form as on the X axis, YScale divided by the value read.
                            // Example: 0.5 / 256 = 0.001953125.
                            waveform.YResolution = waveform.YScale / yResolution;
                            break;

                        case "Y Size":                 // "Y Size".
                            // This is an optional value, only set for newer waveforms. 
                            int ydiv;
                            // Same three-tokens-per-trace test as X Size. Only the division cell
                            // after each size is kept; the size value itself is never stored.
                            ydiv = listTokens.Count - 3 * nrOfWaveforms;
                            if (ydiv == 0)
                            {
                                var yDivisions = short.Parse(listTokens[arrayIndex + 1], NumberStyles.Any, CustomFormatProvider.NumberFormat);
                                Assert.IsPositive((int)yDivisions, "Invalid Y Div");
                                waveform.YDivisions = yDivisions;
                            }
                            // As for X Size, this keeps arrayIndex on each trace's size cell
                            // whether or not division cells are present.
                            arrayIndexIncrement = listTokens.Count / nrOfWaveforms;
                            break;

                        case "Y Unit":                  // "Y Unit".
                            var yUnitText = listTokens[arrayIndex];
                            waveform.YUnit = (short)UnitConverter.ConvertAliasToUnit(yUnitText);
                            break;

                        default:
                            // Any key other than the 17 handled above ends the whole load with
                            // false.
                            Log.Error("Invalid token: " + listTokens[0]);
                            return false;
                    }
                    arrayIndex += arrayIndexIncrement;
                }
            }

            // Largest sample count over all traces; it sizes every buffer and bounds the data
            // loop. Example: traces of 1000 and 500 samples give 1000. A trace without an X Size
            // row has a null count, and the lifted comparison is false for it, so it is passed
            // over.
            long maxSamples = 0;
            foreach (var waveform in waveforms)
            {
                if ((waveform.NumberOfSamples > maxSamples) && waveform.NumberOfSamples != null)
                {
                    maxSamples = waveform.NumberOfSamples.Value;
                }
            }

            // One buffer per trace, indexed by trace position. The stride is 4 bytes per sample
            // for one stored value, 8 for two and 12 for three. A trace with any other type gets
            // no buffer.
            var waveformsArray = new byte[8][];
            int waveformCount = 0;
            foreach (var waveform in waveforms)
            {
                switch ((int?)waveform.TraceType)
                {
                    case (int)TraceType.Waveform:
                        // Every buffer is sized for maxSamples, so a shorter trace leaves unused
                        // bytes at the end, which the final copy does not take.
                        waveformsArray[waveformCount] = new byte[maxSamples * 4];
                        break;

                    case (int)TraceType.Envelope:
                        waveformsArray[waveformCount] = new byte[maxSamples * 8];
                        break;

                    case (int)TraceType.MinAvgMax:
                        waveformsArray[waveformCount] = new byte[maxSamples * 12];
                        break;

                    default:
                        break;
                }
                ;
                waveformCount++;
            }
            long valueCounter = 0;
            // Reads data rows until the line count reaches 17 plus maxSamples or the stream ends.
            // Because lineCounter also counts blank lines, a blank row uses up a slot without
            // producing a sample.
            while (lineCounter < 17 + maxSamples && (curLine = sr.ReadLine()) != null)
            {
                lineCounter++;
                // putting values in a list
                listTokens = ExtractItems(curLine);
                if (listTokens.Count == 0)
                {
                    continue;
                }
                // Columns restart at the left of each row; each trace's group of cells begins
                // where the previous trace's width ended.
                waveformCount = 0;
                int columnOffset = 0;
                foreach (var waveform in waveforms)
                {
                    // Up to four cells are read from the start of the trace's group. A missing
                    // cell keeps 0, and a cell that float.TryParse rejects also becomes 0, since
                    // TryParse writes 0 on failure. Cells beyond the trace's own width belong to
                    // the next trace, and only types whose width covers them use them.
                    float yValue = 0;
                    // handle empty numbers in CSV file
                    float yValueMin = 0;
                    float ymax = 0;
                    float ymin = 0;
                    if (columnOffset < listTokens.Count)
                    {
                        float.TryParse(listTokens[columnOffset], NumberStyles.Any, CustomFormatProvider.NumberFormat, out yValue);
                    }
                    if ((columnOffset + 1) < listTokens.Count)
                    {
                        float.TryParse(listTokens[columnOffset + 1], NumberStyles.Any, CustomFormatProvider.NumberFormat, out yValueMin);
                    }
                    if ((columnOffset + 2) < listTokens.Count)
                    {
                        float.TryParse(listTokens[columnOffset + 2], NumberStyles.Any, CustomFormatProvider.NumberFormat, out ymax);
                    }
                    if ((columnOffset + 3) < listTokens.Count)
                    {
                        float.TryParse(listTokens[columnOffset + 3], NumberStyles.Any, CustomFormatProvider.NumberFormat, out ymin);
                    }
                    // Example: a Type row of Waveform, MinAvgMax gives widths [2, 4]. The first
                    // trace reads from column 0 and moves the offset to 2; the second trace then
                    // reads columns 2 to 5.
                    columnOffset += waveformColumnsList.ElementAtOrDefault(waveformCount);
                    switch ((int?)waveform.TraceType)
                    {
                        case (int)TraceType.Waveform:
                            // A one-value trace stores the second cell of its group (offset + 1),
                            // which is column 1 for the first trace in the example above. A value
                            // that CheckValidData rejects is stored as NaN.
                            if (!DataExceptions.CheckValidData(yValueMin))
                            {
                                yValueMin = float.NaN;
                            }
                            // BitConverter gives the float's four bytes in the machine's byte
                            // order; they are written from 4 * valueCounter onward.
                            var bytes = BitConverter.GetBytes(yValueMin);
                            if (frequencyTimes > 1)
                            {
                                for (long timesCount = 0; timesCount < frequencyTimes; timesCount++)
                                {
                                    waveformsArray[waveformCount][4 * (valueCounter * frequencyTimes + timesCount)] = bytes[0];
                                    waveformsArray[waveformCount][4 * (valueCounter * frequencyTimes + timesCount) + 1] = bytes[1];
                                    waveformsArray[waveformCount][4 * (valueCounter * frequencyTimes + timesCount) + 2] = bytes[2];
                                    waveformsArray[waveformCount][4 * (valueCounter * frequencyTimes + timesCount) + 3] = bytes[3];
                                }
                            }
                            else
                            {
                                // Keeps each write inside the buffer; sample slots are only
                                // written while valueCounter is below maxSamples.
                                if ((valueCounter * 4) < waveformsArray[waveformCount].Length)
                                {
                                    waveformsArray[waveformCount][4 * valueCounter] = bytes[0];
                                    waveformsArray[waveformCount][4 * valueCounter + 1] = bytes[1];
                                    waveformsArray[waveformCount][4 * valueCounter + 2] = bytes[2];
                                    waveformsArray[waveformCount][4 * valueCounter + 3] = bytes[3];
                                }

                            }


                            break;
                        // A two-value trace stores cells offset + 1 and offset + 2, in that order,
                        // 8 bytes per sample; each value that CheckValidData rejects becomes NaN
                        // on its own.
                        case (int)TraceType.Envelope:
                            if (!DataExceptions.CheckValidData(yValueMin))
                            {
                                yValueMin = float.NaN;
                            }
                            var bytes1 = BitConverter.GetBytes(yValueMin);
                            if (!DataExceptions.CheckValidData(ymax))
                            {
                                ymax = float.NaN;
                            }
                            var bytes2 = BitConverter.GetBytes(ymax);
                            if ((8 * valueCounter) < waveformsArray[waveformCount].Length)
                            {
                                waveformsArray[waveformCount][8 * valueCounter] = bytes1[0];
                                waveformsArray[waveformCount][8 * valueCounter + 1] = bytes1[1];
                                waveformsArray[waveformCount][8 * valueCounter + 2] = bytes1[2];
                                waveformsArray[waveformCount][8 * valueCounter + 3] = bytes1[3];
                                waveformsArray[waveformCount][8 * valueCounter + 4] = bytes2[0];
                                waveformsArray[waveformCount][8 * valueCounter + 5] = bytes2[1];
                                waveformsArray[waveformCount][8 * valueCounter + 6] = bytes2[2];
                                waveformsArray[waveformCount][8 * valueCounter + 7] = bytes2[3];
                            }
                            break;
                        // A three-value trace stores cells offset + 1, + 2 and + 3, 12 bytes per
                        // sample. Example: for the second trace of the widths example and sample
                        // 2, columns 3, 4 and 5 go to bytes 24-27, 28-31 and 32-35.
                        case (int)TraceType.MinAvgMax:
                            if (!DataExceptions.CheckValidData(yValueMin))
                            {
                                yValueMin = float.NaN;
                            }
                            var bytes0 = BitConverter.GetBytes(yValueMin);
                            if (!DataExceptions.CheckValidData(ymax))
                            {
                                ymax = float.NaN;
                            }
                            var bytesmax = BitConverter.GetBytes(ymax);
                            if (!DataExceptions.CheckValidData(ymin))
                            {
                                ymin = float.NaN;
                            }
                            var bytesmin = BitConverter.GetBytes(ymin);
                            if ((12 * valueCounter) < waveformsArray[waveformCount].Length)
                            {
                                waveformsArray[waveformCount][12 * valueCounter] = bytes0[0];
                                waveformsArray[waveformCount][12 * valueCounter + 1] = bytes0[1];
                                waveformsArray[waveformCount][12 * valueCounter + 2] = bytes0[2];
                                waveformsArray[waveformCount][12 * valueCounter + 3] = bytes0[3];
                                waveformsArray[waveformCount][12 * valueCounter + 4] = bytesmax[0];
                                waveformsArray[waveformCount][12 * valueCounter + 5] = bytesmax[1];
                                waveformsArray[waveformCount][12 * valueCounter + 6] = bytesmax[2];
                                waveformsArray[waveformCount][12 * valueCounter + 7] = bytesmax[3];
                                waveformsArray[waveformCount][12 * valueCounter + 8] = bytesmin[0];
                                waveformsArray[waveformCount][12 * valueCounter + 9] = bytesmin[1];
                                waveformsArray[waveformCount][12 * valueCounter + 10] = bytesmin[2];
                                waveformsArray[waveformCount][12 * valueCounter + 11] = bytesmin[3];
                            }
                            break;
                        default:
                            break;
                    }
                    waveformCount++;
                }
                // Advances once per non-blank row, after every trace has written that row's
                // sample.
                valueCounter++;
            }
            // The buffer index restarts at 0, so it again matches each trace's position in the
            // list.
            waveformCount = 0;
            foreach (var waveform in waveforms)
            {
                // Every trace must have had its X Size and Type rows by now; Value on a null count
                // or type throws InvalidOperationException.
                var waveformpointcount = waveform.NumberOfSamples.Value;
                var tracetype = waveform.TraceType.Value;
                long tracelength = waveformpointcount * 4;
                // The stride comes from the raw TraceType number: 4 gives 8 bytes per sample, 6
                // gives 12, and anything else gives 4. These strides must match the ones chosen
                // when the buffers were allocated, since the copy reads that many bytes from them.
                if (tracetype == 4)
                {
                    tracelength = waveformpointcount * 8; 
                }
                else if (tracetype == 6)
                {
                    tracelength = waveformpointcount * 12; 
                }
                var wavebytearray = new Byte[tracelength];
                // Only the trace's own samples are copied out of the maxSamples-sized buffer.
                // Example: with one-value traces of 1000 and 500 samples, both buffers hold 4000
                // bytes, and the second trace keeps the first 2000.
                for (int bytecounter = 0; bytecounter < tracelength; bytecounter++)
                {
                    wavebytearray[bytecounter] = waveformsArray[waveformCount][bytecounter];
                }
                waveform.Samples = wavebytearray;
                // Traces are added to the snapshot only here, after all of them are complete, so
                // an earlier return false adds none.
                snapshot.Waveforms.Add(waveform);
                waveformCount++;  // to get the right array
            }
            return true;
        }

        /// <summary>
        ///  Convert CSV file into the waveform_t2_ex format for saving to DB. Format of CSV file must be private ASCII
        /// </summary>
        /// <param name="snapshot">Output: waveform_t2_ex format</param>
        /// <param name="csvLines">Input: array of command separated lines</param>
        /// <returns>true, if the conversion was executed successfully</returns>
        /// <remarks>Due to the definition of waveform_t2_ex frequency times are ignored in this case.</remarks>
        public static bool Convert(Snapshot snapshot, string[] csvLines)
        {
            // Applies the same header and packing rules as LoadSnapshotFromStream to lines already
            // held in an array; frequencyTimes is again fixed at 1, so each entry is one sample.
            long frequencyTimes = 1;    // default
            // Null and empty arrays are refused before csvLines[0] is read.
            if (csvLines == null || csvLines.Length == 0)
            {
                Log.Warning("Empty csv file");
                return false;
            }
            var stringOfTokens = ExtractItems(csvLines[0]);
            // As in the stream loader, half the first line's token count gives the trace count,
            // which must lie between 1 and 8.
            var nrOfWaveforms = stringOfTokens.Count / 2;
            if (nrOfWaveforms == 0 || nrOfWaveforms > 8)
            {
                Log.Warning("Ïnvalid number of waveforms detected");
                return false;
            }
            var waveforms = new List<Waveform>();
            for (int waveIdx = 0; waveIdx < nrOfWaveforms; waveIdx++)
            {
                waveforms.Add(new Waveform());
            }
            foreach (var waveform in waveforms)
            {
                InitializeWaveform(waveform);
            }
            int waveformColumns = 0;
            List<string> dateList = null;
            var waveformColumnsList = new List<int>();
            // Array entries 0 to 16 are the header, with no skipping. Unlike the stream loader, a
            // blank header entry is not passed over, and the array must hold at least 17 entries.
            for (int lineCounter = 0; lineCounter < 17; lineCounter++)
            {
                stringOfTokens = ExtractItems(csvLines[lineCounter]);
                int arrayIndex = 1;
                // handle all waveforms on the current line
                foreach (var waveform in waveforms)
                {
                    // for the type the td type is thrown away, but not extracted such we get a increment of two, for the channels a column contains either 2 or 3 columns. Type of waveform defines the number.
                    var arrayIndexIncrement = 2;
                    switch (stringOfTokens[0])
                    {
                        case "ID":                      // "ID".
                        case "X Label":                 // "X Label".
                        case "Y Label":                 // "Y Label".
                            // no data stored
                            break;

                        case "Title":                   // "Title".
                            ExtractChannelAndTraceId(stringOfTokens[arrayIndex], waveform);
                            break;

                        case "Type":                    // "Type".
                            ExtractTraceType(stringOfTokens[arrayIndex], waveform, out waveformColumns);
                            waveformColumnsList.Add(waveformColumns);
                            break;

                        // expect the date to be set. We extract the values on the line with time
                        case "Date":                    // "Date".
                            dateList = stringOfTokens;
                            break;

                        // expect the time to be set, also updating the date
                        case "Time":                    // "Time".
                            var timesList = stringOfTokens;

                            // The Date entry must precede the Time entry here too, since dateList
                            // is only set by the Date case.
                            var datesString = dateList[arrayIndex];
                            var timesString = timesList[arrayIndex];

                            var datesTokens = datesString.Split(new char[] { '-' });
                            if (datesTokens.Length == 1)
                            {
                                datesTokens = datesString.Split(new char[] { '/' });
                            }
                            var timesTokens = timesString.Split(new char[] { ':' });
                            try 
                            {
                                var timeStamp = new DateTime(2000 + int.Parse(datesTokens[2]), int.Parse(datesTokens[0]), int.Parse(datesTokens[1]), int.Parse(timesTokens[0]), int.Parse(timesTokens[1]), int.Parse(timesTokens[2]));
                                waveform.TimeStamp = timeStamp;
                            }
                            catch
                            {
                                Log.Error("Invalid Data Time");
                                return false;
                            }
                            break;

                        case "X Scale":                 // "X Scale".
                            var xScale = double.Parse(stringOfTokens[arrayIndex], NumberStyles.Any, CustomFormatProvider.NumberFormat);
                            Assert.IsPositive(xScale, "Invalid X Scale");
                            waveform.XScale = xScale;
                            break;

                        case "X At 0%":                   // "X At 0%".
                            var xZero = double.Parse(stringOfTokens[arrayIndex], NumberStyles.Any, CustomFormatProvider.NumberFormat);
                            waveform.XZero = xZero;
                            break;

                        case "X Resolution":            // "X Resolution".
                            var xResolution = double.Parse(stringOfTokens[arrayIndex], NumberStyles.Any, CustomFormatProvider.NumberFormat);
                            Assert.IsPositive(xResolution, "Invalid X Resolution");
                            Assert.NotNull(waveform.XScale, "XScale not avialable");
                            waveform.XResolution = waveform.XScale / xResolution;
                            break;

                        case "X Size":                 // "X Size".
                            var xSize = long.Parse(stringOfTokens[arrayIndex], NumberStyles.Any, CustomFormatProvider.NumberFormat);
                            Assert.IsPositive(xSize, "Invalid X Size");
                            // every sample occupies at least one line of the file
                            if (xSize > csvLines.Length)
                            {
                                Log.Error("Invalid X Size");
                                return false;
                            }
                            waveform.NumberOfSamples = xSize * frequencyTimes;
                            int extraTokens;
                            // Same three-tokens-per-trace test as in the stream loader, which
                            // decides whether division cells follow the sizes.
                            extraTokens = stringOfTokens.Count - 3 * nrOfWaveforms;
                            if (extraTokens == 0)   
                            {
                                var xDivisions = short.Parse(stringOfTokens[arrayIndex + 1], NumberStyles.Any, CustomFormatProvider.NumberFormat);
                                Assert.IsPositive((int)xDivisions, "Invalid X Div");
                                waveform.XDivisions = xDivisions;
                            }
                            arrayIndexIncrement = stringOfTokens.Count / nrOfWaveforms;
                            break;

                        case "X Unit":                  // "X Unit".
                            var xUnitText = stringOfTokens[arrayIndex];
                            waveform.XUnit = (short)UnitConverter.ConvertAliasToUnit(xUnitText);
                            break;

                        case "Y Scale":                 // "Y Scale".
                            var yScale = double.Parse(stringOfTokens[arrayIndex], NumberStyles.Any, CustomFormatProvider.NumberFormat);
                            Assert.IsPositive(yScale, "Invalid Y Scale");
                            waveform.YScale = yScale;
                            break;

                        case "Y At 50%":                  // "Y At 50%".
                            var yAt0 = double.Parse(stringOfTokens[arrayIndex], NumberStyles.Any, CustomFormatProvider.NumberFormat);
                            Assert.NotNull(waveform.YScale, "YScale not avialable");
                            // Same derivation as in the stream loader: the value read minus four Y
                            // Scale steps.
                            waveform.Yat0 = yAt0 - 4 * waveform.YScale;
                            break;

                        case "Y Resolution":            // "Y Resolution".
                            var yResolution = double.Parse(stringOfTokens[arrayIndex], NumberStyles.Any, CustomFormatProvider.NumberFormat);
                            Assert.IsPositive(yResolution, "Invalid Y Resolution");
                            Assert.NotNull(waveform.YScale, "YScale not avialable");
                            waveform.YResolution = waveform.YScale / yResolution;
                            break;

                        case "Y Size":                 // "Y Size".
                            // This is an optional value, only set for newer waveforms. 
                            int ydiv;
                            ydiv = stringOfTokens.Count - 3 * nrOfWaveforms;
                            if (ydiv == 0)
                            {
                                var yDivisions = short.Parse(stringOfTokens[arrayIndex + 1], NumberStyles.Any, CustomFormatProvider.NumberFormat);
                                Assert.IsPositive((int)yDivisions, "Invalid Y Div");
                                waveform.YDivisions = yDivisions;
                            }
                            arrayIndexIncrement = stringOfTokens.Count / nrOfWaveforms;
                            break;

                        case "Y Unit":                  // "Y Unit".
                            var yUnitText = stringOfTokens[arrayIndex];
                            waveform.YUnit = (short)UnitConverter.ConvertAliasToUnit(yUnitText);
                            break;

                        default:
                            Log.Error("Invalid token: " + stringOfTokens[0]); 
                            return false;
                    }
                    arrayIndex += arrayIndexIncrement;
                }
            }

            // Largest sample count over all traces; null counts compare false and are passed over.
            long maxSamples = 0;
            foreach (var waveform in waveforms)
            {
                if ((waveform.NumberOfSamples > maxSamples) && waveform.NumberOfSamples != null)
                {
                    maxSamples = waveform.NumberOfSamples.Value;
                }
            }

            // One buffer per trace position with the same 4, 8 or 12 byte strides; traces of other
            // types get none.
            var waveformsArray = new byte[8][];
            int waveformCount = 0;
            foreach (var waveform in waveforms)
            { 
                switch ((int?)waveform.TraceType)
                {
                    case (int)TraceType.Waveform:
                        waveformsArray[waveformCount] = new byte[maxSamples * 4];
                        break;

                    case (int)TraceType.Envelope:  
                        waveformsArray[waveformCount] = new byte[maxSamples * 8];
                        break;

                    case (int)TraceType.MinAvgMax:
                        waveformsArray[waveformCount] = new byte[maxSamples * 12];
                        break;

                    default:
                        break;
                };
                waveformCount++;
            }
            long valueCounter = 0;
            // Data starts at array index 18, so entry 17 is never read. Every later entry counts
            // as one sample, blank ones included, and valueCounter advances for each. The loop
            // does not stop at maxSamples; rows beyond it are dropped by the length checks before
            // each write.
            for (int lineCounter = 18; lineCounter < csvLines.Count(); lineCounter++)
            {
                waveformCount = 0;
                int columnOffset = 0;
                foreach (var waveform in waveforms)
                {
                    // Tokens come from the same entry for every trace; columnOffset alone moves
                    // each trace to its own group.
                    stringOfTokens = ExtractItems(csvLines[lineCounter]);
                    float yValue = 0;
                    // handle empty numbers in CSV file
                    float yValueMin = 0;
                    float ymax = 0;
                    float ymin = 0;
                    if (columnOffset < stringOfTokens.Count)
                    {
                        float.TryParse(stringOfTokens[columnOffset], NumberStyles.Any, CustomFormatProvider.NumberFormat, out yValue);
                    }
                    if ((columnOffset + 1) < stringOfTokens.Count)
                    {
                        float.TryParse(stringOfTokens[columnOffset + 1], NumberStyles.Any, CustomFormatProvider.NumberFormat, out yValueMin);
                    }
                    if ((columnOffset + 2) < stringOfTokens.Count)
                    {
                        float.TryParse(stringOfTokens[columnOffset + 2], NumberStyles.Any, CustomFormatProvider.NumberFormat, out ymax);
                    }
                    if ((columnOffset + 3) < stringOfTokens.Count)
                    {
                        float.TryParse(stringOfTokens[columnOffset + 3], NumberStyles.Any, CustomFormatProvider.NumberFormat, out ymin);
                    }
                    // Widths come from the Type row in trace order; a trace with no recorded width
                    // adds 0 through ElementAtOrDefault.
                    columnOffset += waveformColumnsList.ElementAtOrDefault(waveformCount);
                    switch ((int?)waveform.TraceType)
                    {
                        case (int)TraceType.Waveform:
                            // Same value choice as in the stream loader: cell offset + 1, or NaN
                            // when CheckValidData rejects it.
                            if (!DataExceptions.CheckValidData(yValueMin))
                            {
                                yValueMin = float.NaN;
                            }
                            var bytes = BitConverter.GetBytes(yValueMin);
                            if (frequencyTimes > 1)
                            {
                                for (long timesCount = 0; timesCount < frequencyTimes; timesCount++)
                                {
                                    waveformsArray[waveformCount][4 * (valueCounter * frequencyTimes + timesCount)] = bytes[0];
                                    waveformsArray[waveformCount][4 * (valueCounter * frequencyTimes + timesCount) + 1] = bytes[1];
                                    waveformsArray[waveformCount][4 * (valueCounter * frequencyTimes + timesCount) + 2] = bytes[2];
                                    waveformsArray[waveformCount][4 * (valueCounter * frequencyTimes + timesCount) + 3] = bytes[3];
                                }
                            }
                            else
                            {
                                // Rows beyond maxSamples reach this point with valueCounter past
                                // the buffer end and are skipped.
                                if ((valueCounter * 4) < waveformsArray[waveformCount].Length)
                                {
                                    waveformsArray[waveformCount][4 * valueCounter] = bytes[0];
                                    waveformsArray[waveformCount][4 * valueCounter + 1] = bytes[1];
                                    waveformsArray[waveformCount][4 * valueCounter + 2] = bytes[2];
                                    waveformsArray[waveformCount][4 * valueCounter + 3] = bytes[3];
                                }
                                
                            }

                            
                            break;
                        case (int)TraceType.Envelope:
                            if (!DataExceptions.CheckValidData(yValueMin))
                            {
                                yValueMin = float.NaN;
                            }
                            var bytes1 = BitConverter.GetBytes(yValueMin);
                            if (!DataExceptions.CheckValidData(ymax))
                            {
                                ymax = float.NaN;
                            }
                            var bytes2 = BitConverter.GetBytes(ymax);
                            if ((8 * valueCounter) < waveformsArray[waveformCount].Length)
                            {
                                waveformsArray[waveformCount][8 * valueCounter] = bytes1[0];
                                waveformsArray[waveformCount][8 * valueCounter + 1] = bytes1[1];
                                waveformsArray[waveformCount][8 * valueCounter + 2] = bytes1[2];
                                waveformsArray[waveformCount][8 * valueCounter + 3] = bytes1[3];
                                waveformsArray[waveformCount][8 * valueCounter + 4] = bytes2[0];
                                waveformsArray[waveformCount][8 * valueCounter + 5] = bytes2[1];
                                waveformsArray[waveformCount][8 * valueCounter + 6] = bytes2[2];
                                waveformsArray[waveformCount][8 * valueCounter + 7] = bytes2[3];
                            }
                            break;
                        case (int)TraceType.MinAvgMax:
                            if (!DataExceptions.CheckValidData(yValueMin))
                            {
                                yValueMin = float.NaN;
                            }
                            var bytes0 = BitConverter.GetBytes(yValueMin);
                            if (!DataExceptions.CheckValidData(ymax))
                            {
                                ymax = float.NaN;
                            }
                            var bytesmax = BitConverter.GetBytes(ymax);
                            if (!DataExceptions.CheckValidData(ymin))
                            {
                                ymin = float.NaN;
                            }
                            var bytesmin = BitConverter.GetBytes(ymin);
                            if ((12 * valueCounter) < waveformsArray[waveformCount].Length)
                            {
                                waveformsArray[waveformCount][12 * valueCounter] = bytes0[0];
                                waveformsArray[waveformCount][12 * valueCounter + 1] = bytes0[1];
                                waveformsArray[waveformCount][12 * valueCounter + 2] = bytes0[2];
                                waveformsArray[waveformCount][12 * valueCounter + 3] = bytes0[3];
                                waveformsArray[waveformCount][12 * valueCounter + 4] = bytesmax[0];
                                waveformsArray[waveformCount][12 * valueCounter + 5] = bytesmax[1];
                                waveformsArray[waveformCount][12 * valueCounter + 6] = bytesmax[2];
                                waveformsArray[waveformCount][12 * valueCounter + 7] = bytesmax[3];
                                waveformsArray[waveformCount][12 * valueCounter + 8] = bytesmin[0];
                                waveformsArray[waveformCount][12 * valueCounter + 9] = bytesmin[1];
                                waveformsArray[waveformCount][12 * valueCounter + 10] = bytesmin[2];
                                waveformsArray[waveformCount][12 * valueCounter + 11] = bytesmin[3];
                            }
                            break;
                        default:
                            break;
                    }
                    waveformCount++;
                }
                valueCounter++;
            }
            waveformCount = 0;
            // Each trace's own sample count is copied out of its buffer, and the trace is added to
            // the snapshot, as in the stream loader. X Size and Type must have been set for every
            // trace.
            foreach (var waveform in waveforms)
            {
                var waveformpointcount = waveform.NumberOfSamples.Value;
                var tracetype = waveform.TraceType.Value;
                long tracelength = waveformpointcount * 4;
                if (tracetype == 4)
                {
                    tracelength = waveformpointcount * 8;
                }
                else if (tracetype == 6)
                {
                    tracelength = waveformpointcount * 12;
                }
                var wavebytearray = new Byte[tracelength];
                for (int bytecounter = 0; bytecounter < tracelength; bytecounter++)
                {
                    wavebytearray[bytecounter] = waveformsArray[waveformCount][bytecounter];
                }
                waveform.Samples = wavebytearray;
                snapshot.Waveforms.Add(waveform);
                waveformCount++;  // to get the right array
            }
            return true;
        }

        /// <summary>
        /// Sets the fields every trace starts with. For recognized types, ExtractTraceType later
        /// replaces TraceResult, MiscSetup, the three limit values and SampleFormat. The header may
        /// replace the divisions, Yat0 and XZero, while XStep, YStep, Xat0 and YZero keep these
        /// values.
        /// </summary>
        public static void InitializeWaveform(Waveform waveform)
        {
            waveform.MiscSetup = 0;
            waveform.TraceResult = 1;
            waveform.XDivisions = 12;
            waveform.YDivisions = 10;
            waveform.XStep = 1;
            waveform.YStep = 1;
            waveform.Xat0 = 0.0;
            waveform.Yat0 = 0.0;
            waveform.XZero = 0.0;
            waveform.YZero = 0.0;
            // The limit fields start at the int extremes and stay there until a recognized Type
            // row overwrites all three.
            waveform.Invalid = int.MaxValue;
            waveform.OverLoad = int.MaxValue;
            waveform.UnderLoad = int.MinValue;
            // 130 is the same sample format that ExtractTraceType assigns to the Waveform type.
            waveform.SampleFormat = 130;
        }

        /// <summary>
        /// Retrieve the trace id and the channel from the waveform title.
        /// </summary>
        /// <param name="title">The title.</param>
        /// <param name="waveform">The waveform with the new db record.</param>
        /// <returns></returns>
        public static bool ExtractChannelAndTraceId(string title, Waveform waveform)
        {
            // The title is split on single spaces and needs at least two words, because indexing
            // the second word throws when there is none. Example: Input A gives partA Input and
            // partB A.
            string[] splitTitl = title.Split(new char[] { ' ' });
            Assert.NotNull(splitTitl, "Invalid Title");

            var partA = splitTitl[0];
            var partB = splitTitl[1];

            Assert.NotNull(partA, "Invalid Title");
            Assert.NotNull(partB, "Invalid Title");

            // Input and Acquisition titles end in a channel letter; Input is matched in any of its
            // three languages, and Acquisition only as written.
            if ((ToEnglish(partA) == "Input") ||
                partA == "Acquisition")
            {
                // char.Parse needs partB to be exactly one character. A gives index 1 and D gives
                // 4. TraceId is index * 10 for A and B, and 20 + index * 10 from C onward: A 10, B
                // 20, C 50, D 60. Channel is the zero-based index, 0 to 3.
                int channelIndex = char.Parse(partB) - 'A' + 1;
                waveform.TraceId = (short)(channelIndex <= 2 ? channelIndex * 10 : 20 + channelIndex * 10);
                waveform.Channel = (short)(channelIndex - 1);
            }
                else 
                if (partA == "TrendPlot")
            {
                // TrendPlot titles carry a number instead of a letter, and the scheme adds 1: 1
                // gives 11, 2 gives 21, 3 gives 51, 4 gives 61. A non-numeric second word makes
                // int.Parse throw.
                int channelNumIndex = int.Parse(partB);
                waveform.TraceId = (short)(channelNumIndex <= 2 ? (1 + channelNumIndex * 10) : (21 + channelNumIndex * 10));
                waveform.Channel = (short)(channelNumIndex - 1);
            }
            else if (ToEnglish(partA) == "Persistance" || ToEnglish(partA) == "Envelope")
            {
                int channelIndex = char.Parse(partB) - 'A' + 1;
                // Persistance and Envelope share the scheme plus 2: A 12, B 22, C 52, D 62.
                waveform.TraceId = (short)(channelIndex <= 2 ? (2 + channelIndex * 10) : (22 + channelIndex * 10));
                waveform.Channel = (short)(channelIndex - 1);
            }
            else if (ToEnglish(partA) == "Reference")
            {
                int channelIndex = char.Parse(partB) - 'A' + 1;
                // Reference uses the scheme plus 3: A 13, B 23, C 53, D 63.
                waveform.TraceId = (short)(channelIndex <= 2 ? (3 + channelIndex * 10) : (23 + channelIndex * 10));
                waveform.Channel = (short)(channelIndex - 1);
            }
            else if (partA == "A:" || partA == "1:" )
            {
                waveform.TraceId = (short)Selmetra.TORRAFEN.DatabaseControl.SelmetraWaveformID.TrendTraceReadingA;
                waveform.Channel = (short)0;
            }
            else if (partA == "B:" || partA == "2:")
            {
                waveform.TraceId = (short)Selmetra.TORRAFEN.DatabaseControl.SelmetraWaveformID.TrendTraceReadingB;
                waveform.Channel = (short)1;
            }
            else if (partA == "C:" || partA == "3:")
            {
                waveform.TraceId = (short)Selmetra.TORRAFEN.DatabaseControl.SelmetraWaveformID.TrendTraceReadingC;
                waveform.Channel = (short)2;
            }
            else if (partA == "D:" || partA == "4:")
            {
                waveform.TraceId = (short)Selmetra.TORRAFEN.DatabaseControl.SelmetraWaveformID.TrendTraceReadingD;
                waveform.Channel = (short)3;
            }
            else if ((partA == "1.A:") || (partA == "2.A:") || (partA == "3.A:") || (partA == "4.A:") || (partA == "A:"))
            {
                waveform.TraceId = (short)Selmetra.TORRAFEN.DatabaseControl.SelmetraWaveformID.TrendTraceReadingA;
                waveform.Channel = (short)0;
            }
            else if ((partA == "1.B:") || (partA == "2.B:") || (partA == "3.B:") || (partA == "4.B:") || (partA == "B:"))
            {
                waveform.TraceId = (short)Selmetra.TORRAFEN.DatabaseControl.SelmetraWaveformID.TrendTraceReadingB;
                waveform.Channel = (short)1;
            }
            else if ((partA == "1.C:") || (partA == "2.C:") || (partA == "3.C:") || (partA == "4.C:") || (partA == "C:"))
            {
                waveform.TraceId = (short)Selmetra.TORRAFEN.DatabaseControl.SelmetraWaveformID.TrendTraceReadingC;
                waveform.Channel = (short)2;
            }
            else if ((partA == "1.D:") || (partA == "2.D:") || (partA == "3.D:") || (partA == "4.D:") || (partA == "D:"))
            {
                waveform.TraceId = (short)Selmetra.TORRAFEN.DatabaseControl.SelmetraWaveformID.TrendTraceReadingD;
                waveform.Channel = (short)3;
            }
            else
            {
                // An unmatched title logs and returns false, leaving TraceId and Channel as they
                // were.
                Log.Error("Invalid Title");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Retrieve the trace type and sample format value from the type string for the database
        /// </summary>
        /// <param name="type"></param>
        /// <param name="waveform"></param>
        /// <returns></returns>
        public static bool ExtractTraceType(string type, Waveform waveform, out int waveformColumns)
        {
            // Names are compared exactly and in English only; unlike titles, they are not passed
            // through ToEnglish. Each recognized name sets the trace type, the column width used
            // by the data rows and a fixed set of limit and format values.
            TraceType traceType = Selmetra.TORRAFEN.SubsystemControl.Defines.TraceType.Undefined;
            long sampleFormat = 0;
            waveformColumns = 0;

            if (type == "Waveform")
            {
                // Width 2: the data rows give this trace two cells, of which the loaders store the
                // second.
                waveformColumns = 2;
                traceType = Selmetra.TORRAFEN.SubsystemControl.Defines.TraceType.Waveform;
                sampleFormat = 130;
                waveform.TraceResult = 1;
                waveform.MiscSetup = 1;
                waveform.OverLoad = 14848;
                waveform.UnderLoad = -15616;
                waveform.Invalid = -32767;
            }
            else if (type == "Envelope")
            {
                // Width 3: the loaders store the two cells that follow the first cell of the
                // group.
                waveformColumns = 3;
                traceType = Selmetra.TORRAFEN.SubsystemControl.Defines.TraceType.Envelope;
                sampleFormat = 65;
                waveform.TraceResult = 1;
                waveform.MiscSetup = 0;
                waveform.OverLoad = 247;
                waveform.UnderLoad = 9;
                waveform.Invalid = 0;
            }
            else if (type == "MinAvgMax")
            {
                // Width 4: the loaders store the three cells that follow the first cell of the
                // group.
                waveformColumns = 4;
                traceType = Selmetra.TORRAFEN.SubsystemControl.Defines.TraceType.MinAvgMax;
                sampleFormat = 226;
                waveform.TraceResult = 2;
                waveform.MiscSetup = 2;
                waveform.OverLoad = 32767;
                waveform.UnderLoad = -32767;
                waveform.Invalid = -32768;
            }
            else
            {
                // An unknown name leaves waveformColumns at 0 and the trace's type and format
                // untouched, then returns false.
                Log.Error("Invalid ID");
                return false;
            }
            // Reached only for the three names above; the enum value is stored as a short.
            waveform.TraceType = (short)traceType;
            waveform.SampleFormat = sampleFormat;
            return true;
        }

        /// <summary>
        /// The function extracts string tokens separated by comma, semicolon or TAB.
        /// </summary>
        /// <param name="line">Project definition line as string</param>
        /// <returns>List of string value</returns>
        /// <remarks>Double quotes are stripped</remarks>
        private static List<string> ExtractItems(string line)
        {
            // If the line holds a semicolon or a tab, only those two split it, so commas stay
            // inside cells as decimal separators; otherwise commas split too. Example: 1,5;2,5
            // gives 1,5 and 2,5, while 1.5,2.5 gives 1.5 and 2.5.
            var listOfSplitSymbols = (line.IndexOf('\x3B') >= 0 || line.IndexOf('\x9') >= 0) ? new char[] { '\x3B', '\x9' } : new char[] { '\x2C', '\x3B', '\x9' };
            var result = new List<string>();
            var splittedLine = line.Split(listOfSplitSymbols);
            foreach (var token in splittedLine)
            {
                // Double quotes become spaces and are trimmed away together with the surrounding
                // whitespace, so a quoted Input A cell yields Input A.
                string valueString = token.Replace('"', ' ').Trim();
                // Every comma left in a token becomes a point, so 1,5 turns into 1.5. Text cells
                // that contain commas are changed the same way.
                valueString = valueString.Replace(',', '.'); // handeling French CSV files
                // Empty cells are dropped, not kept as blanks, so counts and positions refer to
                // non-empty cells only. Example: a;;b yields two tokens, and b moves to index 1.
                if (valueString.Length > 0)
                {
                    result.Add(valueString);
                }
            }
            return result;
        }
    }
}
