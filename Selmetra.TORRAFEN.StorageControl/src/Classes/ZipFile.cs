/*
 * Extracts a snapshot archive into the shared temp folder, and packs the temp folder's screen,
 * waveform, setup and info files into an archive. Open extracts the entries for other code to pick
 * up from the temp folder and returns a new, non-replay parent snapshot. Save expects Screen.bmp,
 * Waveform.csv, Setup.bin and Info.xml, plus one ScreenN.bmp and one WaveformN.csv per nested
 * snapshot, to be in place, and deletes them once the archive is written.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Selmetra.TORRAFEN.SubsystemControl.Defines;
using Ionic.Zip;
using Selmetra.TORRAFEN.DatabaseControl;

namespace Selmetra.TORRAFEN.StorageControl.Classes
{
    public class ZipFile
    {
        /// <summary>
        /// Returns true or throws; the snapshot gets no time stamp or screen here.
        /// </summary>
        public static bool Open(string zipFile, out Snapshot parentSnapshot)
        {
            Ionic.Zip.ZipFile zip = Ionic.Zip.ZipFile.Read(zipFile);
            string tempRoot = Path.GetFullPath(LocationID.CommonFolderTemp);
            // The trailing separator stops a sibling folder such as "Temp2" from passing the
            // prefix test for "Temp".
            if (!tempRoot.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                tempRoot += Path.DirectorySeparatorChar;
            }
            foreach (ZipEntry entry in zip)
            {
                string target = Path.GetFullPath(Path.Combine(tempRoot, entry.FileName));
                // An entry whose resolved path falls outside the temp root, such as a name
                // containing "..\", is skipped and not extracted.
                if (!target.StartsWith(tempRoot, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                entry.Extract(LocationID.CommonFolderTemp, ExtractExistingFileAction.OverwriteSilently);
            }
            parentSnapshot = new Snapshot();
            // force new info file
            parentSnapshot.New = true;
            parentSnapshot.IsReplay = false;
            parentSnapshot.ReplayIndex = 0;
            parentSnapshot.ReplayId = 0;
            zip.Dispose();
            return true;
        }

        /// <summary>
        /// Creates a ZIP file with name FilePath
        /// If FilePath is null or empty, the filename is built from the timestamp
        /// </summary>
        public static void Save(string filePath, Snapshot parentSnapshot, Snapshot[] nestedSnapshots)
        {
            // Only a null path marks the snapshots as no longer new at the end. An empty string
            // also builds a name from the time stamp but leaves New unchanged.
            bool getFileName = filePath == null;
            if (filePath == null || filePath == string.Empty)
            {
                string filename;
                DateTime dateTime;
                string time_year, time_month, time_day, time_hour, time_min, time_sec;
                dateTime = parentSnapshot.TimeStamp.Value;
                time_year = dateTime.Year.ToString();
                dateTime = parentSnapshot.TimeStamp.Value;
                time_month = dateTime.Month.ToString();
                dateTime = parentSnapshot.TimeStamp.Value;
                time_day = dateTime.Day.ToString();
                dateTime = parentSnapshot.TimeStamp.Value;
                time_hour = dateTime.Hour.ToString();
                dateTime = parentSnapshot.TimeStamp.Value;
                time_min = dateTime.Minute.ToString();
                dateTime = parentSnapshot.TimeStamp.Value;
                time_sec = dateTime.Second.ToString();

                // The parts are not zero-padded, so month 3, day 5, hour 9, minute 7 and second 2
                // give "-3-5-9-7-2" after the year.
                filename = time_year + "-" + time_month + "-" + time_day + "-" + time_hour + "-" + time_min + "-" + time_sec;
                filePath = LocationID.CommonFolderDatabase + filename + ".torrafen";
            }

            // Deleting first makes the archive start empty instead of adding to an existing one.
            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }

            Ionic.Zip.ZipFile zip = new Ionic.Zip.ZipFile(filePath);
            // Each file is placed at the archive root.
            zip.AddFile(LocationID.CommonFolderTemp + "Screen.bmp", @"\");
            zip.AddFile(LocationID.CommonFolderTemp + "Waveform.csv", @"\");
            zip.AddFile(LocationID.CommonFolderTemp + "Setup.bin", @"\");
            zip.AddFile(LocationID.CommonFolderTemp + "Info.xml", @"\");
            if (nestedSnapshots != null)
            {
                foreach (Snapshot nestedSnapshot in nestedSnapshots)
                {
                    string nestedFileName = String.Format("Screen{0}.bmp", nestedSnapshot.ReplayIndex);
                    zip.AddFile(LocationID.CommonFolderTemp + nestedFileName, @"\");
                    nestedFileName = String.Format("Waveform{0}.csv", nestedSnapshot.ReplayIndex);
                    zip.AddFile(LocationID.CommonFolderTemp + nestedFileName, @"\");
                }
            }
            zip.Save();
            zip.Dispose();
            // The temp files are removed only after zip.Save returns, so a save that throws leaves
            // them in place.
            File.Delete(LocationID.CommonFolderTemp + "Screen.bmp");
            File.Delete(LocationID.CommonFolderTemp + "Waveform.csv");
            File.Delete(LocationID.CommonFolderTemp + "Setup.bin");
            File.Delete(LocationID.CommonFolderTemp + "Info.xml");
            if (nestedSnapshots != null)
            {
                foreach (Snapshot nestedSnapshot in nestedSnapshots)
                {
                    string nestedFileName = String.Format("Screen{0}.bmp", nestedSnapshot.ReplayIndex);
                    File.Delete(LocationID.CommonFolderTemp + nestedFileName);
                    nestedFileName = String.Format("Waveform{0}.csv", nestedSnapshot.ReplayIndex);
                    File.Delete(LocationID.CommonFolderTemp + nestedFileName);
                    if (getFileName == true)
                    {
                        nestedSnapshot.New = false;
                    }
                }
            }

            if (getFileName == true)
            {
                parentSnapshot.New = false;
            }
        }
    }
}
