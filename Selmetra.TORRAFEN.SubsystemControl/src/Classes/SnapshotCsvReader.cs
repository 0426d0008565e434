/*
 * Reads a CSV export of up to eight waveforms and adds them to a Snapshot. Load opens the file
 * through the nested LineReader, which checks the cancellation token before every line and feeds
 * the progress figure that AttachProgressMonitor exposes. The header line fixes the waveform
 * count, and the next rows (up to 17 lines counting the header) fill each Waveform's metadata
 * through ExtractTraceType, ExtractChannelAndTraceId and the number parsers. The remaining lines
 * are packed as 32-bit floats into one byte buffer per waveform. ExtractItems splits every line,
 * and the reader field is shared by Load, the progress callback and Dispose.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using Selmetra.TORRAFEN.BuildingBlocks.Assertion;
using Selmetra.TORRAFEN.BuildingBlocks.Customization;
using Selmetra.TORRAFEN.Common;
using Selmetra.TORRAFEN.Common.ProgressMonitoring;
using Selmetra.TORRAFEN.DatabaseControl;
using Selmetra.TORRAFEN.Logger;
using Selmetra.TORRAFEN.SubsystemControl.Defines;
using TraceType = Selmetra.TORRAFEN.DatabaseControl.TraceType;

namespace Selmetra.TORRAFEN.SubsystemControl.Classes
{
	/// <summary>
	/// One instance reads the one file given at construction; Load keeps its line reader in a field
	/// so the progress callback and Dispose can reach it.
	/// </summary>
	public class SnapshotCsvReader : IDisposable
	{
		private static readonly ILogger log = Log.ForContext<SnapshotCsvReader>();

		/// <summary>
		/// Shared across instances; used only to turn the Date and Time cells into a timestamp.
		/// </summary>
		private static readonly CsvFormat Format = new CsvFormat();

		/// <summary>
		/// Decodes Title cells; the legacy decoder further down is the fallback when it fails.
		/// </summary>
		private static readonly CsvTitleCodec CsvTitleDecoder = new CsvTitleCodec();

		public readonly string FilePath;

		private readonly Snapshot snapshot;

		private readonly CancellationToken cancellation;

		/// <summary>
		/// Null until Load runs; both the progress callback and Dispose allow for that.
		/// </summary>
		private SnapshotCsvReader.LineReader reader;

		private static readonly char[] ExtractItemsSeparators = new char[3]
		{
			',',
			';',
			'\t'
		};

		// A line holding semicolons or tabs is not split at commas, which are then decimal commas.
		private static readonly char[] ExtractItemsSeparatorsWithoutComma = new char[2] { ';', '\t' };

		public SnapshotCsvReader(string filePath, Snapshot snapshot, CancellationToken cancellation)
		{
			FilePath = filePath;
			this.snapshot = snapshot;
			this.cancellation = cancellation;
		}

		/// <summary>
		/// The segment may be polled before Load creates the reader or while it runs, so it reports
		/// 0 until then and turns any exception from the reader into 0.
		/// </summary>
		public void AttachProgressMonitor(IProgressConfigurator progressCfg)
		{
			progressCfg.AddSegment(() => {
				try
				{
					return reader?.Progress ?? 0f;
				}
				catch
				{
					return 0f;
				}
			});
		}

		/// <summary>Load the .csv file and add all contained waveforms to the Snapshot</summary>
		/// <returns>true if successful</returns>
		public bool Load()
		{
			// The stream stays open for the whole method, and its Length bounds the X Size check
			// further down.
			using var stream = File.OpenRead(FilePath);
			reader = new SnapshotCsvReader.LineReader(stream, cancellation);

			var line = reader.ReadLine();
			if (line == null)
			{
				log.Warning("cant read from stream");
				return false;
			}
			var headerItems = ExtractItems(line);
			// Each waveform takes two header cells, so the count is half the non-empty items
			// rounded down: 5 items give 2 waveforms. The limit of 8 matches the size of the
			// buffers array allocated later.
			int waveformCount = headerItems.Count / 2;
			if (waveformCount == 0 || waveformCount > 8)
			{
				log.Warning("Invalid number of waveforms detected");
				return false;
			}

			var waveforms = new List<Waveform>();
			for (int index = 0; index < waveformCount; ++index)
				waveforms.Add(new Waveform());
			// Defaults must be set before the metadata rows are read, because those rows then
			// overwrite them.
			foreach (var waveform in waveforms)
				InitializeWaveform(waveform);

			int waveformColumns = 0;
			var waveformColumnsList = new List<int>();
			// Holds the Date row so the later Time row can pair each waveform's date with its
			// time; a Time row with no Date row before it fails and makes Load return false.
			List<string> monthsAsNumbers = null;
			int lineIndex = 0;
			// The first pass handles the header line already read. Each pass extracts the current
			// line and reads ahead the next one, so the version check runs on the line about to be
			// processed. The block ends after 17 lines or at end of file, and lineIndex keeps the
			// count consumed.
			for (; lineIndex < 17 && line != null; ++lineIndex)
			{
				var itemList = ExtractItems(line);
				// With the default step of 2, waveform k reads cell 1 + 2k; rows with a divisions
				// cell change the step.
				int column = 1;
				line = reader.ReadLine();
				try
				{
					// The catch filter below lets this FileLoadException through, so Load throws
					// here instead of returning false.
					if (line.Contains("Version V1"))
					{
						var message = "Unsupported CSV format.";
						log.Error(message + ", reading csv inside of Load() fnc.");
						throw new FileLoadException(message);
					}
					if (itemList.Count == 0)
						continue;
					foreach (var waveform in waveforms)
					{
						int columnStep = 2;
						// Label rows such as ID and Version are skipped; any unknown label makes
						// Load return false, so every metadata row must carry a known label.
						switch (itemList[0])
						{
							case "ID":
								continue;
							case "X Label":
								continue;
							case "Y Label":
								continue;
							case "Version":
								continue;
							case "Title":
								ExtractChannelAndTraceId(itemList[column], waveform);
								break;
							case "Type":
								// The width found here is kept per waveform in list order; the
								// data loop sums these widths to locate each waveform's cells.
								ExtractTraceType(itemList[column], waveform, out waveformColumns);
								waveformColumnsList.Add(waveformColumns);
								break;
							case "Date":
								monthsAsNumbers = itemList;
								break;
							case "Time":
								var date = monthsAsNumbers[column];
								var time = itemList[column];
								try
								{
									waveform.TimeStamp = Format.StringToDateTime(date, time);
									break;
								}
								catch (Exception ex)
								{
									log.Error(ex, "Invalid Data Time");
									return false;
								}
							case "X Scale":
								var xScale = double.Parse(itemList[column], NumberStyles.Any, CustomFormatProvider.NumberFormat);
								Assert.IsPositive(xScale, "Invalid X Scale");
								waveform.XScale = xScale;
								break;
							case "X At 0%":
								var xAtZero = double.Parse(itemList[column], NumberStyles.Any, CustomFormatProvider.NumberFormat);
								waveform.XZero = xAtZero;
								break;
							case "X Resolution":
								var xResolution = double.Parse(itemList[column], NumberStyles.Any, CustomFormatProvider.NumberFormat);
								Assert.IsPositive(xResolution, "Invalid X Resolution");
								Assert.NotNull(waveform.XScale, "XScale not available");
								// Stored as scale divided by the given resolution: X Scale 0.01
								// and X Resolution 100 give 0.0001. The X Scale row must come
								// first.
								waveform.XResolution = waveform.XScale / xResolution;
								break;
							case "X Size":
								var xSize = long.Parse(itemList[column], NumberStyles.Any, CustomFormatProvider.NumberFormat);
								Assert.IsPositive(xSize, "Invalid X Size");
								// every sample occupies its own line, so the file cannot hold more samples than it has bytes
								if (xSize > stream.Length)
									throw new InvalidDataException("Invalid X Size");
								waveform.NumberOfSamples = xSize;
								// A divisions cell is expected only when the row holds three cells
								// per waveform. For one waveform that is "X Size, n, div", which
								// is 3 items.
								var xRemainder = itemList.Count - 3 * waveformCount;
								if (xRemainder == 0)
								{
									var divisions = short.Parse(itemList[column + 1], NumberStyles.Any, CustomFormatProvider.NumberFormat);
									Assert.IsPositive(divisions, "Invalid X Div");
									waveform.XDivisions = divisions;
								}
								// Sets the stride for the next waveform: two waveforms with "X
								// Size, 1000, 12, X Size, 1000, 12" give 6 items, so the divisions
								// are read and the step becomes 3, which puts the second value at
								// column 4.
								columnStep = itemList.Count / waveformCount;
								break;
							case "X Unit":
								var xUnit = itemList[column];
								// The unit text is looked up through SelmetraUnit and its numeric
								// id is narrowed to short.
								waveform.XUnit = (short)SelmetraUnit.For(xUnit).Id;
								break;
							case "Y Scale":
								// A cell rejected by CheckValidData leaves YScale null, and the
								// later Y At 50% and Y Resolution rows then meet their NotNull
								// assertions.
								if (DataExceptions.CheckValidData(itemList[column]))
								{
									var yScale = double.Parse(itemList[column], NumberStyles.Any, CustomFormatProvider.NumberFormat);
									Assert.IsPositive(yScale, "Invalid Y Scale");
									waveform.YScale = yScale;
									break;
								}
								waveform.YScale = null;
								continue;
							case "Y At 50%":
								double yAt50 = double.Parse(itemList[column], NumberStyles.Any, CustomFormatProvider.NumberFormat);
								Assert.NotNull(waveform.YScale, "YScale not available");
								// Stores Y at 0% as the 50% value minus four Y Scale units: Y At
								// 50% of 2 with Y Scale 0.5 gives 0.
								waveform.Yat0 = yAt50 - 4 * waveform.YScale;
								break;
							case "Y Resolution":
								var yResolution = double.Parse(itemList[column], NumberStyles.Any, CustomFormatProvider.NumberFormat);
								Assert.IsPositive(yResolution, "Invalid Y Resolution");
								Assert.NotNull(waveform.YScale, "YScale not available");
								// Same derivation as for X: Y Scale 0.5 over Y Resolution 1000
								// gives 0.0005.
								waveform.YResolution = waveform.YScale / yResolution;
								break;
							case "Y Size":
								// Unlike X Size, this row sets no sample count; it only supplies
								// the optional divisions and the stride.
								var yRemainder = itemList.Count - 3 * waveformCount;
								if (yRemainder == 0)
								{
									var divisions = short.Parse(itemList[column + 1], NumberStyles.Any, CustomFormatProvider.NumberFormat);
									Assert.IsPositive(divisions, "Invalid Y Div");
									waveform.YDivisions = divisions;
								}
								columnStep = itemList.Count / waveformCount;
								break;
							case "Y Unit":
								var yUnit = itemList[column];
								waveform.YUnit = (short)SelmetraUnit.For(yUnit).Id;
								break;
							default:
								log.Error("Invalid token: " + itemList[0]);
								return false;
						}
						column += columnStep;
					}
				}
				catch (Exception ex) when (!(ex is FileLoadException))
				{
					log.Error($"Failed to parse waveform meta: {ex.Format()}{Environment.NewLine}line: {line}");
					return false;
				}
			}
			// The longest waveform sets the size of every buffer and the number of data lines
			// read.
			long maxSamples = 0;
			foreach (var waveform in waveforms)
			{
				if (waveform.NumberOfSamples > maxSamples)
					maxSamples = waveform.NumberOfSamples.Value;
			}
			// One buffer per waveform in list order, sized for maxSamples at 4, 8 or 12 bytes per
			// sample (one, two or three floats); shorter waveforms keep trailing zeros that the
			// final copy drops.
			var buffers = new byte[8][];
			int bufferIndex = 0;
			foreach (var waveform in waveforms)
			{
				var traceTypeEnum = SlimWaveform.FromWaveform(waveform).TraceTypeEnum();
				if (traceTypeEnum.HasValue)
				{
					switch (traceTypeEnum.GetValueOrDefault())
					{
						case TraceType.Waveform:
							buffers[bufferIndex++] = new byte[maxSamples * 4L];
							continue;
						case TraceType.Envelope:
							buffers[bufferIndex++] = new byte[maxSamples * 8L];
							continue;
						case TraceType.MinMax:
							buffers[bufferIndex++] = new byte[maxSamples * 8L];
							continue;
						case TraceType.MinMaxAvg:
							buffers[bufferIndex++] = new byte[maxSamples * 12L];
							continue;
					}
				}
				// Reached when the trace type is missing or unknown, for example after
				// ExtractTraceType failed; this lies outside any try, so the exception leaves
				// Load.
				throw new ArgumentOutOfRangeException($"invalid trace type {traceTypeEnum}");
			}
			long sampleIndex = 0;
			// Data lines run up to index 17 + maxSamples; empty lines count toward this limit but
			// do not advance sampleIndex.
			long lastLineIndex = 17L + maxSamples;
			// ReadLine sits outside the try, so a cancellation throws out of Load rather than
			// returning false.
			while (lineIndex < lastLineIndex && (line = reader.ReadLine()) != null)
			{
				++lineIndex;
				var itemList = ExtractItems(line);
				try
				{
					if (itemList.Count == 0)
						continue;
					for (var waveformIndex = 0; waveformIndex < waveforms.Count; ++waveformIndex)
					{
						var waveform = waveforms[waveformIndex];
						var destinationArray = buffers[waveformIndex];
						float firstValue = 0;
						float secondValue = 0;
						float thirdValue = 0;
						// Each waveform starts after the widths of the waveforms before it. The +1
						// skips a leading column. For example, MinMax (width 3) for waveform 1
						// after a Waveform (width 2) reads columns 3 and 4.
						var firstColumn = waveformColumnsList.Take(waveformIndex).Sum();
						// Missing cells, and cells that TryParse rejects, leave the value at 0.
						if (firstColumn + 1 < itemList.Count)
							float.TryParse(itemList[firstColumn + 1], NumberStyles.Any, CustomFormatProvider.NumberFormat, out firstValue);
						if (firstColumn + 2 < itemList.Count)
							float.TryParse(itemList[firstColumn + 2], NumberStyles.Any, CustomFormatProvider.NumberFormat, out secondValue);
						if (firstColumn + 3 < itemList.Count)
							float.TryParse(itemList[firstColumn + 3], NumberStyles.Any, CustomFormatProvider.NumberFormat, out thirdValue);
						var traceTypeEnum = SlimWaveform.FromWaveform(waveform).TraceTypeEnum();
						if (traceTypeEnum.HasValue)
						{
							switch (traceTypeEnum.GetValueOrDefault())
							{
								case TraceType.Waveform:
								{
									// Values that CheckValidData rejects are stored as NaN.
									if (!DataExceptions.CheckValidData(firstValue))
										firstValue = float.NaN;
									// Bytes come in the platform's byte order and go to
									// sampleIndex × 4, so sample 3 fills bytes 12 to 15.
									var firstBytes = BitConverter.GetBytes(firstValue);
									var offset = sampleIndex * 4L;
									// Rows beyond the end of the buffer are dropped rather than
									// written.
									if (offset >= destinationArray.Length)
										continue;
									destinationArray[offset++] = firstBytes[0];
									destinationArray[offset++] = firstBytes[1];
									destinationArray[offset++] = firstBytes[2];
									destinationArray[offset] = firstBytes[3];
									continue;
								}
								case TraceType.Envelope:
								case TraceType.MinMax:
								{
									if (!DataExceptions.CheckValidData(firstValue))
										firstValue = float.NaN;
									if (!DataExceptions.CheckValidData(secondValue))
										secondValue = float.NaN;
									var firstBytes = BitConverter.GetBytes(firstValue);
									var secondBytes = BitConverter.GetBytes(secondValue);
									// Two floats per sample, first then second, starting at
									// sampleIndex × 8.
									var offset = sampleIndex * 8L;
									if (offset >= destinationArray.Length)
										continue;
									destinationArray[offset++] = firstBytes[0];
									destinationArray[offset++] = firstBytes[1];
									destinationArray[offset++] = firstBytes[2];
									destinationArray[offset++] = firstBytes[3];
									destinationArray[offset++] = secondBytes[0];
									destinationArray[offset++] = secondBytes[1];
									destinationArray[offset++] = secondBytes[2];
									destinationArray[offset] = secondBytes[3];
									continue;
								}
								case TraceType.MinMaxAvg:
								{
									if (!DataExceptions.CheckValidData(firstValue))
										firstValue = float.NaN;
									if (!DataExceptions.CheckValidData(secondValue))
										secondValue = float.NaN;
									if (!DataExceptions.CheckValidData(thirdValue))
										thirdValue = float.NaN;
									var firstBytes = BitConverter.GetBytes(firstValue);
									var secondBytes = BitConverter.GetBytes(secondValue);
									var thirdBytes = BitConverter.GetBytes(thirdValue);
									// Three floats per sample starting at sampleIndex × 12, so
									// sample 2 fills bytes 24 to 35.
									var offset = sampleIndex * 12L;
									if (offset >= destinationArray.Length)
										continue;
									destinationArray[offset++] = firstBytes[0];
									destinationArray[offset++] = firstBytes[1];
									destinationArray[offset++] = firstBytes[2];
									destinationArray[offset++] = firstBytes[3];
									destinationArray[offset++] = secondBytes[0];
									destinationArray[offset++] = secondBytes[1];
									destinationArray[offset++] = secondBytes[2];
									destinationArray[offset++] = secondBytes[3];
									destinationArray[offset++] = thirdBytes[0];
									destinationArray[offset++] = thirdBytes[1];
									destinationArray[offset++] = thirdBytes[2];
									destinationArray[offset] = thirdBytes[3];
									continue;
								}
							}
						}
						throw new ArgumentOutOfRangeException($"invalid trace type {traceTypeEnum}");
					}
					// Advances once per non-empty row, after every waveform has written its sample
					// for that row.
					++sampleIndex;
				}
				catch (Exception ex)
				{
					// A failure in a data row is logged with that row and ends Load with false,
					// leaving the snapshot without any of these waveforms.
					log.Error($"Failed to parse waveform data: {ex.Format()}{Environment.NewLine}line: {line}");
					return false;
				}
			}
			// Copies only each waveform's own NumberOfSamples out of the larger buffer: with
			// maxSamples 1000, a MinMax waveform of 600 samples keeps 4800 of 8000 bytes.
			bufferIndex = 0;
			foreach (var waveform in waveforms)
			{
				long numberOfSamples = waveform.NumberOfSamples.Value;
				var traceTypeEnum = SlimWaveform.FromWaveform(waveform).TraceTypeEnum();
				long length;
				// The bytes per sample here must agree with the allocation switch above, since
				// bufferIndex pairs waveforms and buffers by list position.
				switch (traceTypeEnum)
				{
					case TraceType.Waveform:
						length = numberOfSamples * 4L;
						break;
					case TraceType.Envelope:
					case TraceType.MinMax:
						length = numberOfSamples * 8L;
						break;
					case TraceType.MinMaxAvg:
						length = numberOfSamples * 12L;
						break;
					default:
						throw new ArgumentOutOfRangeException();
				}
				var destinationArray = new byte[length];
				for (var byteIndex = 0; byteIndex < length; ++byteIndex)
					destinationArray[byteIndex] = buffers[bufferIndex][byteIndex];
				waveform.SetSamples(destinationArray);
				snapshot.Waveforms.Add(waveform);
				++bufferIndex;
			}

			if (waveforms.Count > 0)
				snapshot.TimeStamp = waveforms[0].TimeStamp;
			return true;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static List<string> ExtractItems(string line)
		{
			var list = new List<string>();
			foreach (var item in line.Split(line.IndexOf(';') >= 0 || line.IndexOf('\t') >= 0 ? ExtractItemsSeparatorsWithoutComma : ExtractItemsSeparators))
			{
				var cleaned = item.Replace('"', ' ').Trim().Replace(',', '.');
				if(string.IsNullOrWhiteSpace(cleaned))
					continue;
				list.Add(cleaned);
			}
			return list;
		}


		/// <summary>
		/// Tries the title codec first and falls back to the legacy decoder, where TraceId is
		/// assigned directly instead of through SetTraceId. Returns false after logging when both
		/// fail; Load ignores the result.
		/// </summary>
		public static bool ExtractChannelAndTraceId(string title, Waveform waveform)
		{
			if (CsvTitleDecoder.DecodeTitle(title, out var channelId, out var waveformId))
			{
				waveform.SetTraceId(waveformId);
				waveform.SetChannel(channelId);
				return true;
			}

			log.Error("invalid title " + title);

			if (DecodeChannelAndTraceIdLegacy(title, out var channelIdLegacy, out var waveformIdLegacy))
			{
				waveform.TraceId = waveformIdLegacy;
				waveform.SetChannel(channelIdLegacy);
				return true;
			}

			log.Error("invalid title " + title + " (legacy decoder)");
			return false;
		}

		/// <summary>
		/// Maps German, French and English trace labels to the English word the legacy decoder
		/// compares against; any other input yields an empty string.
		/// </summary>
		private static string ToEnglish(string input)
		{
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
				default:
					return "";
			}
		}
		/// <summary>
		/// The title's first space-separated word picks the trace kind and the second names the
		/// channel, as a letter (A is channel 1) for most kinds and as a number for TrendPlot.
		/// </summary>
		public static bool DecodeChannelAndTraceIdLegacy(string title, out SourceChannelID channelId, out short traceId)
		{
			var strArray = title.Split(' ');
			Assert.NotNull(strArray, "Invalid Title");
			var type = strArray[0];
			var str = strArray[1];
			Assert.NotNull(type, "Invalid Title");
			Assert.NotNull(str, "Invalid Title");
			if (ToEnglish(type) == "Input" || type == "Acquisition")
			{
				int channelNr = char.Parse(str) - 'A' + 1;
				// Channels 1 and 2 give trace ids 10 and 20; from channel 3 on, 20 more is added,
				// so "Input C" gives 50. The other kinds follow the same rule with offsets 1, 2
				// and 3.
				traceId = channelNr <= 2 ? (short)(channelNr * 10) : (short)(20 + channelNr * 10);
				channelId = DecodeChannelFromNumber(channelNr);
				return true;
			}
			if (type == "TrendPlot")
			{
				// TrendPlot takes a number instead of a letter: "TrendPlot 3" gives 21 + 30 = 51.
				int channelNr = int.Parse(str);
				traceId = channelNr <= 2 ? (short)(1 + channelNr * 10) : (short)(21 + channelNr * 10);
				channelId = DecodeChannelFromNumber(channelNr);
				return true;
			}
			if (ToEnglish(type) == "Persistance" || ToEnglish(type) == "Envelope")
			{
				int channelNr = char.Parse(str) - 'A' + 1;
				traceId = channelNr <= 2 ? (short)(2 + channelNr * 10) : (short)(22 + channelNr * 10);
				channelId = DecodeChannelFromNumber(channelNr);
				return true;
			}
			if (ToEnglish(type) == "Reference")
			{
				int channelNr = char.Parse(str) - 'A' + 1;
				traceId = channelNr <= 2 ? (short)(3 + channelNr * 10) : (short)(23 + channelNr * 10);
				channelId = DecodeChannelFromNumber(channelNr);
				return true;
			}
			// Short prefixes name a channel directly with its trend plot trace.
			if (type == "A:" || type == "1:")
			{
				traceId = (short)Selmetra.TORRAFEN.DatabaseControl.SelmetraWaveformID.TrendTraceReadingA;
				channelId = SourceChannelID.Ch1;
				return true;
			}
			if (type == "B:" || type == "2:")
			{
				traceId = (short)Selmetra.TORRAFEN.DatabaseControl.SelmetraWaveformID.TrendTraceReadingB;
				channelId = SourceChannelID.Ch2;
				return true;
			}
			if (type == "C:" || type == "3:")
			{
				traceId = (short)Selmetra.TORRAFEN.DatabaseControl.SelmetraWaveformID.TrendTraceReadingC;
				channelId = SourceChannelID.Ch3;
				return true;
			}
			if (type == "D:" || type == "4:")
			{
				traceId = (short)Selmetra.TORRAFEN.DatabaseControl.SelmetraWaveformID.TrendTraceReadingD;
				channelId = SourceChannelID.Ch4;
				return true;
			}
			// Dotted prefixes map by their letter alone, whatever digit comes before it.
			if (type == "1.A:" || type == "2.A:" || (type == "3.A:" || type == "4.A:") || type == "A:")
			{
				traceId = (short)Selmetra.TORRAFEN.DatabaseControl.SelmetraWaveformID.TrendTraceReadingA;
				channelId = SourceChannelID.Ch1;
				return true;
			}
			if (type == "1.B:" || type == "2.B:" || (type == "3.B:" || type == "4.B:") || type == "B:")
			{
				traceId = (short)Selmetra.TORRAFEN.DatabaseControl.SelmetraWaveformID.TrendTraceReadingB;
				channelId = SourceChannelID.Ch2;
				return true;
			}
			if (type == "1.C:" || type == "2.C:" || (type == "3.C:" || type == "4.C:") || type == "C:")
			{
				traceId = (short)Selmetra.TORRAFEN.DatabaseControl.SelmetraWaveformID.TrendTraceReadingC;
				channelId = SourceChannelID.Ch3;
				return true;
			}
			if (type == "1.D:" || type == "2.D:" || (type == "3.D:" || type == "4.D:") || type == "D:")
			{
				traceId = (short)Selmetra.TORRAFEN.DatabaseControl.SelmetraWaveformID.TrendTraceReadingD;
				channelId = SourceChannelID.Ch4;
				return true;
			}

			// Any other first word returns false with the default channel and trace id 0.
			channelId = default(SourceChannelID);
			traceId = 0;
			return false;
		}

		private static SourceChannelID DecodeChannelFromNumber(int channelNr)
		{
			// Returns the enum member whose numeric value is channelNr − 1, so channel 1 maps to
			// value 0.
			return (SourceChannelID) (channelNr - 1);
		}

		/// <summary>
		/// Sets the trace type and the format fields that type needs, overwriting
		/// InitializeWaveform's defaults, and reports how many CSV columns a sample row uses for
		/// it: 2 for Waveform, 3 for Envelope and MinMax, 4 for MinMaxAvg. On any failure it logs
		/// and reports 0 columns instead of throwing.
		/// </summary>
		public static void ExtractTraceType(string type, Waveform waveform, out int waveformColumns)
		{
			try
			{
				var fromString = TraceTypeFactory.FromString(type);
				// TraceType is stored before the switch, so an unexpected parsed type is still
				// written before the exception.
				waveform.TraceType = (short) fromString;
				switch (fromString)
				{
					case TraceType.Waveform:
						waveformColumns = 2;
						waveform.SampleFormat = SampleFormat.Waveform.Value;
						waveform.TraceResult = 1;
						waveform.MiscSetup = 1;
						waveform.OverLoad = 14848;
						waveform.UnderLoad = -15616;
						waveform.Invalid = -32767;
						break;
					case TraceType.Envelope:
						waveformColumns = 3;
						waveform.SampleFormat = SampleFormat.Envelope.Value;
						waveform.TraceResult = 1;
						waveform.MiscSetup = 0;
						waveform.OverLoad = 247;
						waveform.UnderLoad = 9;
						waveform.Invalid = 0;
						break;
					case TraceType.MinMax:
						waveformColumns = 3;
						waveform.SampleFormat = SampleFormat.MinMax.Value;
						waveform.TraceResult = 2;
						waveform.MiscSetup = 2;
						waveform.OverLoad = 32767;
						waveform.UnderLoad = -32767;
						waveform.Invalid = -32768;
						break;
					case TraceType.MinMaxAvg:
						waveformColumns = 4;
						waveform.SampleFormat = SampleFormat.MinMaxAvg.Value;
						waveform.TraceResult = 2;
						waveform.MiscSetup = 2;
						waveform.OverLoad = 32767;
						waveform.UnderLoad = -32767;
						waveform.Invalid = -32768;
						break;
					default:
						throw new ArgumentException("unexpected trace type " + type);
				}
			}
			catch (Exception ex)
			{
				log.Error(ex, "invalid trace type " + type);
				waveformColumns = 0;
			}
		}

		/// <summary>
		/// Defaults that the metadata rows may overwrite; the divisions stay 12 and 10 when no size
		/// row carries a divisions cell.
		/// </summary>
		public void InitializeWaveform(Waveform waveform)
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
			waveform.Invalid = int.MaxValue;
			waveform.OverLoad = int.MaxValue;
			waveform.UnderLoad = int.MinValue;
			waveform.SampleFormat = SampleFormat.Waveform.Value;
		}
		

		public void Dispose()
		{
			// Closes the line reader from the last Load; Load's own using statement already closes
			// the file stream.
			reader?.Dispose();
		}

		/// <summary>
		/// Wraps a StreamReader to check cancellation before each line and to count the characters
		/// read for progress.
		/// </summary>
		private class LineReader : IDisposable
		{
			private readonly CancellationToken cancellation;
			private readonly StreamReader reader;
			private readonly ProgressCalculator progressCalculator;

			public float Progress => progressCalculator.Progress;

			public LineReader(Stream stream, CancellationToken cancellation)
			{
				this.cancellation = cancellation;
				reader = new StreamReader(stream);
				// Progress is measured against the stream's length in bytes.
				progressCalculator = new ProgressCalculator(stream.Length);
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public String ReadLine()
			{
				// Checked before every line, so a running Load stops at its next read with
				// OperationCanceledException.
				if(cancellation.IsCancellationRequested)
					throw new OperationCanceledException();
				var line = reader.ReadLine();
				// Counts each line's characters without its line break; the null at end of file
				// adds nothing.
				progressCalculator.Processed += line?.Length ?? 0;
				return line;
			}

			public void Dispose()
			{
				reader?.Dispose();
			}
		}
	}
}
