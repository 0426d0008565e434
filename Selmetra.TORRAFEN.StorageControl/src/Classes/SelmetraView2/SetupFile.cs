/*
 * Moves a snapshot's setup between a Setup.bin file in a directory and the database model. `Load`
 * parses the file with `SelmetraSetup`, adds a database `Setup` record that keeps the raw bytes,
 * and then deletes the file. `Save` writes the database blob of the snapshot's one setup.
 */
namespace Selmetra.TORRAFEN.StorageControl.Classes.SelmetraView2
{
    using Selmetra.TORRAFEN.DatabaseControl;
    using Selmetra.TORRAFEN.Logger;
    using Selmetra.TORRAFEN.SubsystemControl.Classes;
    using System.IO;

    using DatabaseSetup = DatabaseControl.Setup;

    public class SetupFile
    {
        private const string FileName = "Setup.bin";
        private static readonly ILogger log = Selmetra.TORRAFEN.Logger.Log.ForContext<SetupFile>();

        /// <summary>
        /// Returns false if the file is missing (nothing is deleted) or cannot be parsed. An empty
        /// file adds no setup but still returns true. In both the parsed and the invalid case the
        /// file is deleted afterwards, so it is consumed once.
        /// </summary>
        public static bool Load(Snapshot snapshot, string directory)
        {
            bool result = true;

            string path = Path.Combine(directory, FileName);
            if (!File.Exists(path))
            {
                return false;
            }

            var blob = File.ReadAllBytes(path);
            if (blob.Length != 0)
            {
                bool ok = true;

                try
                {
                    var setup = new SelmetraSetup(blob, null);
                    var dbSetup = new DatabaseSetup
                    {
                        SnapshotId = snapshot.SnapshotId,
                        Description = setup.Description,
                        Number = setup.Number,
                        TimeStamp = setup.TimeStamp,
                        ContentType = (long)setup.Content,
                        InstrumentType = setup.InstrumentType,
                        Data = blob
                    };
                    // Replaces the timestamp parsed from the setup with the snapshot's own
                    // timestamp.
                    dbSetup.TimeStamp = snapshot.TimeStamp;
                    snapshot.Setups.Add(dbSetup);
                }
                catch
                {
                    ok = false;
                }

                if (!ok)
                {
                    log.Warning("Invalid setup file");
                    result = false;
                }
            }

            File.Delete(path);

            return result;
        }

        /// <summary>
        /// `File.Create` truncates or creates the file first. When the snapshot does not have
        /// exactly one setup, an empty Setup.bin is left behind along with the warning.
        /// </summary>
        public static void Save(DatabaseControl.SlimSnapshot snapshot, string directory)
        {
            using (var stream = File.Create(Path.Combine(directory, FileName)))
            {
                if (snapshot.Setups.Count == 1)
                {
                    foreach (var setup in snapshot.Setups)
                    {
                        // The stored data is passed through `SelmetraSetup` together with its
                        // description before writing, rather than copied as is.
                        var data = new SelmetraSetup(setup.Data, setup.Description).GetDatabaseBlob();
                        stream.Write(data, 0, data.Length);
                    }

                    return;
                }

                log.Warning("Invalid number of setups");
            }
        }
    }
}
