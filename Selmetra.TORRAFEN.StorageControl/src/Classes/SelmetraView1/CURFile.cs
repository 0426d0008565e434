/*
 * Parses a CUR_ curve section from a byte buffer and turns it into snapshots and waveforms
 * appended to caller-supplied collections. ExtractSnapshots reads a header, a curve list and a
 * window-curve list; the offsets of both lists are stored relative to fileOffset. Each curve's
 * specification comes from CURFileCurveSpecification, and each window curve's axis settings come
 * from ExtractDisplayPreference and its X and Y helpers. CreateSnapshots then adds one snapshot
 * per distinct window id, plus replay snapshots for chained specifications. CreateWaveform turns
 * each curve's dimension values into scaled float samples. The public ExtractDimensionList reads
 * dimension tables, and the first dimension's size fixes how many values the later ones read.
 */
using System;
using System.Collections.ObjectModel;
using System.Data.SqlTypes;
using Selmetra.TORRAFEN.BuildingBlocks.Assertion;
using Selmetra.TORRAFEN.Common;
using Selmetra.TORRAFEN.DatabaseControl;
using Selmetra.TORRAFEN.Logger;
using Selmetra.TORRAFEN.SubsystemControl.Classes;

namespace Selmetra.TORRAFEN.StorageControl.Classes.SelmetraView1
{
    /// <summary>
    /// Holds only static members, so no state survives between calls; everything parsed lives in
    /// local arrays and in the collections passed in.
    /// </summary>
    public class CURFile : FV1File
    {
        /// <summary>
        /// One entry of the curve list. It holds the raw 12-byte title (NUL-padded until
        /// CreateSnapshots trims it), the id that window curves refer to, and the parsed
        /// specification chain.
        /// </summary>
        private class Curve
        {
            public string Title { get; set; }
            public Int32 Id { get; set; }
            public CURFileCurveSpecification Specification { get; set;  }
        }
        
        /// <summary>
        /// One entry of the window-curve list, linking a curve by CurveId to a window by WindowId;
        /// every distinct WindowId becomes one snapshot.
        /// </summary>
        private class WinCurve
        {
            public Int32 WindowId { get; set; }
            public Int32 CurveId { get; set; }
            public DisplayPreference DisplayPreference { get; set; }
        }
        
        /// <summary>
        /// Axis settings read from one display-preference block; Y2Preference stays null unless the
        /// block declares exactly three axis preferences.
        /// </summary>
        private class DisplayPreference
        {
            public XPreference XPreference { get; set;  }
            public YPreference Y1Preference { get; set;  }
            public YPreference Y2Preference { get; set;  }
        }
        /// <summary>
        /// Axis block whose id must be 1; CreateWaveform reads only AxisRight from it, to derive
        /// XScale.
        /// </summary>
        private class XPreference
        {
            public Int32 AxisId { get; set; }
            public double ScaleResolution { get; set; }
            public double AxisLeft { get; set; }
            public double AxisRight { get; set; }
            public double DefAxisLeft { get; set; }
            public double DefAxisRight { get; set; }
        }
        
        /// <summary>
        /// Axis block whose id must be 2 or 4; CreateWaveform reads only AxisBottom and AxisTop of
        /// Y1.
        /// </summary>
        private class YPreference
        {
            public Int32 AxisId { get; set; }
            public double ScaleResolution { get; set; }
            public double AxisBottom { get; set; }
            public double AxisTop { get; set; }
            public double DefAxisBottom { get; set; }
            public double DefAxisTop { get; set; }
        }

