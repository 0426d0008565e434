/*
 * Keeps snapshots in one in-memory entity collection and answers every query by LINQ over it.
 * AddSnapshot gives each snapshot an ID from a counter, and setups and waveforms are attached to
 * snapshots found by that ID. Replay children are linked to a parent through ReplayId, which
 * CreateSnapshotList and GetReplaySnapshots use to gather them. Lookups built on First throw when
 * nothing matches; GetWaveform is the one that catches this and returns null.
 */
using System;
using System.Data;
using System.Linq;
using System.Collections.Generic;

using Selmetra.TORRAFEN.DatabaseControl;
using Selmetra.TORRAFEN.SubsystemControl.Defines;
using Selmetra.TORRAFEN.BuildingBlocks.Logging;

namespace Selmetra.TORRAFEN.StorageControl.Components
{
    public class SC_DataRepository
    {
        /// <summary>
        /// This single collection is the only store; every method reads or changes it.
        /// </summary>
        private System.Data.Objects.DataClasses.EntityCollection<Snapshot> collectionOfSnapshots = new System.Data.Objects.DataClasses.EntityCollection<Snapshot>();
        private static ILogger log = BuildingBlocks.Logging.Logger.GetLogger(2);

        // snapshotCount is only used to assign unique snapshot ID's...
        private long snapshotCount = 0;

        //
        // [CheckForUnsavedSnapshots]
        //
        public bool CheckForUnsavedSnapshots()
        {
            // New is nullable and .Value is read for each snapshot, so every snapshot needs the
            // flag set before this is called.
            if (collectionOfSnapshots.Any(s => s.New.Value))
                return true;
            
            return false;
        }

        //
        // [DeleteUSnavedSnapshots]
        //
        public void DeleteUnsavedSnapshots()
        {
            // ToArray takes a copy first, so the removals do not change the collection while the
            // Where query is still enumerating it.
            Snapshot[] snapshots = collectionOfSnapshots.Where(s => s.New.Value).ToArray();
            DeleteSnapshots(snapshots);
        }

        //
        // [SaveUSnavedSnapshots]
        //
        public void SaveUnsavedSnapshots()
        {
        }
        
        //
        // [CreateSnapshotList]
        //
        public List<Snapshot> CreateSnapshotList(List<Int64> selectedSnapshotIDs)
        {
            List<Snapshot> listOfSnapshots = new List<Snapshot>();

            // For each ID, the matching snapshot comes first, followed by its replay children in
            // collection order. For example, ID 1 with children 2 and 3 gives [1, 2, 3]. A
            // repeated ID adds its entries again, and an unknown ID adds nothing.
            foreach (Int64 id in selectedSnapshotIDs)
            {
                foreach (Snapshot s in collectionOfSnapshots.Where(s => s.SnapshotId == id))
                {
                    // Add Snapshot to list...
                    listOfSnapshots.Add(s);
                }

                foreach (Snapshot s in collectionOfSnapshots.Where(s => s.ReplayId == id))
                {
                    // Sub-Snapshot found...
                    // Add subsSnapshot to list...
                    listOfSnapshots.Add(s);
                }          
            }

            return listOfSnapshots;
        }

        //
        // [DeleteSnapshots]
        //
        public void DeleteSnapshots(Snapshot[] listOfSnapshots)
        {
            // Removing a snapshot does not remove its replay children, because ReplayId links are
            // not followed here.
            foreach (Snapshot snapShot in listOfSnapshots)
            {
                collectionOfSnapshots.Remove(snapShot);
            }
        }

        //
        // [ApplyExtraInfo]
        //
        public void ApplyExtraInfo(Snapshot[] listOfSnapshots, string title, string subtitle,
            string companyname, string companyinfo, string contactperson, string contactinfo, string testdevice)
        {
        }

        #region GetSnapshot
        //
        // [GetAllSnapshots]
        //
        public Snapshot[] GetAllSnapshots()
        {
            return collectionOfSnapshots.ToArray();
        }

        //
        // [GetSnapshots]
        //
        public Snapshot[] GetSnapshots(DateTime timeStamp)
        {
            // The match is exact equality on the nullable time stamp, so snapshots with a null
            // TimeStamp never match.
            return collectionOfSnapshots.Where(x => x.TimeStamp == timeStamp).ToArray();
        }

        //
        // [GetSnapshots]
        //
        public Snapshot[] GetSnapshots(DateTime beginTimeStamp, DateTime endTimeStamp)
        {
            // Both ends of the range are inclusive, and null time stamps are excluded.
            return collectionOfSnapshots.Where(x => x.TimeStamp >= beginTimeStamp && x.TimeStamp <= endTimeStamp).ToArray();
        }

        //
        // [GetSnapshot]
        //
        public Snapshot GetSnapshot(Int32 snapshotId)
        {   
            // First throws InvalidOperationException when no ID matches.
            return collectionOfSnapshots.First(x => x.SnapshotId == snapshotId);
        }
        
