/*
 * Moves a snapshot's setup through Setup.bin in the shared temp folder. Save writes the database
 * blob of the snapshot's single setup. Open reads the bytes back, validates them by building a
 * SelmetraSetup, and adds a new Setup entity to the parent snapshot. Open deletes the file whether
 * or not the contents are valid.
 */
using System;
using System.IO;

using Selmetra.TORRAFEN.DatabaseControl;
using Selmetra.TORRAFEN.SubsystemControl.Defines;
using Selmetra.TORRAFEN.SubsystemControl.Interfaces;
using Selmetra.TORRAFEN.SubsystemControl.Classes;
using Selmetra.TORRAFEN.BuildingBlocks.FileHandling;
using Selmetra.TORRAFEN.BuildingBlocks.Logging;

namespace Selmetra.TORRAFEN.StorageControl.Classes
{
    public class SetupFile
    {
        private static ILogger log = Logger.GetLogger(2);

        #region File handling

        //
        // [Open]
        //
        public static bool Open(Snapshot parentSnapshot, Snapshot[] nestedSnapshots)
        {
            bool result = true;

            String fileName = LocationID.CommonFolderTemp + "Setup.bin";

            if (!File.Exists(fileName))
                return false;

            // Read information from file...
            byte[] blob = File.ReadAllBytes(fileName);

            // Validate setup blob...
            if (blob != null && blob.Length > 0)
            {
                // Any exception below, from parsing the blob or from adding the entity, turns into
                // a logged warning and a false result rather than propagating.
                bool valid = true;
                try
                {
                    SelmetraSetup selmetraSetup = new SelmetraSetup(blob, null);
                    Setup setup = new Setup();
                    {
                        // These braces form a plain statement block, not an object initializer;
                        // the assignments run as ordinary statements.
                        setup.SnapshotId        = parentSnapshot.SnapshotId;
                        setup.Description       = selmetraSetup.Description;
                        setup.Number            = selmetraSetup.Number;
                        setup.TimeStamp         = selmetraSetup.TimeStamp;
                        setup.ContentType       = (Int64)selmetraSetup.Content;
                        setup.InstrumentType    = selmetraSetup.IntrumentType;
                        // The raw file bytes are stored as Data, not a re-encoded form.
                        setup.Data              = blob;
                    };

                    // Overrides the time stamp just copied from the setup, so the stored setup
                    // carries the parent snapshot's time.
                    setup.TimeStamp = parentSnapshot.TimeStamp;
                    parentSnapshot.Setups.Add(setup);
                }
                catch
                {
                    valid = false;
                }

                if (!valid)
                {
                    log.Warning("Invalid setup file");
                    result = false;
                }
            }
            
            // Runs on valid, invalid and empty files alike. An empty file skips validation, adds
            // no setup and still returns true.
            File.Delete(fileName);

            return result;
        }

        //
        // [Save]
        //
        public static void Save(Snapshot parentSnapshot, Snapshot[] nestedSnapshots)
        {
            // File.Create makes the file even when the setup count is wrong, so the warning path
            // leaves an empty Setup.bin. Open then accepts that file and returns true without
            // adding a setup.
            FileStream fileOut = File.Create(LocationID.CommonFolderTemp + "Setup.bin");

            // Data...
            if (parentSnapshot.Setups.Count == 1)
            {
                // SS release 2.20, each snapshot should ONLY contain one setup...
                foreach (Setup setup in parentSnapshot.Setups)
                {
                    // The blob written here is what Open later passes to SelmetraSetup(blob,
                    // null).
                    SelmetraSetup selmetraSetup = new SelmetraSetup(setup.Data, setup.Description);

                    byte[] blob = selmetraSetup.GetDatabaseBlob();

                    fileOut.Write(blob, 0, blob.Length);

                    // With the count already checked to be exactly 1, this loop only fetches that
                    // one setup.
                    break;
                }
            }
            else
            {
                log.Warning("Invalid number of setups");
            }

            fileOut.Close();
            fileOut.Dispose();
        }
        #endregion
    }
}