		/// <summary>
		/// Returns false when the version is below 10, and otherwise CreateSnapshots' result.
		/// Header fields are addressed from the byte after the 4-byte label, while the list offsets
		/// they hold count from fileOffset itself. For example, with fileOffset 100 the curve list
		/// offset sits at bytes 120 to 123, and a stored value of 64 puts the list at byte 164.
		/// </summary>
		public static bool ExtractSnapshots (byte[] buffer, int fileOffset, int fileLength, Collection<Snapshot> snapshots, Collection<Waveform> waveforms)
		{
            #region Preconditions

            Assert.NotNull(snapshots, "Snapshot collection not specified");
            Assert.NotNull(waveforms, "Waveform collection not specified");
            #endregion

            int offset = fileOffset;
			
            // extract the curve list from FVC file
            // file label should always be "CUR_"
            byte[] extractedBytes = ExtractBytes(buffer, offset, 4);
			string label = System.Text.Encoding.UTF8.GetString(extractedBytes);
            Assert.NotNullOrEmpty(label);
            Assert.AreEqual(label.Substring(0,4), "CUR_");

            offset += 4; // 4 is the number of bytes to extract the fileLabel

            // extract the VersionNumber
            extractedBytes = ExtractBytes(buffer, offset, 8);
            // The version is an 8-byte double. It is passed to every specification and preference
            // reader, and ExtractDimension reads an extra field when it is 7 or more.
            double version = BitConverter.ToDouble(extractedBytes, 0);
            Assert.IsPositiveOrZero(version);
            // Currently only support version 10
            if (version < 10)
            {
				// A rejected file adds nothing to snapshots or waveforms, since this return comes
				// before any list is read.
				Log.ForContext("fn", "ExtractSnapshots").Warning(string.Format("ExtractSnapshots: Unsupported FVS file version {0} must be 10", version));
                return false;
            }
            
            // extract the time
            extractedBytes = ExtractBytes(buffer, offset + 8, 8);
            // The time, messages position, setup offset and window size are only range-checked,
            // not kept; bytes 20 to 23 after the label are not read.
            Assert.IsPositiveOrZero(BitConverter.ToDouble(extractedBytes, 0));
            
            // extract the curve list offset
            extractedBytes = ExtractBytes(buffer, offset + 16, 4);
            int curveListOffset = BitConverter.ToInt32(extractedBytes, 0);
            Assert.IsPositiveOrZero(curveListOffset);

            // extract the messages position
            extractedBytes = ExtractBytes(buffer, offset + 24, 4);
            Assert.IsPositiveOrZero(BitConverter.ToInt32(extractedBytes, 0));

            // extract the setup offset
            extractedBytes = ExtractBytes(buffer, offset + 28, 4);
            Assert.IsPositiveOrZero(BitConverter.ToInt32(extractedBytes, 0));

            // extract window size
            extractedBytes = ExtractBytes(buffer, offset + 32, 4);
            Assert.IsPositiveOrZero(BitConverter.ToInt32(extractedBytes, 0));
            
            // extract win curve list offset
            extractedBytes = ExtractBytes(buffer, offset + 36, 4);
            int winCurveListOffset = BitConverter.ToInt32(extractedBytes, 0);
            Assert.IsPositiveOrZero(winCurveListOffset);

            // seek to the start of the curve list
            offset = fileOffset + curveListOffset;

            // The list is a 2-byte signed count followed by 18-byte records: a 12-byte title, a
            // 2-byte id and a 4-byte specification offset. Record n therefore begins at list start
            // + 2 + 18n.
            extractedBytes = ExtractBytes(buffer, offset, 2);
            int curveCount = BitConverter.ToInt16(extractedBytes, 0);
            Assert.IsPositiveOrZero(curveCount);
            // A count of zero gives an empty array, which then fails CreateSnapshots' length
            // precondition.
            Curve[] curveList = new Curve[curveCount];
            
            for (var curveIndex = 0; curveIndex < curveCount; ++curveIndex)
            {
                Curve curve = new Curve();
                curveList[curveIndex] = curve;

                extractedBytes = ExtractBytes(buffer, offset + 2, 12);
                // All 12 bytes are decoded, so a short title keeps its trailing NUL characters
                // until CreateSnapshots replaces and trims them.
                string title = System.Text.Encoding.UTF8.GetString(extractedBytes);
                Assert.NotNullOrEmpty(title);
                curve.Title = title;

                extractedBytes = ExtractBytes(buffer, offset + 14, 2);
                int curveId = BitConverter.ToInt16(extractedBytes, 0);
                Assert.IsPositiveOrZero(curveId);
                curve.Id = curveId;

                extractedBytes = ExtractBytes(buffer, offset + 16, 4);
                int curveSpecificationOffset = BitConverter.ToInt32(extractedBytes, 0);
                Assert.IsPositiveOrZero(curveSpecificationOffset);
                // Specification offsets are relative to fileOffset, not to the list. The
                // specification may link further ones through NextSpecification, and
                // CreateSnapshots spreads such chains over replay snapshots.
                curve.Specification = CURFileCurveSpecification.FromBinaryData(buffer, fileOffset, curveSpecificationOffset, version);

                // offset moves only after the reads, so the +2 that skips the count applies to
                // every record, not only the first.
                offset += 18;
            }
            
			// seek to the start of win curve list
            offset = fileOffset + winCurveListOffset;

            // Window-curve records are 16 bytes after the 2-byte count. Within a record, bytes 0
            // to 7 are not read; the display-preference offset is at 8, the window id at 12 and
            // the curve id at 14.
            extractedBytes = ExtractBytes(buffer, offset, 2);
            int winCurveCount = BitConverter.ToInt16(extractedBytes, 0);
            Assert.IsPositiveOrZero(winCurveCount);
            WinCurve[] winCurveList = new WinCurve[winCurveCount];

            for (var winCurveIndex = 0; winCurveIndex < winCurveCount; ++winCurveIndex)
            {
                WinCurve winCurve = new WinCurve();
                winCurveList[winCurveIndex] = winCurve;
                
                extractedBytes = ExtractBytes(buffer, offset + 10, 4);
                int displayPreferenceOffset = BitConverter.ToInt32(extractedBytes, 0);
				Assert.IsPositiveOrZero(displayPreferenceOffset);

				extractedBytes = ExtractBytes(buffer, offset + 14, 2);
                int windowId = BitConverter.ToInt16(extractedBytes, 0);
                Assert.IsPositiveOrZero(windowId);
                winCurve.WindowId = windowId;

				extractedBytes = ExtractBytes(buffer, offset + 16, 2);
                int curveId = BitConverter.ToInt16(extractedBytes, 0);
                Assert.IsPositiveOrZero(curveId);
                winCurve.CurveId = curveId;
                // A fresh DisplayPreference is parsed for every window curve, and CreateWaveform
                // later takes XScale, YScale and Yat0 from it.
                winCurve.DisplayPreference = ExtractDisplayPreference(buffer, fileOffset, displayPreferenceOffset, version);

                offset += 16;
            }
            
            // Nothing is added to snapshots or waveforms before this call; both lists are fully
            // read first.
            return CreateSnapshots(curveList, winCurveList, snapshots, waveforms);
        }

