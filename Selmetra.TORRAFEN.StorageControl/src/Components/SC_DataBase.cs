using Selmetra.TORRAFEN.Common.Messages;
using Selmetra.TORRAFEN.DatabaseControl;
using Selmetra.TORRAFEN.Logger;
using Selmetra.TORRAFEN.SubsystemControl;
using CommunityToolkit.Mvvm.Messaging;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;

namespace Selmetra.TORRAFEN.StorageControl.Components
{

    /// <summary>
    /// Database Control. Adds doctoring snapshot functions to Database Control.
    /// </summary>
    public class SC_DataBase : Database
    {
        readonly ILogger log = Log.ForContext<SC_DataBase>();

        /// <summary>
        /// Constructor, open or create database
        /// </summary>
        /// <param name="dbLocation">Path to database</param>
        public SC_DataBase(string dbLocation)
        {
            try
            {
                Open(dbLocation);
                // Other components fetch waveform samples by messaging, with no reference to this
                // object; the handler runs on whichever thread sends the request.
                WeakReferenceMessenger.Default.Register<ReadSamplesFromDatabaseReqMsg>(this, (r, msg) =>
                {
                    var samplebytes = ReadSamplesForWaveform(msg.WaveformId);
                    msg.Reply(samplebytes);
                });
            }
            catch (Exception ex)
            {
                log.Error(ex, "SC_DataBase dbLocation=" + dbLocation);
                throw;
            }
        }

        /// <summary>
        /// Check unsaved snapshot
        /// </summary>
        public bool CheckForUnsavedSnapshots()
        {
            // A snapshot counts as unsaved while New is true and Location is still null; saving
            // clears New and deleting sets Location.
            if (SelmetraDb.Snapshots.Any(s => s.New.Value && s.Location == default))
                return true;
            else
                return false;
        }

        /// <summary>
        /// Delete semi deleted snapshot (has "Deleted" as Location value, which is real delete) after close application
        /// </summary>
        public void DeleteSemiDeletedSnapshots()
        {
            // Second stage of deletion: snapshots that were marked with the "Deleted" location are
            // now removed along with their waveforms and setups.
            var tmpSnapshots = SelmetraDb.Snapshots.Where(s => s.Location == "Deleted").ToArray();
            DeleteSnapshots(tmpSnapshots, true);//true to make a real delete
            // Reload from the store so that cached snapshot objects match the rows after the
            // changes were written.
            SelmetraDb.Refresh(System.Data.Objects.RefreshMode.StoreWins, SelmetraDb.Snapshots);
        }

        /// <summary>
        /// Delete unsaved snapshot (actually any snapshot which has New=true and Location=null after application try to exit. )
        /// </summary>
        public void DeleteUnsavedSnapshots()
        {
            // First stage only: unsaved snapshots are marked "Deleted" rather than removed, so the
            // rows stay until DeleteSemiDeletedSnapshots runs.
            var tmpSnapshots = SelmetraDb.Snapshots.Where(s => s.New.Value && s.Location == default).ToArray();
            DeleteSnapshots(tmpSnapshots, false); //false to make a semi delete - change Location to "Deleted"
            SelmetraDb.Refresh(System.Data.Objects.RefreshMode.StoreWins, SelmetraDb.Snapshots);
        }

        /// <summary>
        /// For each ID this returns the snapshot with that ID and also every snapshot whose
        /// ReplayId equals it; entries marked "Deleted" are skipped. An ID that matches both ways
        /// adds more than one entry.
        /// </summary>
        public List<Snapshot> CreateSnapshotList(List<long> selectedSnapshotIDs)
        {
            List<Snapshot> returnList = new List<Snapshot>();
            foreach (long id in selectedSnapshotIDs)
            {
                foreach (Snapshot snap in SelmetraDb.Snapshots.Where(s => s.SnapshotId == id && s.Location == default))
                {
                    returnList.Add(snap);
                }
                foreach (Snapshot snap in SelmetraDb.Snapshots.Where(s => s.ReplayId == id && s.Location == default))
                {
                    returnList.Add(snap);
                }
            }

            return returnList;
        }

        /// <summary>
        /// Save unsaved (new) snapshots
        /// </summary>
        public void SaveUnsavedSnapshots()
        {
            var tmpSnapshots = SelmetraDb.Snapshots.Where(s => s.New.Value && s.Location == default).ToArray();
            SaveSnapshots(tmpSnapshots);
        }

        /// <summary>
        /// Save snapshots which were provided as array (helper function for SaveUnsavedSnapshots)
        /// </summary>
        /// <param name="listOfSnapshots">Snapshots which must be saved</param>
        public void SaveSnapshots(Snapshot[] listOfSnapshots)
        {
            log.Debug($"Calling {nameof(SelmetraDb)}.{nameof(SaveChanges)}() for save {listOfSnapshots.Length} snapshots, inside of {nameof(SaveSnapshots)}() fnc");
            foreach (Snapshot tmpS in listOfSnapshots)
            {
                // Only the flag changes here; nothing is written until the SaveChanges call below.
                tmpS.New = false;
            }
            SelmetraDb.SaveChanges();
        }

