/*
 * Loads the description of a recording of one or two channels, either from an FTP server or from a
 * local folder, and narrows it to a window of data files for snapshots. Either Init overload
 * parses channel A's info file, and channel B's when present, into RFM_MR_INFO. It then lists the
 * data files each one names and derives a sample count for each file from its size, capped by
 * lastDataIndex. CheckDataFiles and PrepareSnapshot then cut the lists down to a window of files
 * and recompute SamplesACount and SamplesBCount, which GetNumSamplesToLoad adds together.
 * DataFolder, and OutputDataFolder for the FTP overload, must be set before Init is called.
 */
using Selmetra.FTP;
using Selmetra.TORRAFEN.Common;
using Selmetra.TORRAFEN.DatabaseControl;
using Selmetra.TORRAFEN.StorageControl.Classes.PrismRecording.DataTypes;
using System;
using System.Collections.Generic;
using System.IO;

namespace Selmetra.TORRAFEN.StorageControl.Classes.PrismRecording
{
    public class PrismMeterRecordingInfoFile
    {
        public const string InfoAFile = "chA-mrInfo";
        public const string InfoBFile = "chB-mrInfo";
        public const string SetupFile = "setup.cfg";

        /// <summary>
        /// Bytes per sample in a data file; a file's sample count is its size divided by this, so a
        /// 720-byte file holds 10 samples and leftover bytes are dropped.
        /// </summary>
        private const int NumBytesPerFieldInDataFile = 72;

        public string RecordingName;

        public int SamplesACount;
        /// <summary>
        /// Channel A data file names in the order the info file lists them; the NumSamples list,
        /// and after the FTP Init the FileSizes list, line up with it by index.
        /// </summary>
        public List<string> DataFilesChannelA = null;
        public List<int> DataFilesChannelANumSamples = null;
        public List<int> DataFilesChannelAFileSizes = null;
        public RFM_MR_INFO ChannelAInfo = null;

        public int SamplesBCount;
        public int LastFileSamplesBCount = 0;

        public List<string> DataFilesChannelB = null;    //when recording from FTP, data files for ch B are not known in advance
        public List<int> DataFilesChannelBNumSamples = null;
        public List<int> DataFilesChannelBFileSizes = null;
        public RFM_MR_INFO ChannelBInfo = null;

        /// <summary>
        /// 1 when only channel A's info file is found, 2 when channel B's is found too; Init resets
        /// it to 0 first.
        /// </summary>
        public int NumChannels = 0;

        /// <summary>
        /// Both folders are joined to file names by plain concatenation, so each must end with a
        /// separator.
        /// </summary>
        public string DataFolder = null;
        public string OutputDataFolder = null;

        /// <summary>
        /// Returns the array index of the entry with the specified filename in the specified list, or -1 
        /// </summary>
        /// <param name="entries"></param>
        /// <param name="filename"></param>
        /// <returns></returns>
        private int GetFileIndex(List<FtpDirectoryEntry> entries, string filename)
        {
            // Linear scan with exact, case-sensitive name matching; the index == -1 term stops the
            // loop at the first match, so a duplicate name resolves to the earliest entry.
            int index = -1;

            for (int i = 0; (i < entries.Count) && (index == -1); i++)
            {
                if (entries[i].Name == filename)
                {
                    index = i;
                }
            }

            return index;
        }

        /// <summary>
        /// Returns the full path of fileName inside folder, or null if the name leads outside folder
        /// </summary>
        private static string GetPathInFolder(string folder, string fileName)
        {
            // A null or empty folder means the current directory; both paths are made absolute so
            // that '..' segments in fileName are resolved before the check.
            string baseDir = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
            string fullPath = Path.GetFullPath(Path.Combine(baseDir, fileName));
            // The trailing separator stops a sibling folder such as 'out2' from passing as inside
            // 'out'.
            string prefix = baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()) ? baseDir : baseDir + Path.DirectorySeparatorChar;