        /// <summary>
        /// Reads a table made of a 2-byte count followed by 4-byte dimension offsets, all relative
        /// to fileOffset, and parses each dimension in order. The first dimension is read with zero
        /// values, and its Size then sets how many values every later dimension reads. For example,
        /// if the first dimension has Size 512, each following one reads 512 values from its data
        /// block.
        /// </summary>
        public static CURFileDimension[] ExtractDimensionList(byte[] buffer, int fileOffset, int dimensionListOffset, double version)
        {
            int offset = fileOffset + dimensionListOffset;

            byte[] extractedBytes = ExtractBytes(buffer, offset, 2);
            int dimensionListCount = BitConverter.ToInt16(extractedBytes, 0);
            Assert.IsPositiveOrZero(dimensionListCount);
            CURFileDimension[] dimensionList = new CURFileDimension[dimensionListCount];
            Int32 numberOfValues = 0;

            for (var index = 0; index < dimensionListCount; ++index)
            {
                // offset + 2 skips the count and offset grows by 4 per entry, so entry n is read
                // from table start + 2 + 4n.
                extractedBytes = ExtractBytes(buffer, offset + 2, 4);

                int dimensionOffset = BitConverter.ToInt32(extractedBytes, 0);
                Assert.IsPositiveOrZero(dimensionOffset);

                var dimension = ExtractDimension(buffer, fileOffset, dimensionOffset, numberOfValues, version);

                // assign the dimension in the list
                dimensionList[index] = dimension;

                // if index == 0, then it is the X dimension
                if (index == 0)
                    numberOfValues = dimension.Size;

                offset += 4;
            }

            return dimensionList;
        }