        /// <summary>
        /// Delete snapshots wich were provided as array
        /// </summary>
        /// <param name="listOfSnapshots">Snapshots to delete</param>
        /// <param name="useRealDelete">true= real deletion from database, false= only a semi deletion. Change Location to "Deleted")</param>
        public void DeleteSnapshots(Snapshot[] listOfSnapshots, bool useRealDelete = false)
        {
            log.Debug($"DeleteSnapshots starts - going delete {listOfSnapshots.Length} snapshots");
            Setup tmpSetup;

            int countSnaphots = 0;
            int countWaweforms = 0;
            int countSetups = 0;

            // countSnaphots goes up in both modes, so in semi delete mode it counts marked
            // snapshots rather than removed ones.
            foreach (Snapshot tmpS in listOfSnapshots)
            {
                if (useRealDelete == false)
                {
                    tmpS.Location = "Deleted";
                }
                else
                {
                    var tmpId = tmpS.SnapshotId;
                    log.Debug($"Deleting snapshot id {tmpS.SnapshotId}. Title {tmpS.Title}");
                    // Waveform and setup rows are removed in the same save as their snapshot, so
                    // no child row is left pointing at a missing snapshot.
                    foreach (Waveform tmpW in SelmetraDb.Waveforms.Where(s => s.SnapshotId == tmpId))
                    {
                        log.Debug($"Deleting waveform from snapshot");
                        SelmetraDb.DeleteObject(tmpW);
                        countWaweforms++;
                    }
                    // Only the first setup of a snapshot is removed; any further setups stay in
                    // the database.
                    if (SelmetraDb.Setups.Any(s => s.SnapshotId == tmpId))
                    {
                        tmpSetup = SelmetraDb.Setups.First(s => s.SnapshotId == tmpId);
                        log.Debug($"Deleting setup from snapshot");
                        SelmetraDb.DeleteObject(tmpSetup);
                        countSetups++;
                    }

                    SelmetraDb.DeleteObject(tmpS);
                    log.Debug($"Snapshot deleted");
                }
                countSnaphots++;
            }

            log.Debug($"All snapshots deleted, Save changes to database");
            log.Debug("All snapshots deleted, Changes in database saved");
            // All marks and deletes from the loop are written in one SaveChanges call.
            SelmetraDb.SaveChanges();

            log.Debug($"{countSnaphots} Snapshots deleted");
            log.Debug($"{countSetups} Setups deleted");
            log.Debug($"{countWaweforms} Waveforms deleted");
        }

        /// <summary>
        /// Add product name to snapshots which selected to export
        /// </summary>
        /// <param name="listOfSnapshots">Snapshots to export</param>
        /// <param name="title">Product name which give to user in database</param>
        /// <param name="subtitle"></param>
        /// <param name="companyname"></param>
        /// <param name="companyinfo"></param>
        /// <param name="contactperson"></param>
        /// <param name="contactinfo"></param>
        /// <param name="testdevice"></param>
        public void ApplyExtraInfo(Snapshot[] listOfSnapshots, string title, string subtitle, string companyname, string companyinfo, string contactperson, string contactinfo, string testdevice)
        {
            log.Debug($"ApplyExtraInfo starts - going apply to {listOfSnapshots.Length} snapshots");

            bool isChangedSomething = false;
            foreach (Snapshot tmpS in listOfSnapshots)
            {
                // Snapshots with a null IsReplay get no details. For a replay, only the entry with
                // ReplayIndex 0 gets them; other replay entries are skipped.
                if (tmpS.IsReplay.HasValue == true)
                {
                    if (tmpS.IsReplay.Value == true)
                        if (tmpS.ReplayIndex != 0)
                            continue;

                    isChangedSomething = true;
                    tmpS.Title = title;
                    tmpS.SubTitle = subtitle;
                    tmpS.CompanyName = companyname;
                    tmpS.CompanyInfo = companyinfo;
                    tmpS.ContactPerson = contactperson;
                    tmpS.ContactInfo = contactinfo;
                    tmpS.TestDevice = testdevice;
                    // Each snapshot is saved on its own, followed by a short pause; the final save
                    // below writes whatever is still pending.
                    SelmetraDb.SaveChanges();
                    System.Threading.Thread.Sleep(10); //Because of high speed, database stop working (it clear all name)
                }
            }

            if (isChangedSomething == true)
                SelmetraDb.SaveChanges();
        }

