/*
 * Describes one recorded scope session. It reads the chA-srInfo header, and chB-srInfo when
 * present, into RFM_SR_INFO objects, then derives each channel's data file names, sample counts
 * and trace scaling from them. Init(SimpleFTPClient) downloads the headers and takes data file
 * sizes from an FTP listing, while Init() reads everything from DataFolder on disk; in both, the
 * presence of a channel B header sets NumChannels to 2. After either Init, CheckDataFiles or
 * PrepareSnapshot narrows the file lists to the window startFile..startFile+numFiles-1 and
 * recomputes the sample counts, which GetNumSamplesToLoad sums. Sample counts assume 4 bytes per
 * sample.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Selmetra.FTP;
using Selmetra.TORRAFEN.Common;
using Selmetra.TORRAFEN.DatabaseControl;
using Selmetra.TORRAFEN.StorageControl.Classes.PrismRecording.DataTypes;
using Selmetra.TORRAFEN.SubsystemControl.Classes;
using Selmetra.TORRAFEN.SubsystemControl.Defines;
using CommunityToolkit.Mvvm.Messaging;

using DateTimeExt = Selmetra.TORRAFEN.Common.DateTimeExt;

// ReSharper disable ForCanBeConvertedToForeach
// ReSharper disable LoopCanBeConvertedToQuery

namespace Selmetra.TORRAFEN.StorageControl.Classes.PrismRecording
{
	public class PrismScopeRecordingInfoFile : PrismRecordingInfoFile
	{
		public const string InfoAFile = "chA-srInfo";
		public const string InfoBFile = "chB-srInfo";
		private const int numBytesPerFieldInDataFile = 4;
		public const string SetupFile = "setup.cfg";

		public string RecordingName;

		#region Channel A
		/// <summary>
		/// TotalSamplesACount is set once by Init. SamplesACount is reset to the current window's
		/// total whenever the lists are narrowed. SamplesACount0 holds the first file's count.
		/// </summary>
		public int TotalSamplesACount;
		public int SamplesACount;
		public int SamplesACount0;

		public RFM_SR_INFO ChannelAInfo;

		public TraceInfoType TraceInfoA;
		public TraceDataType TraceDataTypeA;

		public SelmetraPresentationID PresentationA;
		public SelmetraCharacteristicID CharecteristicA;

		public SelmetraReadingID readingIDA;

		// Files belonging to this recording
		public List<string> DataFilesChannelA;
		/// <summary>
		/// These lists run parallel to DataFilesChannelA by index. Only Init(SimpleFTPClient) fills
		/// them, taking sizes from the FTP listing and samples as size / 4.
		/// </summary>
		public List<int> DataFilesChannelAFileSizes;
		public List<int> DataFilesChannelANumSamples;

		#endregion

		#region Channel B
		public int SamplesBCount;
		public int SamplesBCount0;
		public int TotalSamplesBCount;

		public RFM_SR_INFO ChannelBInfo;

		public TraceInfoType TraceInfoB;
		public TraceDataType TraceDataTypeB;

		public SelmetraPresentationID PresentationB;
		public SelmetraCharacteristicID CharecteristicB;

		public SelmetraReadingID readingIDB;

		// Files belonging to this recording
		public List<string> DataFilesChannelB;
		public List<int> DataFilesChannelBFileSizes;
		public List<int> DataFilesChannelBNumSamples;
		#endregion

		/// <summary>
		/// Stays 0 until an Init succeeds far enough to find the channel A header, then becomes 1,
		/// or 2 when a channel B header also exists.
		/// </summary>
		public int NumChannels;

		/// <summary>
		/// DataFolder is where the recording's headers and data files are read from: on the server
		/// for the FTP Init, on disk for the other. OutputDataFolder receives the downloaded
		/// headers. Both are joined to file names by plain concatenation, so each must end with a
		/// separator.
		/// </summary>
		public string DataFolder;
		public string OutputDataFolder;

		/// <summary>
		/// Resolves fileName against folder, or against the current directory when folder is empty,
		/// and returns null when the result lies outside that folder. The separator is appended
		/// first so that, for folder "/out", a path resolving to "/out2/x" fails the prefix check.
		/// The comparison ignores case.
		/// </summary>
		private static string GetPathInFolder(string folder, string fileName)
		{
			string baseDir = Path.GetFullPath(folder.Length == 0 ? "." : folder);
			if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
			{
				baseDir += Path.DirectorySeparatorChar;
			}
			string fullPath = Path.GetFullPath(Path.Combine(baseDir, fileName));
			return fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase) ? fullPath : null;
		}

		/// <summary>
		/// Returns the index of the first listing entry whose name equals filename exactly
		/// (ordinal, case-sensitive), or -1 when there is none.
		/// </summary>
		private int GetFileIndex(List<FtpDirectoryEntry> entries, string filename)
		{
			int fileIndex = -1;
			for (int i = 0; i < entries.Count && fileIndex == -1; i++)
			{
				if (entries[i].Name == filename)
				{
					fileIndex = i;
				}
			}
			return fileIndex;
		}

		/// <summary>
		/// Requires both folders to be set, and fails when the channel A header cannot be
		/// downloaded.
		/// </summary>
		public bool Init(SimpleFTPClient ftpClient)
		{
			this.NumChannels = 0;
			if (this.DataFolder == null || this.OutputDataFolder == null)
			{
				return false;
			}
			string chAFileName = this.DataFolder + PrismScopeRecordingInfoFile.InfoAFile;
			string chBFileName = this.DataFolder + PrismScopeRecordingInfoFile.InfoBFile;
			if (!ftpClient.DownloadFile(OutputDataFolder,PrismScopeRecordingInfoFile.InfoAFile,chAFileName,false))
			{
				return false;
			}
			// Channel B is optional: a failed download only means the recording has a single
			// channel.
			this.NumChannels = ftpClient.DownloadFile(OutputDataFolder, PrismScopeRecordingInfoFile.InfoBFile, chBFileName,true) ? 2 : 1;
			// From here on, the headers are read from the local copies in OutputDataFolder.
			chAFileName = this.OutputDataFolder + PrismScopeRecordingInfoFile.InfoAFile;
			chBFileName = this.OutputDataFolder + PrismScopeRecordingInfoFile.InfoBFile;
			this.DataFilesChannelA = new List<string>();
			this.ChannelAInfo = new RFM_SR_INFO();
			this.ChannelBInfo = NumChannels == 2 ? new RFM_SR_INFO() : null;
			if (this.NumChannels == 2)
			{
				this.DataFilesChannelB = new List<string>();
			}
			int offset = 0;
			byte[] dataChA = File.ReadAllBytes(chAFileName);
			byte[] dataChB = this.NumChannels == 2 ? File.ReadAllBytes(chBFileName) : null;
			this.ChannelAInfo.LoadFromBytes(dataChA, ref offset);
			this.SamplesACount = 0;
			this.SamplesBCount = 0;
			// Sizes come from a listing of DataFolder on the server, so the working directory is
			// switched there and restored before returning true.
			string CurDir = ftpClient.CWD;
			ftpClient.ChangeDirectory(this.DataFolder);
			List<FtpDirectoryEntry> entries = ftpClient.ListDirectory(true);

			DataFilesChannelANumSamples = new List<int>();
			DataFilesChannelAFileSizes = new List<int>();

			// Only the first actRcFileNum of the 500 header slots name real data files.
			for (int i = 0; i < this.ChannelAInfo.actRcFileNum; i++)
			{
				this.DataFilesChannelA.Add(this.ChannelAInfo.rcFile[i].fn);

				if(i == 0)
				{
					// Sets beginTime's year to the third '-'-separated field of the first file
					// name. int.Parse throws if that field is not a number, and a name with fewer
					// than three fields causes an index exception.
					var split = this.ChannelAInfo.rcFile[i].fn.Split('-');
					ChannelAInfo.beginTime.time = DateTimeExt.ChangeYear(ChannelAInfo.beginTime.time, int.Parse(split[2]));
				}

				int fileIndex = GetFileIndex(entries, this.ChannelAInfo.rcFile[i].fn);
				// A listed data file that is missing from the server listing makes the whole Init
				// fail.
				if(fileIndex == -1)
				{
					return false;
				}
				int fileSize = (int)entries[fileIndex].Size;
				// At 4 bytes per sample, a 4096-byte file gives 1024 samples.
				int fileSamples = fileSize / 4;
				DataFilesChannelAFileSizes.Add(fileSize);
				DataFilesChannelANumSamples.Add(fileSamples);
				this.SamplesACount += fileSamples;
				// After the first file, the running total equals that file's count, which is what
				// SamplesACount0 keeps.
				if (i == 0)
				{
					this.SamplesACount0 = this.SamplesACount;
				}
			}
			this.TotalSamplesACount = this.SamplesACount;

			// Presentation, characteristic and units are cast directly from the header's numeric
			// fields with no range check, and the scales are converted from FLOAT10 values.
			this.TraceDataTypeA.SampleFormat = SampleFormat.Envelope;
			this.PresentationA = (SelmetraPresentationID)this.ChannelAInfo.dobHead.traceAdmin.traceType;
			this.CharecteristicA = (SelmetraCharacteristicID)this.ChannelAInfo.dobHead.traceAdmin.characteristic;

			this.TraceInfoA.XDivisions = PrismRecordingUtils.PrismDivisionsX;
			this.TraceInfoA.XUnit = (SelmetraUnitId)this.ChannelAInfo.dobHead.traceAdmin.horizontalUnit;
			this.TraceInfoA.XScale = this.ChannelAInfo.dobHead.traceAdmin.horizontalScale.ToFloat();
			this.TraceInfoA.XResolution = this.ChannelAInfo.dobHead.traceAdmin.horizontalResolution.ToFloat();
			this.TraceInfoA.YDivisions = PrismRecordingUtils.PrismDivisionsY;
			this.TraceInfoA.YUnit = (SelmetraUnitId)this.ChannelAInfo.dobHead.traceAdmin.verticalUnit;
			this.TraceInfoA.YScale = this.ChannelAInfo.dobHead.traceAdmin.verticalScale.ToFloat();
			this.TraceInfoA.YResolution = this.ChannelAInfo.dobHead.traceAdmin.verticalResolution.ToFloat();

			// The channel B header is parsed from its own buffer, so the offset starts again at 0.
			offset = 0;
			if (dataChB != null)
			{
				this.ChannelBInfo.LoadFromBytes(dataChB, ref offset);
				DataFilesChannelBNumSamples = new List<int>();
				DataFilesChannelBFileSizes = new List<int>();
				for (int i = 0; i < this.ChannelBInfo.actRcFileNum; i++)
				{
					this.DataFilesChannelB.Add(this.ChannelBInfo.rcFile[i].fn);

					int fileIndex = GetFileIndex(entries, this.ChannelBInfo.rcFile[i].fn);
					if(fileIndex == -1)
					{
						return false;
					}
					int fileSize = (int)entries[fileIndex].Size;
					int fileSamples = fileSize / 4;
					DataFilesChannelBFileSizes.Add(fileSize);
					DataFilesChannelBNumSamples.Add(fileSamples);
					this.SamplesBCount += fileSamples;
					if (i == 0)
					{
						this.SamplesBCount0 = this.SamplesBCount;
					}
				}
				this.TotalSamplesBCount = this.SamplesBCount;

				this.TraceDataTypeB.SampleFormat = SampleFormat.Envelope;
				this.PresentationB = (SelmetraPresentationID)this.ChannelBInfo.dobHead.traceAdmin.traceType;
				this.CharecteristicB = (SelmetraCharacteristicID)this.ChannelBInfo.dobHead.traceAdmin.characteristic;

				this.TraceInfoB.XDivisions = PrismRecordingUtils.PrismDivisionsX;
				this.TraceInfoB.XUnit = (SelmetraUnitId)this.ChannelBInfo.dobHead.traceAdmin.horizontalUnit;
				this.TraceInfoB.XScale = this.ChannelAInfo.dobHead.traceAdmin.horizontalScale.ToFloat();
				this.TraceInfoB.XResolution = this.ChannelAInfo.dobHead.traceAdmin.horizontalResolution.ToFloat();
				this.TraceInfoB.YDivisions = PrismRecordingUtils.PrismDivisionsY;
				this.TraceInfoB.YUnit = (SelmetraUnitId)this.ChannelBInfo.dobHead.traceAdmin.verticalUnit;
				this.TraceInfoB.YScale = this.ChannelBInfo.dobHead.traceAdmin.verticalScale.ToFloat();
				this.TraceInfoB.YResolution = this.ChannelBInfo.dobHead.traceAdmin.verticalResolution.ToFloat();

			}
			ftpClient.ChangeDirectory(CurDir);
			return true;
		}

		/// <summary>
		/// Returns channel A's names followed by channel B's, or null when no A list has been
		/// built.
		/// </summary>
		public List<string> GetDataFiles()
		{
			List<string> dataFiles = null;
			if (this.DataFilesChannelA != null)
			{
				dataFiles = new List<string>();
				foreach (string file in this.DataFilesChannelA)
				{
					dataFiles.Add(file);
				}
			}
			if (dataFiles == null)
			{
				return null;
			}
			if (this.DataFilesChannelB != null)
			{
				foreach (string file in this.DataFilesChannelB)
				{
					dataFiles.Add(file);
				}
			}
			return dataFiles;
		}

		/// <summary>
		/// Sums the byte sizes of both channels' files; a size list that is still null adds
		/// nothing.
		/// </summary>
		public int GetDataFilesSize()
		{
			int size = 0;
			if (this.DataFilesChannelAFileSizes != null)
			{
				foreach (int fileSize in this.DataFilesChannelAFileSizes)
				{
					size += fileSize;
				}
			}
			if (this.DataFilesChannelBFileSizes != null)
			{
				foreach (int fileSize in this.DataFilesChannelBFileSizes)
				{
					size += fileSize;
				}
			}
			return size;
		}

		/// <summary>
		/// When numFiles &gt; 0, keeps in both channels the files whose index i satisfies startFile
		/// &lt;= i &lt; startFile + numFiles, and resets the sample counts to the kept files'
		/// totals. For example, startFile 2 and numFiles 3 keep indices 2, 3 and 4. It relies on
		/// the size and sample lists that Init(SimpleFTPClient) fills. With numFiles &lt;= 0
		/// nothing changes.
		/// </summary>
		public void CheckDataFiles(int startFile, int numFiles, string outdir = null)
		{
			if (numFiles > 0)
			{
				List<string> files = new List<string>();
				List<int> sizes = new List<int>();
				this.SamplesACount = 0;
				this.SamplesBCount = 0;
				for (int i = 0; i < this.DataFilesChannelA.Count; i++)
				{
					if (i >= startFile && i < startFile + numFiles)
					{
						files.Add(this.DataFilesChannelA[i]);
						sizes.Add(this.DataFilesChannelAFileSizes[i]);
						this.SamplesACount += this.DataFilesChannelANumSamples[i];
					}
					else
					{
						// When outdir is given, each dropped file is written there as zeros of the
						// same byte length, replacing any existing file. Names that resolve
						// outside outdir are skipped.
						string outPath = outdir != null ? GetPathInFolder(outdir, this.DataFilesChannelA[i]) : null;
						if (outPath != null)
						{
							using (FileStream fs = new FileStream(outPath, FileMode.Create))
							{
								for (int j = this.DataFilesChannelAFileSizes[i]; j > 0; j--)
								{
									fs.WriteByte(0x00);
								}
							}
						}
					}
				}
				this.DataFilesChannelA = files;
				this.DataFilesChannelAFileSizes = sizes;
				if (this.DataFilesChannelB != null)
				{
					files = new List<string>();
					sizes = new List<int>();
					this.SamplesBCount = 0;
					for (int i = 0; i < this.DataFilesChannelB.Count; i++)
					{
						if (i >= startFile && i < startFile + numFiles)
						{
							files.Add(this.DataFilesChannelB[i]);
							sizes.Add(this.DataFilesChannelBFileSizes[i]);
							this.SamplesBCount += this.DataFilesChannelBNumSamples[i];
						}
						else
						{
							string outPath = outdir != null ? GetPathInFolder(outdir, this.DataFilesChannelB[i]) : null;
							if (outPath != null)
							{
								using (FileStream fs = new FileStream(outPath, FileMode.Create))
								{
									for (int j = this.DataFilesChannelBFileSizes[i]; j > 0; j--)
									{
										fs.WriteByte(0x00);
									}
								}
							}
						}
					}
					this.DataFilesChannelB = files;
					this.DataFilesChannelBFileSizes = sizes;
				}
			}
		}
		/// <summary>
		/// Local variant: reads the headers and measures the data files directly under DataFolder,
		/// and needs only the channel A header to exist.
		/// </summary>
		public bool Init()
		{
			this.NumChannels = 0;
			if (this.DataFolder == null)
			{
				return false;
			}
			string chAFileName = this.DataFolder + PrismScopeRecordingInfoFile.InfoAFile;
			string chBFileName = this.DataFolder + PrismScopeRecordingInfoFile.InfoBFile;
			string setupFileName = this.DataFolder + PrismScopeRecordingInfoFile.SetupFile;
			if (!File.Exists(chAFileName))
			{
				return false;
			}
			// Takes the recording name from setup.cfg unless one is already set. The file must be
			// longer than 59 bytes; bytes from offset 19 are read as characters until a zero byte
			// or offset 59, so the name holds at most 40 characters.
			if (File.Exists(setupFileName) && RecordingName == null)
			{
				byte[] setup = File.ReadAllBytes(setupFileName);
				if (setup.Length > 12 + 47)
				{
					int nameOffset = 12 + 7;
					string name = "";
					while (setup[nameOffset] != 0 && nameOffset < 12 + 47)
					{
						name += ((char)setup[nameOffset]).ToString();
						nameOffset++;
					}
					if (name.Length > 0)
					{
						RecordingName = name;
					}
				}
			}
			// Channel B counts as present only if its header file exists.
			this.NumChannels = File.Exists(chBFileName) ? 2 : 1;
			this.DataFilesChannelA = new List<string>();
			this.ChannelAInfo = new RFM_SR_INFO();
			this.ChannelBInfo = NumChannels == 2 ? new RFM_SR_INFO() : null;
			if (this.NumChannels == 2)
			{
				this.DataFilesChannelB = new List<string>();
			}
			int offset = 0;
			byte[] dataChA = File.ReadAllBytes(chAFileName);
			byte[] dataChB = this.NumChannels == 2 ? File.ReadAllBytes(chBFileName) : null;
			this.ChannelAInfo.LoadFromBytes(dataChA, ref offset);
			this.SamplesACount = 0;
			this.SamplesBCount = 0;
			for (ushort i = 0; i < this.ChannelAInfo.actRcFileNum; i++)
			{
				this.DataFilesChannelA.Add(this.ChannelAInfo.rcFile[i].fn);
				// Sample counts come from each data file's length on disk; FileInfo.Length throws
				// when the file is missing.
				FileInfo info = new FileInfo(this.DataFolder + this.ChannelAInfo.rcFile[i].fn);
				this.SamplesACount += (int)(info.Length / 4);
				if (i == 0)
				{
					this.SamplesACount0 = this.SamplesACount;
				}
			}
			this.TotalSamplesACount = this.SamplesACount;

			this.TraceDataTypeA.SampleFormat = SampleFormat.Envelope;
			this.PresentationA = (SelmetraPresentationID)this.ChannelAInfo.dobHead.traceAdmin.traceType;
			this.CharecteristicA = (SelmetraCharacteristicID)this.ChannelAInfo.dobHead.traceAdmin.characteristic;

			this.TraceInfoA.XDivisions = PrismRecordingUtils.PrismDivisionsX;
			this.TraceInfoA.XUnit = (SelmetraUnitId)this.ChannelAInfo.dobHead.traceAdmin.horizontalUnit;
			this.TraceInfoA.XScale = this.ChannelAInfo.dobHead.traceAdmin.horizontalScale.ToFloat();
			this.TraceInfoA.XResolution = this.ChannelAInfo.dobHead.traceAdmin.horizontalResolution.ToFloat();
			this.TraceInfoA.YDivisions = PrismRecordingUtils.PrismDivisionsY;
			this.TraceInfoA.YUnit = (SelmetraUnitId)this.ChannelAInfo.dobHead.traceAdmin.verticalUnit;
			this.TraceInfoA.YScale = this.ChannelAInfo.dobHead.traceAdmin.verticalScale.ToFloat();
			this.TraceInfoA.YResolution = this.ChannelAInfo.dobHead.traceAdmin.verticalResolution.ToFloat();

			offset = 0;
			if (dataChB != null)
			{
				this.ChannelBInfo.LoadFromBytes(dataChB, ref offset);
				for (int i = 0; i < this.ChannelBInfo.actRcFileNum; i++)
				{
					this.DataFilesChannelB.Add(this.ChannelBInfo.rcFile[i].fn);
					FileInfo info = new FileInfo(this.DataFolder + this.ChannelBInfo.rcFile[i].fn);
					this.SamplesBCount += (int)(info.Length / 4);
					if (i == 0)
					{
						this.SamplesBCount0 = this.SamplesBCount;
					}
				}
				this.TotalSamplesBCount = this.SamplesBCount;

				this.TraceDataTypeB.SampleFormat = SampleFormat.Envelope;
				this.PresentationB = (SelmetraPresentationID)this.ChannelBInfo.dobHead.traceAdmin.traceType;
				this.CharecteristicB = (SelmetraCharacteristicID)this.ChannelBInfo.dobHead.traceAdmin.characteristic;

				this.TraceInfoB.XDivisions = PrismRecordingUtils.PrismDivisionsX;
				this.TraceInfoB.XUnit = (SelmetraUnitId)this.ChannelBInfo.dobHead.traceAdmin.horizontalUnit;
				this.TraceInfoB.XScale = this.ChannelAInfo.dobHead.traceAdmin.horizontalScale.ToFloat();
				this.TraceInfoB.XResolution = this.ChannelAInfo.dobHead.traceAdmin.horizontalResolution.ToFloat();
				this.TraceInfoB.YDivisions = PrismRecordingUtils.PrismDivisionsY;
				this.TraceInfoB.YUnit = (SelmetraUnitId)this.ChannelBInfo.dobHead.traceAdmin.verticalUnit;
				this.TraceInfoB.YScale = this.ChannelBInfo.dobHead.traceAdmin.verticalScale.ToFloat();
				this.TraceInfoB.YResolution = this.ChannelBInfo.dobHead.traceAdmin.verticalResolution.ToFloat();

			}
			return true;
		}

		/// <summary>
		/// Moves the begin time to the timestamp of file startFile plus the offset between the
		/// header's begin time and the first file's timestamp. The end time comes from the file
		/// just after the window, at endFile = startFile + numFiles, or startFile + 1 when numFiles
		/// &lt;= 0. It stays unchanged when that index is past the last file: with 10 files,
		/// startFile 8 and numFiles 2 give endFile 10, so endTime keeps its header value.
		/// </summary>
		private void SetChannelAInfoBeginEndTime(int startFile, int numFiles)
		{
			if(DataFilesChannelA?.Count > 0)
			{
				var timeDiff = ChannelAInfo.beginTime.time - GetTimestampFromFileName(DataFilesChannelA[0]);

				int endFile = startFile + (numFiles > 0 ? numFiles : 1);

				ChannelAInfo.beginTime.time = GetTimestampFromFileName(DataFilesChannelA[startFile]) + timeDiff;

				if (endFile < DataFilesChannelA.Count)
				{
					ChannelAInfo.endTime.time = GetTimestampFromFileName(DataFilesChannelA[endFile]) + timeDiff;
				}
			}
		}

		/// <summary>
		/// Builds the Snapshot for a window of the recording and then narrows the channel file
		/// lists to it. The start and end times are looked up in DataFilesChannelA by index before
		/// the narrowing, so startFile refers to the list as it stands on entry.
		/// </summary>
		public bool PrepareSnapshot(out Snapshot parentSnapshot, int startFile, int numFiles)
		{
			parentSnapshot = null;
			if (this.ChannelAInfo == null || this.DataFilesChannelA == null)
			{
				return false;
			}

			// The callback runs only when the header's begin year is before 2016. It supplies the
			// year of file startFile's timestamp and throws ArgumentOutOfRangeException for an
			// index outside the list.
			ChannelAInfo.FixFirmwareYearBug(() =>
			{
				if (startFile < 0 || startFile >= DataFilesChannelA.Count)
				{
					throw new ArgumentOutOfRangeException(nameof(startFile));
				}
				return GetTimestampFromFileName(DataFilesChannelA[startFile]).Year;
			});

			SetChannelAInfoBeginEndTime(startFile, numFiles);

			// The first title carries only the date; it is replaced below when any channel A file
			// remains after narrowing.
			string desc = " : " + ChannelAInfo.beginTime.time.ToLongDateString();

			parentSnapshot = new Snapshot
			{
				New = true,
				IsReplay = false,
			    ReplayIndex = 0,
			    ReplayId = 0,
				Title = (this.RecordingName == null ? "ScopeRecording" : this.RecordingName) + desc,
				SubTitle = "",
				CompanyName = "",
				CompanyInfo = "",
				ContactPerson = "",
				ContactInfo = "",
				TestDevice = "",
				Comments = "",
				TimeStamp = ChannelAInfo.beginTime.time
			};
			// Each kept file is re-measured on disk under DataFolder. Indexes past the end are
			// skipped, so the window can hold fewer than numFiles files.
			if (numFiles > 0)
			{
				List<string> files = new List<string>();
				this.SamplesACount = 0;
				for (int i = 0; i < numFiles; i++)
				{
					if (startFile + i < this.DataFilesChannelA.Count)
					{
						files.Add(this.DataFilesChannelA[startFile + i]);
						FileInfo info = new FileInfo(this.DataFolder + this.DataFilesChannelA[startFile + i]);
						this.SamplesACount += (int)(info.Length / 4);
					}
				}
				this.DataFilesChannelA = files;
				if (this.DataFilesChannelB != null)
				{
					files = new List<string>();
					this.SamplesBCount = 0;
					for (int i = 0; i < numFiles; i++)
					{
						if (startFile + i < this.DataFilesChannelB.Count)
						{
							files.Add(this.DataFilesChannelB[startFile + i]);
							FileInfo info = new FileInfo(this.DataFolder + this.DataFilesChannelB[startFile + i]);
							this.SamplesBCount += (int)(info.Length / 4);
						}
					}
					this.DataFilesChannelB = files;
				}
			}
			if (this.DataFilesChannelA.Count > 0)
			{
				// numFiles == -1 gives a date-only title; any other value adds the time of day.
				desc = " : " + (numFiles == -1 ? parentSnapshot.TimeStamp.Value.ToLongDateString() :
					parentSnapshot.TimeStamp.Value.ToLongDateString() + " " + parentSnapshot.TimeStamp.Value.ToLongTimeString());
				if (numFiles > 0)
				{
					parentSnapshot.Title = (this.RecordingName == null ? "ScopeRecording" : this.RecordingName) + desc;
				}
				else
				{
					parentSnapshot.Title = (this.RecordingName == null ? "ScopeRecording" : this.RecordingName) + desc;
				}
			}
			parentSnapshot.HasScreen = false;

			return true;
		}
		/// <summary>
		/// Sum of both channels' current sample counts, which reflects whichever Init or narrowing
		/// ran last.
		/// </summary>
		public int GetNumSamplesToLoad()
		{
			return this.SamplesACount + this.SamplesBCount;
		}
	}
}