        /// <summary>
        /// Parses one dimension header at fileOffset + dimensionOffset and, if it has a data block,
        /// that block's values. Header fields sit at fixed positions: size 0, data offset 4,
        /// 12-byte label 8, unit id 20, scale type 22, scale factor 24, zero offset 32, precision
        /// 56 and, from version 7, divisions 58. Bytes 40 to 55 are not read. The value count comes
        /// from the caller, not from this dimension's own Size.
        /// </summary>
        private static CURFileDimension ExtractDimension(byte[] buffer, int fileOffset, int dimensionOffset,
            Int32 numberOfValues, double version)
        {
            var variableDataOffset = 0;
            int offset = fileOffset + dimensionOffset;

            CURFileDimension curveDimension = new CURFileDimension();

            byte[] extractedBytes = ExtractBytes(buffer, offset, 4);
            int dimensionSize = BitConverter.ToInt32(extractedBytes, 0);
            Assert.IsPositiveOrZero(dimensionSize);
            curveDimension.Size = dimensionSize;
            
            extractedBytes = ExtractBytes(buffer, offset + 4, 4);
            variableDataOffset = BitConverter.ToInt32(extractedBytes, 0);
            Assert.IsPositiveOrZero(variableDataOffset);

            extractedBytes = ExtractBytes(buffer, offset + 8, 12);
            // The label keeps any NUL padding from its 12 bytes.
            string dimensionLabel = System.Text.Encoding.UTF8.GetString(extractedBytes);
            Assert.NotNullOrEmpty(dimensionLabel);
            curveDimension.DimLabel = dimensionLabel;
            
            extractedBytes = ExtractBytes(buffer, offset + 20, 2);
            int dimensionUnitID = BitConverter.ToInt16(extractedBytes, 0);
            Assert.IsPositiveOrZero(dimensionUnitID);
            curveDimension.UnitId = dimensionUnitID;
            // The numeric unit id becomes a name here, and CreateWaveform turns that name back
            // into its own unit id through SelmetraUnit.For.
            curveDimension.UnitName = GetUnitName(dimensionUnitID);

            extractedBytes = ExtractBytes(buffer, offset + 22, 2);
            int dimensionScaleType = BitConverter.ToInt16(extractedBytes, 0);
            Assert.IsPositiveOrZero(dimensionScaleType);
            curveDimension.ScaleType = dimensionScaleType;

            extractedBytes = ExtractBytes(buffer, offset + 24, 8);
            double dimensionScaleFactor = BitConverter.ToDouble(extractedBytes, 0);
            Assert.IsPositiveOrZero(dimensionScaleFactor);
            curveDimension.ScaleFactor = dimensionScaleFactor;
            
            extractedBytes = ExtractBytes(buffer, offset + 32, 8);
            double dimensionOffsetFromZero = BitConverter.ToDouble(extractedBytes, 0);
            curveDimension.Offset = dimensionOffsetFromZero;

            extractedBytes = ExtractBytes(buffer, offset + 56, 2);
            int dimensionPrecision = BitConverter.ToInt16(extractedBytes, 0);
            curveDimension.Precision = dimensionPrecision;

            // Files below version 7 leave Divisions unassigned.
            if (version >= 7)
            {
                extractedBytes = ExtractBytes(buffer, offset + 58, 2);
                int dimensionDivisions = BitConverter.ToInt16(extractedBytes, 0);
                curveDimension.Divisions = dimensionDivisions;

                extractedBytes = ExtractBytes(buffer, offset + 60, 2);
                BitConverter.ToInt16(extractedBytes, 0);
            }
            
            // A data offset of zero means the dimension has no data block, and Values is never
            // assigned. CreateWaveform returns false when that happens to dimension 1.
            if (variableDataOffset > 0)
            {
                offset = fileOffset + variableDataOffset;

                // The data block starts with a 2-byte reserved field and a 2-byte element size;
                // the values follow at block start + 4.
                extractedBytes = ExtractBytes(buffer, offset, 2);
                var reserved = BitConverter.ToInt16(extractedBytes, 0);
                                
                extractedBytes = ExtractBytes(buffer, offset + 2, 2);
                int elementSize = BitConverter.ToInt16(extractedBytes, 0);

                if (numberOfValues > 0)
                {
                    // all values must lie within the buffer before any storage is allocated for them
                    Assert.IsPositive(elementSize);
                    // The last read takes 2 bytes when the element size is 2 and 4 bytes
                    // otherwise, so its end is start + 4 + (n - 1) * elementSize + readSize. The
                    // sum is computed in long so it cannot overflow. For example, a block at 1000
                    // with 3 values of size 2 ends at 1000 + 4 + 4 + 2 = 1010, which must not
                    // exceed buffer.Length.
                    int readSize = elementSize == 2 ? 2 : 4;
                    long lastValueEnd = (long)offset + 4 + (long)(numberOfValues - 1) * elementSize + readSize;
                    Assert.IsTrue(offset >= 0 && lastValueEnd <= buffer.Length);
                }
                
                // With numberOfValues zero, as for the first dimension, this is an empty array and
                // the element size is never checked.
                var values = new int[numberOfValues];
                
                for (int index = 0; index < numberOfValues; ++index )
                {
                    int value = 0;
                   
                    // Element size 2 is read as a signed 16-bit value. Any other size is read as a
                    // 4-byte signed 32-bit value, while offset still steps by elementSize.
                    if (elementSize == 2)
                    {
                        extractedBytes = ExtractBytes(buffer, offset + 4, 2);
                        value = BitConverter.ToInt16(extractedBytes, 0);
                    }
                    else
                    {
                        extractedBytes = ExtractBytes(buffer, offset+ 4, 4);
                        value = BitConverter.ToInt32(extractedBytes, 0);
                    }

                    // add the value to the value list
                    values[index] = value;
                    // Every read uses offset + 4 as the current element's position, so moving
                    // offset is what walks the values.
                    offset += elementSize;
                }

                curveDimension.Values = values;
            }
            return curveDimension;
        }