        /// <summary>
        /// Return all timestamps of all snapshots in database
        /// </summary>
        public IReadOnlyCollection<DateTime> GetAllSnapshotTimes()
        {
            // Newest first. Snapshots with a location set, such as "Deleted", and those without a
            // timestamp are left out.
            return SelmetraDb.Snapshots
                           .Where(_ => _.Location == null)
                           .Where(_ => _.TimeStamp.HasValue)
                           .Select(_ => _.TimeStamp.Value)
                           .OrderByDescending(_ => _)
                           .ToArray();
        }

        /// <summary>
        /// Get latest snapshot day from database or default value
        /// </summary>
        /// <returns></returns>
        public DateTime GetLatestSnapshotDayOrDefault()
        {
            var lastSnapshotDay = SelmetraDb.Snapshots
                .Where(_ => _.Location == null)
                .Where(_ => _.TimeStamp.HasValue)
                .Select(_ => _.TimeStamp.Value)
                .OrderByDescending(_ => _)
                .FirstOrDefault();

            // A default result means no timestamped live snapshot exists; the midnight date is
            // returned only when a real time was found.
            if (lastSnapshotDay != default)
                return lastSnapshotDay.Date;

            return default;
        }

        /// <summary>
        /// Read snapshots from database
        /// </summary>
        /// <param name="beginTimeStamp">Start time stamp of reading snapshots</param>
        /// <param name="endTimeStamp">End time stamp of reading snapshots</param>
        /// <returns>Array of found snapshots, zero length array if nothing found</returns>
        public SlimSnapshot[] GetSnapshots(DateTime beginTimeStamp, DateTime endTimeStamp)
        {
            // Both bounds are inclusive. The first ToArray runs the query, so the SlimSnapshot
            // wrapping happens in memory rather than in the database query.
            return SelmetraDb.Snapshots
                .Where(s => s.TimeStamp >= beginTimeStamp && s.TimeStamp <= endTimeStamp && s.Location == null)
                .ToArray()          //make IEnumerable<Snapshot>
                .Select(a =>        //make IEnumerable<SlimSnapshot>
                {
                    return new SlimSnapshot(a);
                })
                .ToArray();         //Make SlimSnapshot[]
        }
        /// <summary>
        /// Throws if no snapshot has this ID; unlike the list queries, a snapshot marked "Deleted"
        /// is still returned.
        /// </summary>
        public SlimSnapshot GetSnapshot(long snapshotId)
        {
            return new SlimSnapshot(SelmetraDb.Snapshots
                .Where(x => x.SnapshotId == snapshotId)
                .First());
        }
        public Snapshot GetFatSnapshot(long snapshotId)
        {
            return SelmetraDb.Snapshots
                .Where(x => x.SnapshotId == snapshotId)
                .First();
        }

        public SlimSnapshot[] GetReplaySnapshots(int replayId)
        {
            return SelmetraDb.Snapshots
                .Where(s => s.ReplayId.Value == replayId && s.Location == default)
                .ToArray()          //make IEnumerable<Snapshot>
                .Select(a =>        //make IEnumerable<SlimSnapshot>
                {
                    return new SlimSnapshot(a);
                })
                .ToArray();         //Make SlimSnapshot[]
        }
        public Setup GetSetup(long snapshotId)
        {
            // Throws when the snapshot is missing or marked deleted; a snapshot with no setup
            // returns null.
            var tmpSnapshot = SelmetraDb.Snapshots.First(x => x.SnapshotId == snapshotId && x.Location == default);
            if (tmpSnapshot.Setups.Count > 0)
                return tmpSnapshot.Setups.First();
            return default;
        }

        /// <summary>
        /// Get waveform from database
        /// </summary>
        /// <param name="snapshotId">SnapshotID of waveform required</param>
        /// <param name="traceId">TraceId of waveform required</param>
        /// <returns>Waveform with required ID, null if Waveform with required ID not found or exception appears</returns>
        public Waveform GetWaveform(long snapshotId, short traceId)
        {
            try
            {
                // A missing snapshot or trace throws inside the try, and the caller gets null
                // instead.
                return SelmetraDb.Snapshots.First(s => s.SnapshotId == snapshotId).Waveforms.First(s => traceId == (int?)s.TraceId);
            }
            catch (Exception ex) //In case if any error, return null
            {
                log.Warning(ex, "Unable to get waveform, an exception was thrown");
                return null;
            }
        }

        /// <summary>
        /// Get array of all recorded titles
        /// </summary>
        public string[] GetAllTitles()
        {
            // Each of these lists keeps one entry per snapshot, including null values, duplicates
            // and snapshots marked deleted.
            return SelmetraDb.Snapshots
                .Select(s => s.Title)
                .ToArray();
        }