        //
        // [GetReplaySnapshots]
        //
        public Snapshot[] GetReplaySnapshots(Int32 replayId)
        {
            // Like CreateSnapshotList, this compares ReplayId as a nullable, so snapshots without
            // a replay parent never match.
            return collectionOfSnapshots.Where(s => s.ReplayId == replayId).ToArray();
        }

        #endregion

        #region GetSetup
        //
        // [getSetup]
        //
        public Setup GetSetup(Int64 snapshotId)
        {   
            // Throws if the snapshot is missing or has no setups; otherwise returns only the first
            // setup.
            return collectionOfSnapshots.First(x => x.SnapshotId == snapshotId).Setups.First();
        }
        #endregion

        #region GetWaveform
        //
        // [GetWaveform]
        //
        public Waveform GetWaveform(Int64 snapshotId, Int16 traceId)
        {
            try
            {
                // An exception from either lookup is caught here, so a missing snapshot or trace
                // gives a logged warning and null.
                return collectionOfSnapshots.First(s => s.SnapshotId == snapshotId).Waveforms.First(s => s.TraceId == traceId);
            }
            catch (Exception exception)
            {
                log.Warning("Unable to get waveform, an exception was thrown", exception);
                return null;
            }
        }
        #endregion

        #region GetAllInfo
        //
        // [GetAllTitles]
        //
        public String[] GetAllTitles()
        {
            // Each of these GetAll methods returns one field from every snapshot in collection
            // order, keeping nulls, so the array length equals the snapshot count.
            return collectionOfSnapshots.Select(s => s.Title).ToArray();
        }

        //
        // [GetAllSubTitles]
        //
        public String[] GetAllSubTitles()
        {
            return collectionOfSnapshots.Select(s => s.SubTitle).ToArray();
        }

        //
        // [GetAllCompanyNames]
        //
        public String[] GetAllCompanyNames()
        {
            return collectionOfSnapshots.Select(s => s.CompanyName).ToArray();
        }

        //
        // [GetAllCompanyInfo]
        //
        public String[] GetAllCompanyInfo()
        {
            return collectionOfSnapshots.Select(s => s.CompanyInfo).ToArray();
        }

        //
        // [GetAllContactPersons]
        //
        public String[] GetAllContactPersons()
        {
            return collectionOfSnapshots.Select(s => s.ContactPerson).ToArray();
        }

        //
        // [GetAllContactInfo]
        //
        public String[] GetAllContactInfo()
        {
            return collectionOfSnapshots.Select(s => s.ContactInfo).ToArray();
        }
        
        //
        // [GetAllTestDevices]
        //
        public String[] GetAllTestDevices()
        {
            return collectionOfSnapshots.Select(s => s.TestDevice).ToArray();
        }

        //
        // [GetAllComments]
        //
        public String[] GetAllComments()
        {
            return collectionOfSnapshots.Select(s => s.Comments).ToArray();
        }
        #endregion

        #region StorageHandling
        //
        // [StoreWaveformYat0]
        //
        public void StoreWaveformYat0(Int64 waveformId, double yAt0)
        {
            foreach (Snapshot snapShot in collectionOfSnapshots)
            {
                // Searches every snapshot's waveforms and stops at the first match; an unknown ID
                // changes nothing.
                Waveform waveForm = snapShot.Waveforms.FirstOrDefault(i => i.WaveformId == waveformId);
                if (waveForm != null)
                {
                    waveForm.Yat0 = yAt0;
                    break;
                }
            }
        }

        //
        // [AddWaveform]
        //
        public void AddWaveform(Waveform waveform)
        {
            // The Int64 ID is cast to Int32 for GetSnapshot, which throws when no snapshot
            // matches.
            Snapshot snapShot = GetSnapshot((Int32)waveform.SnapshotId);

            if (snapShot != null)
            {
                snapShot.Waveforms.Add(waveform);
            }
        }

        //
        // [AddSetup]
        //
        public void AddSetup(Setup setup)
        {
            Snapshot snapShot = GetSnapshot((Int32)setup.SnapshotId);

            if (snapShot != null)
            {
                snapShot.Setups.Add(setup);
            }
        }

        //
        // [AddSnapshot]
        //
        public void AddSnapshot(Snapshot snapshot)
        {
            // The pre-increment makes the first ID 1. The counter never goes down, so IDs are not
            // reused after a deletion.
            snapshot.SnapshotId = ++snapshotCount;
            collectionOfSnapshots.Add(snapshot);
        }

        //
        // [DeleteSnapshot]
        //
        public void DeleteSnapshot(Snapshot snapshot)
        {
            collectionOfSnapshots.Remove(snapshot);
        }
         
        //
        // [SaveChanges]
        //
        public void SaveChanges()
        {
        }

        #endregion
    }
}