            // The comparison ignores case; a name like '..\x' that resolves above folder gives
            // null, and callers then write nothing for that file.
            return fullPath.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) ? fullPath : null;
        }

        /// <summary>
        /// Downloads both info files into OutputDataFolder, parses them, and sizes each data file
        /// from a server directory listing. Returns false if a folder is unset, if channel A's info
        /// file fails to download, or if a listed data file is not on the server.
        /// </summary>
        public bool Init(SimpleFTPClient ftpClient)
        {
            NumChannels = 0;

            if ((DataFolder == null) || (OutputDataFolder == null))
            {
                return false;
            }

            string chAMrInfoFTP = DataFolder + InfoAFile;
            string chBMrInfoFTP = DataFolder + InfoBFile;

            //download info files for both channels
            if (!ftpClient.DownloadFile(OutputDataFolder, InfoAFile, chAMrInfoFTP, false))
            {
                return false;
            }

            // Channel B is optional: a failed download of its info file just makes this a
            // one-channel recording.
            NumChannels = ftpClient.DownloadFile(OutputDataFolder, InfoBFile, chBMrInfoFTP, true) ? 2 : 1;

            string chAMrInfoFile = OutputDataFolder + InfoAFile;
            string chBMrInfoFile = OutputDataFolder + InfoBFile;

            DataFilesChannelA = new List<string>();
            ChannelAInfo = new RFM_MR_INFO();

            ChannelBInfo = NumChannels == 2 ? new RFM_MR_INFO() : null;

            if (NumChannels == 2)
            {
                DataFilesChannelB = new List<string>();
            }

            int startPos = 0;

            byte[] bytesA = File.ReadAllBytes(chAMrInfoFile);
            byte[] bytesB = NumChannels == 2 ? File.ReadAllBytes(chBMrInfoFile) : null;

            // LoadFromBytes advances startPos through the buffer, so startPos is reset to 0 before
            // channel B's separate buffer is parsed.
            ChannelAInfo.LoadFromBytes(bytesA, ref startPos);

            SamplesACount = 0;
            SamplesBCount = 0;

            //change the directory to the data folder and get a listing of the directory
            string prevWD = ftpClient.CWD;

            // The listing is taken inside DataFolder, so the bare data file names from the info
            // file can be matched against it; the previous directory was saved just above.
            ftpClient.ChangeDirectory(DataFolder);

            List<FtpDirectoryEntry> dirTree = ftpClient.ListDirectory(true);

            DataFilesChannelANumSamples = new List<int>();
            DataFilesChannelAFileSizes = new List<int>();

            for (uint i = 0; i < ChannelAInfo.actRcFileNum; i++)
            {
                DataFilesChannelA.Add(ChannelAInfo.rcFile[i].fn);

                int fIdx = GetFileIndex(dirTree, ChannelAInfo.rcFile[i].fn);

                if (fIdx == -1)
                {
                    return false;
                }

                // Size comes from the server listing and is truncated to int; for example, a
                // 7200-byte entry gives 100 samples.
                int numSamples = (int)dirTree[fIdx].Size / NumBytesPerFieldInDataFile;

                DataFilesChannelAFileSizes.Add((int)dirTree[fIdx].Size);

                // Caps the running total at lastDataIndex: with lastDataIndex 25 and 10-sample
                // files the counts become 10, 10 and 5, and every file after that gets 0.
                if (SamplesACount + numSamples > ChannelAInfo.lastDataIndex)
                {
                    numSamples -= (SamplesACount + numSamples) - (int)ChannelAInfo.lastDataIndex;
                }

                DataFilesChannelANumSamples.Add(numSamples);

                SamplesACount += numSamples;
            }

            startPos = 0;

            if (bytesB != null && ChannelBInfo != null)
            {
                ChannelBInfo.LoadFromBytes(bytesB, ref startPos);

                DataFilesChannelBNumSamples = new List<int>();
                DataFilesChannelBFileSizes = new List<int>();

                // Channel B repeats channel A's steps against the same listing, with its own
                // running total and cap.
                for (uint i = 0; i < ChannelBInfo.actRcFileNum; i++)
                {
                    DataFilesChannelB.Add(ChannelBInfo.rcFile[i].fn);

                    int fIdx = GetFileIndex(dirTree, ChannelBInfo.rcFile[i].fn);

                    if (fIdx == -1)
                    {
                        return false;
                    }

                    int numSamples = (int)dirTree[fIdx].Size / NumBytesPerFieldInDataFile;

                    DataFilesChannelBFileSizes.Add((int)dirTree[fIdx].Size);

                    if (SamplesBCount + numSamples > ChannelBInfo.lastDataIndex)
                    {
                        numSamples -= (SamplesBCount + numSamples) - (int)ChannelBInfo.lastDataIndex;
                    }

                    DataFilesChannelBNumSamples.Add(numSamples);

                    SamplesBCount += numSamples;
                }
            }

            //restore the working directory
            ftpClient.ChangeDirectory(prevWD);

            return true;
        }

        /// <summary>
        /// Returns a List of all data file names for both channels
        /// If one or both channels do not exist, NULL is returned
        /// </summary>
        /// <returns></returns>
        public List<string> GetDataFiles()
        {
            // Channel A's names come first, then channel B's; a null channel A list gives null
            // even if channel B has names, while a null B list just leaves A's names.
            List<string> filesList = null;

            if (DataFilesChannelA != null)
            {
                filesList = new List<string>();

                foreach(string dataFile in DataFilesChannelA)
                {
                    filesList.Add(dataFile);
                }
            }

            if (filesList == null)
            {
                return null;
            }

            if (DataFilesChannelB != null)
            {
                foreach (string dataFile in DataFilesChannelB)
                {
                    filesList.Add(dataFile);
                }
            }

            return filesList;
        }

        /// <summary>
        /// Returns the total size of the data files
        /// </summary>
        /// <returns></returns>
        public int GetDataFilesSize()
        {
            // Adds the byte sizes of both channels as int; a null list, which the local Init
            // leaves unfilled, adds nothing.
            int totalSize = 0;

            if (DataFilesChannelAFileSizes != null)
            {
                foreach (int fileSize in DataFilesChannelAFileSizes)
                {
                    totalSize += (int)fileSize;
                }
            }

            if (DataFilesChannelBFileSizes != null)
            {
                foreach (int fileSize in DataFilesChannelBFileSizes)
                {
                    totalSize += (int)fileSize;
                }
            }

            return totalSize;
        }

        /// <summary>
        /// Method to help make partial snapshots of recorded data. Supply the index of the first data file and the number of data files you wish to make a snapshot of (of the DataFilesChannelA list).
        /// The other files are written as zero-filled files of their original size in outdir (if specified).
        /// </summary>
        /// <param name="startFile"></param>
        /// <param name="numFiles"></param>
        /// <param name="outdir"></param>
        public void CheckDataFiles(int startFile, int numFiles, string outdir = null)
        {
            //both channels always have an equal maximum number of samples
            if (numFiles > 0)
            {
                // Files whose index lies in [startFile, startFile + numFiles) are kept. For
                // example, with 5 files, startFile 1 and numFiles 2, indices 1 and 2 stay, while
                // 0, 3 and 4 are zero-filled in outdir. A numFiles of 0 or less changes nothing.
                List<string> newDataFilesList = new List<string>();
                List<int> newDataFilesSizeList = new List<int>();

                //Channel A
                SamplesACount = 0;
                // Both totals restart so that they cover only the kept files; channel B's total is
                // rebuilt below only when channel B exists.
                SamplesBCount = 0;

                for (int i = 0; i < DataFilesChannelA.Count; i++)
                {
                    if ((i >= startFile) && (i < startFile + numFiles))
                    {
                        newDataFilesList.Add(DataFilesChannelA[i]);
                        newDataFilesSizeList.Add(DataFilesChannelAFileSizes[i]);
                        SamplesACount += DataFilesChannelANumSamples[i];
                    }
                    else if (outdir != null)
                    {
                        // Names that resolve outside outdir give null, and no file is written for
                        // them.
                        string outFile = GetPathInFolder(outdir, DataFilesChannelA[i]);

                        if (outFile != null)
                        {
                            // FileMode.Create replaces any existing file, which is then filled one
                            // byte at a time with as many zero bytes as the original had.
                            using (var fs = new FileStream(outFile, FileMode.Create))
                            {
                                for (int j = DataFilesChannelAFileSizes[i]; j > 0; j--)
                                {
                                    fs.WriteByte(0x00);
                                }
                            }
                        }
                    }
                }

                // The name and size lists are replaced by the window, while the per-file sample
                // count list keeps its full-length indexing.
                DataFilesChannelA = newDataFilesList;
                DataFilesChannelAFileSizes = newDataFilesSizeList;

                if (DataFilesChannelB != null)
                {
                    newDataFilesList = new List<string>();
                    newDataFilesSizeList = new List<int>();

                    //Channel B
                    SamplesBCount = 0;

                    // Channel B uses the same index window as channel A.
                    for (int i = 0; i < DataFilesChannelB.Count; i++)
                    {
                        if ((i >= startFile) && (i < startFile + numFiles))
                        {
                            newDataFilesList.Add(DataFilesChannelB[i]);
                            newDataFilesSizeList.Add(DataFilesChannelBFileSizes[i]);
                            SamplesBCount += DataFilesChannelBNumSamples[i];
                        }
                        else if (outdir != null)
                        {
                            string outFile = GetPathInFolder(outdir, DataFilesChannelB[i]);

                            if (outFile != null)
                            {
                                using (var fs = new FileStream(outFile, FileMode.Create))
                                {
                                    for (int j = DataFilesChannelBFileSizes[i]; j > 0; j--)
                                    {
                                        fs.WriteByte(0x00);
                                    }
                                }
                            }
                        }
                    }

                    DataFilesChannelB = newDataFilesList;
                    DataFilesChannelBFileSizes = newDataFilesSizeList;
                }
            }
        }

        /// <summary>
        /// Reads the info files directly from DataFolder and sizes data files from the local file
        /// system. Returns false only when DataFolder is unset or channel A's info file is missing;
        /// FileInfo.Length throws for a listed data file that does not exist.
        /// </summary>
        public bool Init()
        {
            NumChannels = 0;

            if (DataFolder == null)
            {
                return false;
            }

            string chAMrInfoFile = DataFolder + InfoAFile;
            string chBMrInfoFile = DataFolder + InfoBFile;
            string setupFile = DataFolder + SetupFile;

            if (!File.Exists(chAMrInfoFile))
            {
                return false;
            }

            // The setup file supplies a name only when none was set beforehand.
            if (File.Exists(setupFile) && RecordingName == null)
            {
                byte[] bytes = File.ReadAllBytes(setupFile);

                // The file needs more than 59 bytes; the name is read as single-byte characters
                // from offset 19 up to a zero byte or offset 59, so it has at most 40 characters.
                if (bytes.Length > 59)
                {
                    int i = 19;
                    string name = "";

                    while ((bytes[i] != 0x00) && (i < 59))
                    {
                        name += ((char)bytes[i]).ToString();
                        i++;
                    }

                    // A zero byte at offset 19 gives an empty name, which leaves RecordingName
                    // null.
                    if (name.Length > 0)
                    {
                        RecordingName = name;
                    }
                }
            }

            NumChannels = File.Exists(chBMrInfoFile) ? 2 : 1;

            DataFilesChannelA = new List<string>();
            ChannelAInfo = new RFM_MR_INFO();

            ChannelBInfo = NumChannels == 2 ? new RFM_MR_INFO() : null;

            if (NumChannels == 2)
            {
                DataFilesChannelB = new List<string>();
            }

            int startPos = 0;

            byte[] bytesA = File.ReadAllBytes(chAMrInfoFile);
            byte[] bytesB = NumChannels == 2 ? File.ReadAllBytes(chBMrInfoFile) : null;

            ChannelAInfo.LoadFromBytes(bytesA, ref startPos);

            SamplesACount = 0;
            SamplesBCount = 0;

            DataFilesChannelANumSamples = new List<int>();

            for (uint i = 0; i < ChannelAInfo.actRcFileNum; i++)
            {
                DataFilesChannelA.Add(ChannelAInfo.rcFile[i].fn);

                FileInfo finfo = new FileInfo(DataFolder + (ChannelAInfo.rcFile[i].fn));

                // Only the first data file sets beginTime: month, day and time come from its name,
                // and the year comes from startupTime.
                if (i == 0)
                {
                    // If the name splits on '-' into fields such as x, y, 2019, 03, 07, 142530,
                    // then field 3 gives month 3, field 4 gives day 7, and the first six digits of
                    // field 5 give 14:25:30. Too few fields or non-digits throw.
                    string[] strs = ChannelAInfo.rcFile[i].fn.Split('-');

                    ChannelAInfo.beginTime.time = new DateTime(ChannelAInfo.startupTime.time.Year, int.Parse(strs[3]), int.Parse(strs[4]), int.Parse(strs[5].Substring(0, 2)), int.Parse(strs[5].Substring(2, 2)), int.Parse(strs[5].Substring(4, 2)));
                }

                // Same capping as the FTP Init, but the size is the local file length.
                int numSamples = (int)finfo.Length / NumBytesPerFieldInDataFile;

                if (SamplesACount + numSamples > ChannelAInfo.lastDataIndex)
                {
                    numSamples -= (SamplesACount + numSamples) - (int)ChannelAInfo.lastDataIndex;
                }

                DataFilesChannelANumSamples.Add(numSamples);

                SamplesACount += numSamples;
            }

            startPos = 0;

            if (ChannelBInfo != null && bytesB != null)
            {
                ChannelBInfo.LoadFromBytes(bytesB, ref startPos);

                DataFilesChannelBNumSamples = new List<int>();

                for (uint i = 0; i < ChannelBInfo.actRcFileNum; i++)
                {
                    DataFilesChannelB.Add(ChannelBInfo.rcFile[i].fn);

                    FileInfo finfo = new FileInfo(DataFolder + (ChannelBInfo.rcFile[i].fn));

                    int numSamples = (int)finfo.Length / NumBytesPerFieldInDataFile;

                    if (SamplesBCount + numSamples > ChannelBInfo.lastDataIndex)
                    {
                        numSamples -= (SamplesBCount + numSamples) - (int)ChannelBInfo.lastDataIndex;
                    }

                    DataFilesChannelBNumSamples.Add(numSamples);

                    SamplesBCount += numSamples;
                }
            }

            return true;
        }

        /// <summary>
        /// Creates the parentSnapshot for the recording; for a partial snapshot only the selected data files are kept.
        /// </summary>
        /// <param name="parentSnapshot"></param>
        public bool PrepareSnapshot(out Snapshot parentSnapshot, int startFile, int numFiles)
        {
            // Stays null when false is returned, which happens when Init has not loaded channel A.
            parentSnapshot = null;

            if (ChannelAInfo == null || DataFilesChannelA == null)
            {
                return false;
            }

            // For a begin year before 2016, the full date and time are rebuilt from the name of
            // the file at startFile, and mrNum.secAvg.timeStamp gets the same year.
            if (ChannelAInfo.beginTime.time.Year < 2016)    /*Prism time configured wrong*/
            {
                string[] strs = DataFilesChannelA[startFile].Split('-');

                ChannelAInfo.beginTime.time = new DateTime(int.Parse(strs[2]), int.Parse(strs[3]), int.Parse(strs[4]), int.Parse(strs[5].Substring(0, 2)), int.Parse(strs[5].Substring(2, 2)), int.Parse(strs[5].Substring(4, 2)));
                ChannelAInfo.mrNum.secAvg.timeStamp.time = DateTimeExt.ChangeYear(ChannelAInfo.mrNum.secAvg.timeStamp.time, int.Parse(strs[2]));
            }

            string timestamp = " : " + ChannelAInfo.beginTime.time.ToLongDateString();

            // The title starts as RecordingName, or "MeterRecording" when it is unset, plus the
            // long date; the descriptive text fields stay empty.
            parentSnapshot = new Snapshot
            {
                New = true,
                IsReplay = false,
                ReplayIndex = 0,
                ReplayId = 0,
                Title = (RecordingName ?? "MeterRecording") + timestamp,
                SubTitle = "",
                CompanyName = "",
                CompanyInfo = "",
                ContactPerson = "",
                ContactInfo = "",
                TestDevice = "",
                Comments = "",
                TimeStamp = ChannelAInfo.beginTime.time
            };

            // Unlike CheckDataFiles, this takes numFiles entries starting at startFile, so
            // startFile + numFiles must not exceed the list counts or indexing throws.
            if (numFiles > 0)   //both channels always have an equal maximum number of samples
            {
                List<string> dataFilesList = new List<string>();
             
                //Channel A
                SamplesACount = 0;
                SamplesBCount = 0;

                for (int i = 0; i < numFiles; i++)
                {
                    dataFilesList.Add(DataFilesChannelA[startFile + i]);
                    SamplesACount += DataFilesChannelANumSamples[startFile + i];
                }

                DataFilesChannelA = dataFilesList;

                if (DataFilesChannelB != null)
                {
                    dataFilesList = new List<string>();
                    SamplesBCount = 0;

                    //Channel B
                    for (int i = 0; i < numFiles; i++)
                    {
                        dataFilesList.Add(DataFilesChannelB[startFile + i]);
                        SamplesBCount += DataFilesChannelBNumSamples[startFile + i];
                    }

                    DataFilesChannelB = dataFilesList;
                }
            }

            if (DataFilesChannelA.Count > 0)
            {
                // The title is rebuilt only for a non-empty list: a numFiles of -1 keeps a
                // date-only suffix, and any other value, 0 included, also appends the long time.
                timestamp = " : " + (numFiles == -1 ? parentSnapshot.TimeStamp.Value.ToLongDateString() : parentSnapshot.TimeStamp.Value.ToLongDateString() + " " + parentSnapshot.TimeStamp.Value.ToLongTimeString());

                if (numFiles > 0)   //partial snapshot
                {
                    parentSnapshot.Title = (RecordingName ?? "MeterRecording") + timestamp;
                }
                else
                {
                    parentSnapshot.Title = (RecordingName ?? "MeterRecording") + timestamp;
                }
            }

            parentSnapshot.HasScreen = false;

            return true;
        }

        /// <summary>
        /// Only applies to partial snapshots. Returns the number of samples to be loaded from channel A and B added together
        /// </summary>
        /// <returns></returns>
        public int GetNumSamplesToLoad()
        {
            // The sum reflects whichever of Init, CheckDataFiles or PrepareSnapshot ran last;
            // right after Init it covers the whole recording.
            return SamplesACount + SamplesBCount;
        }
    }
}