        /// <summary>
        /// Get array of all recorded product names
        /// </summary>
        public string[] GetAllSubTitles()
        {
            return SelmetraDb.Snapshots
                .Select(s => s.SubTitle)
                .ToArray();
        }

        public string[] GetAllCompanyNames()
        {
            return SelmetraDb.Snapshots
                .Select(s => s.CompanyName)
                .ToArray();
        }
        public string[] GetAllCompanyInfo()
        {
            return SelmetraDb.Snapshots
                .Select(s => s.CompanyInfo)
                .ToArray();
        }
        public string[] GetAllContactPersons()
        {
            return SelmetraDb.Snapshots
                .Select(s => s.ContactPerson)
                .ToArray();
        }
        public string[] GetAllContactInfo()
        {
            return SelmetraDb.Snapshots
                .Select(s => s.ContactInfo)
                .ToArray();
        }
        public string[] GetAllTestDevices()
        {
            return SelmetraDb.Snapshots
                .Select(s => s.TestDevice)
                .ToArray();
        }
        public string[] GetAllComments()
        {
            return SelmetraDb.Snapshots
                .Select(s => s.Comments)
                .ToArray();
        }

        /// <summary>
        /// Store Y at position 0
        /// </summary>
        /// <param name="waveformId"></param>
        /// <param name="yAt0"></param>
        public void StoreWaveformYat0(long waveformId, double yAt0)
        {
            // First throws when no row matches, so the null check never skips the update.
            Waveform f = SelmetraDb.Waveforms.First(i => i.WaveformId == waveformId);
            if (f != null)
            {
                f.Yat0 = yAt0;
                SelmetraDb.SaveChanges();
            }
        }


        /// <summary>
        /// Add waveform into Database
        /// </summary>
        /// <param name="waveform">Waveform which must be added</param>
        /// <param name="save"></param>
        public void AddWaveform(Waveform waveform, bool save = true)
        {
            log.Debug($"{nameof(AddWaveform)}, id={waveform.WaveformId}, snapshotId={waveform.SnapshotId}, snapshot={waveform.Snapshot}, save={save}");
            // When save is false the waveform stays pending until a later SaveChanges call, which
            // lets many adds share one write.
            SelmetraDb.Waveforms.AddObject(waveform);
            if (save)
            {
                try
                {
                    SelmetraDb.SaveChanges();     //Don't forget to call saving changes
                }
                catch (Exception ex)
                {
                    // A failed save is logged, the waveform is removed from the context and the
                    // exception is passed on to the caller.
                    log.Error("Error save database after waveform add. ex:" + ex.Message);
                    SelmetraDb.Waveforms.Detach(waveform);
                    throw;
                }
            }
        }
        /// <summary>
        /// Add Setup into Database
        /// </summary>
        /// <param name="setup">Setup which must be added</param>
        /// <param name="save"></param>
        /// <exception cref="Exception">Exception appear in case if some error occured</exception>
        public void AddSetup(Setup setup, bool save = true)
        {
            log.Debug($"{nameof(AddSetup)}");
            SelmetraDb.Setups.AddObject(setup);
            if (save)
            {
                SelmetraDb.SaveChanges(); //Don't forget to call saving changes
            }
        }

        /// <summary>
        /// Add Snapshot into Database
        /// </summary>
        /// <exception cref="Exception">Exception appear in case if some error occured</exception>
        public void AddSnapshot(Snapshot snapshot, bool save = false)
        {
            log.Debug($"{nameof(AddSnapshot)}");
            SelmetraDb.Snapshots.AddObject(snapshot);
            if (save)
            {
                SelmetraDb.SaveChanges(); //Don't forget to call saving changes
            }
        }

        public void DeleteSnapshot(SlimSnapshot snapshot)
        {
            log.Debug($"{nameof(DeleteSnapshot)}");
            // Removal goes through SlimSnapshot; this method does not call SaveChanges itself.
            snapshot.DeleteFromDatabase(SelmetraDb.Snapshots);
        }

        /// <summary>
        /// Save all changes into database
        /// </summary>
        public void SaveChanges()
        {
            log.Debug($"Calling {nameof(SelmetraDb)}.{nameof(SaveChanges)}() from {nameof(SaveChanges)}()");
            SelmetraDb.SaveChanges();     //Don't forget to call saving changes
        }

        public byte[] ReadSamplesForWaveform(long waveformId)
        {
            // Reads the sample bytes over a separate SQLite connection outside the Entity
            // Framework context, so changes still pending in the context are not seen. It returns
            // null when no row matches.
            using (var connection = sqLiteDb.OpenConnection())
            using (var command = new SQLiteCommand("SELECT Samples FROM Waveform WHERE WaveformId=@waveformId", connection))
            {
                command.Parameters.AddWithValue("@waveformId", waveformId);
                return command.ExecuteScalar() as byte[];
            }
        }
    }
}
