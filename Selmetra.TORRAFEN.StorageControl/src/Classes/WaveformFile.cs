/*
 * Moves waveform data between snapshots and CSV files. Save writes the parent to Waveform.csv and
 * each nested snapshot to Waveform{ReplayIndex}.csv in the shared temp folder. Open reads those
 * same names back into the given snapshots and deletes each file after reading it. SaveToFile
 * writes the same content to a caller-chosen file name plus one "-{ReplayIndex}.csv" file per
 * nested snapshot.
 */
using System;
using System.Text;
using System.IO;

using Selmetra.TORRAFEN.DatabaseControl;
using Selmetra.TORRAFEN.SubsystemControl.Defines;
using Selmetra.TORRAFEN.SubsystemControl.Classes;
using Selmetra.TORRAFEN.BuildingBlocks.FileHandling;
using Selmetra.TORRAFEN.BuildingBlocks.Logging;

namespace Selmetra.TORRAFEN.StorageControl.Classes
{
    public class WaveformFile
    {
        private static ILogger log = Logger.GetLogger(2);

        #region File handling

        //
        // [Open]
        //
        public static bool Open(Snapshot parentSnapshot, Snapshot[] nestedSnapshots)
        {
            bool result = true;

            // Data...
            String fileName = LocationID.CommonFolderTemp + "Waveform.csv";

            if (!File.Exists(fileName))
                return false;

            // Read data stream from CSV file...
            using (FileStream fileIn = File.Open(fileName, FileMode.Open, FileAccess.Read))
            {
                // A parse failure only sets result to false; reading continues with the nested
                // files.
                if (!CsvToWaveform.LoadSnapshotFromStream(fileIn, parentSnapshot))
                    result = false;
            }

            File.Delete(fileName);

            if (nestedSnapshots != null)
            {
                Int32 count = nestedSnapshots.Length;
                // i steps through nestedSnapshots while the loop index runs from the first
                // element's ReplayIndex to the last element's, inclusive. For example, indices 2,
                // 3, 4 read Waveform2.csv to Waveform4.csv into elements 0 to 2. This pairing
                // relies on the indices being ascending and contiguous. A non-null array must have
                // at least one element, because both loop bounds read it.
                Int32 i = 0;

                // The first waveform in the nestedSnapshot collection is always "Waveform1.csv" (not "Waveform0.csv")
                for (int wfCount = (Int32)nestedSnapshots[0].ReplayIndex; wfCount <= nestedSnapshots[count - 1].ReplayIndex; wfCount++)
                {
                    String writeFileName = String.Format("Waveform{0}.csv", wfCount);
                    fileName = LocationID.CommonFolderTemp + writeFileName;

                    // Unlike the parent file, numbered files are not checked for existence first;
                    // File.Open throws FileNotFoundException if one is missing.
                    using (FileStream fileIn = File.Open(fileName, FileMode.Open, FileAccess.Read))
                    {
                        if (!CsvToWaveform.LoadSnapshotFromStream(fileIn, nestedSnapshots[i++]))
                        {
                            log.Warning("Invalid waveform file: " + writeFileName);
                            result = false;
                        }
                    }

                    // Each numbered file is deleted after it is read, even when parsing failed.
                    File.Delete(fileName);
                }
            }
            return result;
        }

        //
        // [SaveToFile]
        //
        public static void SaveToFile(String filename, Snapshot parentSnapshot, Snapshot[] nestedSnapshots)
        {
            // Determine path without extension
            string path = filename.Remove(filename.Length - 4, 4);

            // The path computed above drops the last four characters, so "run.csv" becomes "run"
            // and a nested snapshot with ReplayIndex 3 goes to "run-3.csv".
            FileStream fileOut;
            try
            {
                // Create the FILE.csv file
                fileOut = File.Create(filename);
            }
            catch (Exception ex)
            {
                // If the main file cannot be created, the method logs and returns, and no nested
                // file is written.
                log.Error(ex.Message);
                return;
            }

            // Write the first FILExx.csv file with the before (=FILE) and after (=FILExx) data
            WaveformToCsv.SaveSnaphostToStream(fileOut, parentSnapshot, ',');

            string csvText = "";
            if (csvText != null)
            {
                byte[] buf = System.Text.Encoding.ASCII.GetBytes(csvText);
                fileOut.Write(buf, 0, buf.Length);
            }

            fileOut.Close();
            fileOut.Dispose();

            // Now export all snapshots with replay data as FILExx.csv
            if (nestedSnapshots != null)
            {
                foreach ( Snapshot snap in nestedSnapshots )
                {
                // These names use "{path}-{index}.csv", not the "Waveform{index}.csv" names that
                // Open looks for.
                fileOut = File.Create(string.Format("{0}-{1}.csv", path, snap.ReplayIndex));

                // Write the first line with information about the session       
                csvText = WaveformToCsv.Convert(snap, ',', -1, 0);
                
                if (csvText != null)
                {
                    // Encoding.ASCII replaces characters outside ASCII with '?'.
                    byte[] buf = System.Text.Encoding.ASCII.GetBytes(csvText);
                    fileOut.Write(buf, 0, buf.Length);
                }

                fileOut.Close();
                fileOut.Dispose();
                }
            }
        }

        //
        // [Save]
        //
        public static void Save(Snapshot parentSnapshot, Snapshot[] nestedSnapshots)
        {
            FileStream fileOut;
            // The parent is written with SaveSnaphostToStream and nested snapshots with Convert;
            // the file names match what Open reads.
            fileOut = File.Create(LocationID.CommonFolderTemp + "Waveform.csv");

            // Store the waveform... is exported to a CSV file
            WaveformToCsv.SaveSnaphostToStream(fileOut, parentSnapshot, ',');

            fileOut.Close();
            fileOut.Dispose();

            // Check for capture sequence & store...
            if (nestedSnapshots != null)
            {
                foreach (Snapshot snap in nestedSnapshots)
                {
                    // Naming files by ReplayIndex lets Open find them by walking the index range
                    // taken from the first and last nested snapshot.
                    fileOut = File.Create(LocationID.CommonFolderTemp + String.Format("Waveform{0}.csv", snap.ReplayIndex));

                    // Store the waveform... is exported to a CSV file
                    // Use tooltip converstion since the options are to state range and time
                    string csvText = WaveformToCsv.Convert(snap, ',', -1, 0);

                    // When Convert returns null, the file stays empty, and Open still passes it to
                    // LoadSnapshotFromStream.
                    if (csvText != null)
                    {
                        byte[] buf = System.Text.Encoding.ASCII.GetBytes(csvText);
                        fileOut.Write(buf, 0, buf.Length);
                    }

                    fileOut.Close();
                    fileOut.Dispose();
                }
            }
        }
        #endregion
    }
}