        /// <summary>
        /// Maps unit ids 0 to 33 to unit names and any other id to an empty string. CreateWaveform
        /// passes the resulting name on to SelmetraUnit.For.
        /// </summary>
        private static string GetUnitName(int unitId)
        {
            switch (unitId)
            {
                case 0:
                    return "-";
                case 1:
                    return "s";
                case 2:
                    return "Hz";
                case 3:
                    return "V";
                case 4:
                    return "dBm";
                case 5:
                    return "DBV";
                case 6:
                    return "DBW";
                case 7:
                    return "D%+";
                case 8:
                    return "D%-";
                case 9:
                    return "RPM";
                case 10:
                    return "A";
                case 11:
                    return "degree";
                case 12:
                    return "degree C";
                case 13:
                    return "degree F";
                case 14:
                    return "Vs";
                case 15:
                    return "VV";
                case 16:
                    return "Ohm";
                case 17:
                    return "As";
                case 18:
                    return "AA";
                case 19:
                    return "W";
                case 20:
                    return "WW";
                case 21:
                    return "%";
                case 22:
                    return "cycles";
                case 23:
                    return "events";
                case 24:
                    return "dB";
                case 25:
                    return "Joule";
                case 26:
                    return "degree K";
                case 27:
                    return "Pascal";
                case 28:
                    return "meter";
                case 29:
                    return "F";
                case 30:
                    return "VAR";
                case 31:
                    return "VA";
                case 32:
                    return "%r";
                case 33:
                    return "%f";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Reads a 2-byte axis-preference count followed by 4-byte offsets, relative to fileOffset,
        /// to the X, Y1 and Y2 axis blocks. The X and Y1 blocks are read regardless of the count.
        /// The Y2 offset at byte 10 is read only when the count is exactly 3, so a count of 2 or 4
        /// leaves Y2Preference null.
        /// </summary>
        private static DisplayPreference ExtractDisplayPreference (byte[] buffer, int fileOffset, int preferenceOffset, double version)
        {
            DisplayPreference preference = new DisplayPreference();

            int offset = fileOffset + preferenceOffset;

            byte[] extractedBytes = ExtractBytes(buffer, offset, 2);
            short numYaxesPrefs = BitConverter.ToInt16(extractedBytes, 0);
            Assert.IsPositiveOrZero(numYaxesPrefs);

            extractedBytes = ExtractBytes(buffer, offset + 2, 4);
            int xPrefOffset = BitConverter.ToInt32(extractedBytes, 0);
            Assert.IsPositiveOrZero(xPrefOffset);
            preference.XPreference = ExtractXPreference(buffer, fileOffset, xPrefOffset, version);

            extractedBytes = ExtractBytes(buffer, offset + 6, 4);
            int y1PrefOffset = BitConverter.ToInt32(extractedBytes, 0);
            Assert.IsPositiveOrZero(y1PrefOffset);
            preference.Y1Preference = ExtractYPreference(buffer, fileOffset, y1PrefOffset, version);

            if (numYaxesPrefs == 3) // user can define 2 traces at one time
            {
			    extractedBytes = ExtractBytes(buffer, offset + 10, 4);
			    int y2PrefOffset = BitConverter.ToInt32(extractedBytes, 0);
			    Assert.IsPositiveOrZero(y2PrefOffset);
			    preference.Y2Preference = ExtractYPreference(buffer, fileOffset, y2PrefOffset, version);
            }

			return preference;
        }

        /// <summary>
        /// Reads an axis block whose id at byte 0 must be 1. Scale resolution is at byte 2, the
        /// current left and right limits at 26 and 34, and the default limits at 44 and 52; bytes
        /// 10 to 25 and 42 to 43 are not read.
        /// </summary>
        private static XPreference ExtractXPreference(byte[] buffer, int fileOffset, int preferenceOffset, double version)
		{
            XPreference preference = new XPreference();

            int offset = fileOffset + preferenceOffset;

            byte[] extractedBytes = ExtractBytes(buffer, offset, 2);
            int axisId = BitConverter.ToInt16(extractedBytes, 0);
			Assert.IsTrue(axisId == 1);
			preference.AxisId = axisId;

            extractedBytes = ExtractBytes(buffer, offset + 2, 8);
            var scaleResolution = BitConverter.ToDouble(extractedBytes, 0);
            Assert.IsPositiveOrZero(scaleResolution);
            preference.ScaleResolution = scaleResolution;
            
            extractedBytes = ExtractBytes(buffer, offset + 26, 8);
			var axisLeft = BitConverter.ToDouble(extractedBytes, 0);
			preference.AxisLeft = axisLeft;

			extractedBytes = ExtractBytes(buffer, offset + 34, 8);
			var axisRight = BitConverter.ToDouble(extractedBytes, 0);
			preference.AxisRight = axisRight;

			extractedBytes = ExtractBytes(buffer, offset + 44, 8);
			var defAxisLeft = BitConverter.ToDouble(extractedBytes, 0);
			preference.DefAxisLeft = defAxisLeft;

			extractedBytes = ExtractBytes(buffer, offset + 52, 8);
			var defAxisRight = BitConverter.ToDouble(extractedBytes, 0);
			preference.DefAxisRight = defAxisRight;

			return preference;
		}

        /// <summary>
        /// Uses the same layout as the X block, with bottom and top in place of left and right. The
        /// id must be 2 or 4, so a Y offset that points at an X block fails the assertion.
        /// </summary>
        private static YPreference ExtractYPreference(byte[] buffer, int fileOffset, int preferenceOffset, double version)
        {
            YPreference preference = new YPreference();

            int offset = fileOffset + preferenceOffset;

            byte[] extractedBytes = ExtractBytes(buffer, offset, 2);
            int axisId = BitConverter.ToInt16(extractedBytes, 0);
            Assert.IsTrue(axisId == 2 || axisId == 4);
            preference.AxisId = axisId;

            extractedBytes = ExtractBytes(buffer, offset + 2, 8);
            var scaleResolution = BitConverter.ToDouble(extractedBytes, 0);
            Assert.IsPositiveOrZero(scaleResolution);
            preference.ScaleResolution = scaleResolution;
            
            extractedBytes = ExtractBytes(buffer, offset + 26, 8);
            var axisBottom = BitConverter.ToDouble(extractedBytes, 0);
            preference.AxisBottom = axisBottom;

            extractedBytes = ExtractBytes(buffer, offset + 34, 8);
            var axisTop = BitConverter.ToDouble(extractedBytes, 0);
            preference.AxisTop = axisTop;

            extractedBytes = ExtractBytes(buffer, offset + 44, 8);
            var defAxisBottom = BitConverter.ToDouble(extractedBytes, 0);
            preference.DefAxisBottom = defAxisBottom;

            extractedBytes = ExtractBytes(buffer, offset + 52, 8);
            var defAxisTop = BitConverter.ToDouble(extractedBytes, 0);
            preference.DefAxisTop = defAxisTop;

            return preference;
        }

        /// <summary>
        /// Adds snapshots and waveforms for the parsed lists and returns false as soon as one
        /// waveform cannot be built; anything already added stays in both collections. New
        /// snapshots are appended after those already present, so the searches below never match
        /// snapshots that existed before this parse.
        /// </summary>
        private static bool CreateSnapshots (Curve[] curveList, WinCurve[] winCurveList, Collection<Snapshot> snapshots, Collection<Waveform> waveforms)
        {
            #region Preconditions
            Assert.NotNull(curveList);
            Assert.NotNull(winCurveList);
            // Both lists must be non-empty, so a section with no curves or no window curves fails
            // here instead of producing zero snapshots.
            Assert.IsPositive(curveList.Length);
            Assert.IsPositive(winCurveList.Length);
            Assert.NotNull(snapshots);
            Assert.NotNull(waveforms);
            #endregion

            // create a list of indexes of the new snapshots
            Collection<int> snapshotIds = new Collection<int>();
            // Window ids are kept in first-seen order without duplicates; for example, window ids
            // 3, 1, 3 give snapshots 3 and 1 in that order.
            foreach (WinCurve winCurve in winCurveList)
            {
                if (!snapshotIds.Contains(winCurve.WindowId))
                    snapshotIds.Add(winCurve.WindowId);
            }

            // create the required number of snapshot objects
            var snapshotCount = snapshotIds.Count;
            // originalCount marks where this parse's snapshots begin. Window snapshots occupy
            // originalCount to originalCount + snapshotCount - 1, and replay snapshots are
            // appended after them.
            var originalCount = snapshots.Count;
            for (int index = 0; index < snapshotCount; ++index)
            {
                // Each window snapshot starts as a non-replay with the current time, which
                // CreateWaveform later replaces with the curve timestamp. Its screen bytes are
                // read from Images\default_screen.bmp relative to the working directory, and a
                // missing file makes ReadAllBytes throw.
                var snapshot = new Snapshot
                {
                    SnapshotId = (long)snapshotIds[index],
                    New = true,
                    IsReplay = false,
                    ReplayIndex = 0,
                    ReplayId = 0,
                    TimeStamp = DateTime.Now,
                    HasScreen = false,
                    Screen = System.IO.File.ReadAllBytes(@".\Images\default_screen.bmp"),
                };

                snapshots.Add(snapshot);
            }

            foreach (WinCurve winCurve in winCurveList)
            {
                // use the snapshotId to find the target snapshot
                Snapshot parentSnapshot = null;
                // Only this parse's window snapshots are scanned. Every WindowId was collected
                // into snapshotIds above, so a match is always found before the range ends.
                for ( int index = originalCount; index < originalCount + snapshotCount; ++index )
                {
                    parentSnapshot = snapshots[index];
                    if (parentSnapshot.SnapshotId == winCurve.WindowId)
                        break;
                }
                // use the curveId to find the target curve
                Curve curve = null;
                // The first curve with a matching id is used, so duplicate curve ids resolve to
                // the earliest one in the list.
                foreach (Curve data in curveList)
                {
                    if (data.Id == winCurve.CurveId)
                    {
                        curve = data;
                        break;
                    }
                }

                // create the new waveform object
                var trimmedTitle = curve.Title.Replace('\0', ' ').Trim(); // e.g "VLN-C 2"
                // A chained specification marks the window snapshot as a replay parent and spreads
                // the chain over replay snapshots. A single specification becomes one waveform on
                // the window snapshot itself.
                if (curve.Specification.NextSpecification != null)
                {
                    parentSnapshot.IsReplay = true;
                    parentSnapshot.ReplayIndex = 0;
                    parentSnapshot.ReplayId = 0;

                    // find the number of specifications in this chain
                    int noOfSpecifications = 0;
                    // The chain is counted first so that the replay indices assigned below end at
                    // 0 for its last specification.
                    CURFileCurveSpecification tempSpecification = curve.Specification;
                    do
                    {
                        noOfSpecifications++;
                        tempSpecification = tempSpecification.NextSpecification;
                    } while (tempSpecification != null);

                    // restart with the first specification
                    long replayIndex = -noOfSpecifications + 1;
                    // Replay indices run from -(n - 1) up to 0; for example, a chain of three
                    // specifications lands on replay indices -2, -1 and 0.
                    tempSpecification = curve.Specification;
                    do
                    {
                        // The search starts after the window snapshots, so only replay snapshots
                        // are found.
                        Snapshot snapshot = FindOrCreateReplaySnapshot(parentSnapshot.SnapshotId, replayIndex++, originalCount + snapshotCount, snapshots);
                        // Window curves of the same window reuse the replay snapshot at the same
                        // chain position, so their waveforms share it. One failed waveform aborts
                        // the whole call with false.
                        if (!CreateWaveform(trimmedTitle, tempSpecification, winCurve.DisplayPreference, snapshot, snapshots, waveforms))
                            return false;
                        tempSpecification = tempSpecification.NextSpecification;
                    } while (tempSpecification != null);
                }
                else
                {
                    // The title was trimmed, so two or more parts means an inner space. A title
                    // such as "VLN-C 2" is kept as it is, while a single-word title such as "VLN"
                    // is passed on as "VLN A".
                    var titleArray = trimmedTitle.Split(' ');
                    bool createSuccess = true;

                    // Only values for V x ITHD x, currently vesion TORRAFEN does not handle V x ITHD 
                    if (titleArray.Length >= 2)
                    {
                        createSuccess = CreateWaveform(trimmedTitle, curve.Specification, winCurve.DisplayPreference, parentSnapshot, snapshots, waveforms);
                    }
                    else
                    {
                        trimmedTitle = trimmedTitle + " A";
                        createSuccess = CreateWaveform(trimmedTitle, curve.Specification, winCurve.DisplayPreference, parentSnapshot, snapshots, waveforms);
                    }

                    if (!createSuccess)
                        return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns the replay snapshot for a parent window id and replay index. The search starts
        /// at snapshotOffset, so window snapshots and snapshots present before parsing never match.
        /// A new snapshot takes the replay index as its SnapshotId, so replay snapshots carry ids
        /// of zero or below and are told apart by ReplayId. It is appended, so later calls in the
        /// same parse find it.
        /// </summary>
        private static Snapshot FindOrCreateReplaySnapshot (long parentSnapshotId, long replayIndex, int snapshotOffset, Collection<Snapshot> snapshots) 
        {
            // existing snapshots have been added before the snapshot offset
            // we must only search for replay snapshots that have already been created
            Snapshot replaySnapshot = null;
            for (int index = snapshotOffset; index < snapshots.Count; ++index)
            {
                Snapshot snapshot = snapshots[index];
                if (snapshot.ReplayIndex == replayIndex && snapshot.ReplayId == parentSnapshotId)
                {
                    replaySnapshot = snapshot;
                    break;
                }
            }
            if (replaySnapshot == null)
            {
                replaySnapshot = new Snapshot
                {
                    SnapshotId = replayIndex,
                    New = true,
                    IsReplay = true,
                    ReplayIndex = replayIndex,
                    ReplayId = parentSnapshotId,
                    TimeStamp = DateTime.Now,
                    HasScreen = false,
                    Screen = System.IO.File.ReadAllBytes(@".\Images\default_screen.bmp"),
                };
                snapshots.Add(replaySnapshot);
            }
            return replaySnapshot;
        }

        /// <summary>
        /// Builds one waveform from a curve specification and the window's axis preferences, adds
        /// it to waveforms, and copies its timestamp onto the snapshot it belongs to. Dimension 0
        /// supplies the X axis and sample count, dimension 1 the Y offset, resolution and unit, and
        /// dimensions 1 to 3 the raw values. It returns false when dimension 1 has no values or
        /// when there are more than four dimensions.
        /// </summary>
        private static bool CreateWaveform (string title, CURFileCurveSpecification curveSpecification, DisplayPreference displayPreference, 
            Snapshot parentSnapshot, Collection<Snapshot> snapshots, Collection<Waveform> waveforms)
        {
            var waveform = new Waveform();
            waveform.Initialize();
            SnapshotCsvReader.ExtractChannelAndTraceId(title, waveform);
            // The waveform is added before its fields are filled, so a false return leaves it in
            // waveforms.
            waveforms.Add(waveform);

            // This is the parent's position in the snapshots collection, not its SnapshotId
            // property; for example, the first window snapshot appended to an empty collection
            // gets 0.
            waveform.SnapshotId = snapshots.IndexOf(parentSnapshot);

            // extract the TraceType
            // TORRAFEN (from CSV docs): 0 = "U2", 1 = "I", 2 = "T", 3 = "DEFINED"
            // FVW / CUR 1 = RMS, 2 = Peak+, 3 = min, 4 = avg, 5 = Peak-, 6 = phase, 7 = Max, 8 = TRMS
            TraceType traceType = (TraceType)(-1);
            int type = curveSpecification.Type;
            // Specification types 1, 2 and 8 become TraceType.Waveform. Any other type keeps the
            // cast value -1, and its text form is what ExtractTraceType receives.
            switch ( type )
            {
            case 1:
                traceType = TraceType.Waveform;
                break;
            case 2:
                traceType = TraceType.Waveform;
                break;
            case 8:
                traceType = TraceType.Waveform;
                break;
            default:
                break;
            }

		    SnapshotCsvReader.ExtractTraceType(traceType.ToString(), waveform, out type);

            // extract the TimeStamp
            waveform.TimeStamp = curveSpecification.GetTimestamp();
            // The parent snapshot's time follows the last waveform placed on it, so with several
            // curves in one window the last one processed sets it.
            parentSnapshot.TimeStamp = waveform.TimeStamp;
            
            // extract the XZero
            waveform.XZero = curveSpecification.DimensionList[0].Offset;
            // NumberOfSamples is the X dimension's Size and sizes the interleaved buffers built
            // below.
            waveform.NumberOfSamples = curveSpecification.DimensionList[0].Size;

            // extract the XResolution
            waveform.XResolution = curveSpecification.DimensionList[0].ScaleFactor;

            // extract the XUnit
            string xUnitName = curveSpecification.DimensionList[0].UnitName;
            // Below, XScale is a tenth of the span from XZero to the X axis right limit. YScale is
            // an eighth of the Y1 span, so Y1 from -400 to 400 gives 100, and Yat0 is the Y1
            // bottom limit. A unit id that GetUnitName does not map reaches SelmetraUnit.For as an
            // empty name.
            waveform.XUnit = (short)SelmetraUnit.For(xUnitName).Id;

            // extract the XScale
            waveform.XScale = (displayPreference.XPreference.AxisRight - waveform.XZero) / 10;

            // extract the YScale
            waveform.YScale = ( displayPreference.Y1Preference.AxisTop - displayPreference.Y1Preference.AxisBottom ) / 8;

            // extract the Yat0
            waveform.Yat0 = displayPreference.Y1Preference.AxisBottom;

            // extract the YZero
            int numberOfSamples = (int)waveform.NumberOfSamples;
            var xSampleList = curveSpecification.DimensionList[1].Size;
            waveform.YZero = curveSpecification.DimensionList[1].Offset;

            // extract the YResolution
            waveform.YResolution = curveSpecification.DimensionList[1].ScaleFactor;

            // extract the YUnit
            string yUnitName = curveSpecification.DimensionList[1].UnitName;
            waveform.YUnit = (short)SelmetraUnit.For(yUnitName).Id;

            // extract the Ysamples

            // FV1 CUR don't seem to contain separate x and y values, therefore the number of dims - 1 is always 1
            // so if only 2 dims need to obtain values from DimensionList[1] only, for the current curves existing
            // V RMS tht, Idx RMS phase FORM FACT
            // for 4 dims, then have the phase information i.e I RMS x tht phase, 
            // V RMS x phase def for 4 dims only the seconds and third dims contain sample data
            var noOfDims = curveSpecification.DimensionList.Length - 1;
            int[] samples = null;
            // A dimension without a data block has no Values, so the waveform gets no samples and
            // the call fails.
            if (curveSpecification.DimensionList[1].Values == null)
                return false;
            // With one data dimension the values are used as they are. With two or three they are
            // interleaved per sample in dimension order; for example, dimension 1 values 5, 6 and
            // dimension 2 values 7, 8 give 5, 7, 6, 8. Four or more data dimensions leave samples
            // null.
            if (noOfDims == 1)
            {
                samples = curveSpecification.DimensionList[1].Values;
            }
            else if (noOfDims == 2)
            {
                var yData = curveSpecification.DimensionList[1].Values;
                var xData = curveSpecification.DimensionList[2].Values;
                // The buffer is sized from NumberOfSamples while the loop runs over dimension 1's
                // length, so the two must agree, and the other interleaved dimensions need at
                // least as many values.
                samples = new int[2 * (int)waveform.NumberOfSamples];
                for (var i = 0; i < yData.Length; i++)
                {
                    samples[i * 2] = yData[i];
                    samples[i * 2 + 1] = xData[i];
                }
            }
            else if (noOfDims == 3)
            {
                var yData = curveSpecification.DimensionList[1].Values;
                var xData = curveSpecification.DimensionList[2].Values;
                var zData = curveSpecification.DimensionList[3].Values;
                samples = new int[3 * (int)waveform.NumberOfSamples];
                for (var i = 0; i < yData.Length; i++)
                {
                    samples[i * 3] = yData[i];
                    samples[i * 3 + 1] = xData[i];
                    samples[i * 3 + 2] = zData[i];
                }
            }
            if (samples == null)
                return false;
            // Every entry, including interleaved values from dimensions 2 and 3, is scaled in
            // float with dimension 1's zero and resolution; for example, YZero 0.5, YResolution
            // 0.01 and a raw value of 200 give 2.5.
            var ysamples = new float[samples.Length];
            var yZero = (float)waveform.YZero;
            var yResolution = (float)waveform.YResolution;
            var index = 0;
            foreach (var sample in samples)
            {
                ysamples[index++] = yZero + (sample * yResolution);
            }

            // The samples are stored as the byte form of the float array produced by
            // DbConverter.FloatToByteArray.
            waveform.SetSamples(DatabaseControl.DbConverter.FloatToByteArray(ysamples));
            return true;
        }
    }
}
