/*
 * Wraps an entity Snapshot and forwards every property read and write straight to it, so changes
 * made through the wrapper land on the entity itself. On top of that it loads the snapshot's
 * waveforms lazily as SlimWaveform objects, using the context taken from SimpleIoc. The waveforms
 * are loaded once, on first read, and then cached; HasWaveforms triggers that same load.
 * DetachSamples clears sample data on the snapshot and on any waveforms already loaded.
 * DeleteFromDatabase only marks the wrapped entity for deletion in the given set; the row goes
 * away when that context saves its changes.
 */
using System.Collections.Generic;
using System.Data.Objects;
using System.Data.Objects.DataClasses;
using Selmetra.TORRAFEN.Common;
using Selmetra.TORRAFEN.Logger;
using GalaSoft.MvvmLight.Ioc;

namespace Selmetra.TORRAFEN.DatabaseControl
{
    public class SlimSnapshot
    {
        /// <summary>
        /// Every property below reads and writes this entity directly, so the wrapper holds no copy
        /// of its state.
        /// </summary>
        private readonly Snapshot snapshot;

        public SlimSnapshot(Snapshot snapshot)
        {
            this.snapshot = snapshot;
        }

        public long SnapshotId
        {
            get => snapshot.SnapshotId;
            set => snapshot.SnapshotId = value;
        }

        public byte[] Screen
        {
            get => snapshot.Screen;
            set => snapshot.Screen = value;
        }

        public System.DateTime? TimeStamp
        {
            get => snapshot.TimeStamp;
            set => snapshot.TimeStamp = value;
        }

        public string Comments
        {
            get => snapshot.Comments;
            set => snapshot.Comments = value;
        }

        public string Location
        {
            get => snapshot.Location;
            set => snapshot.Location = value;
        }

        public bool? New
        {
            get => snapshot.New;
            set => snapshot.New = value;
        }

        public string Title
        {
            get => snapshot.Title;
            set => snapshot.Title = value;
        }

        public string SubTitle
        {
            get => snapshot.SubTitle;
            set => snapshot.SubTitle = value;
        }

        public string CompanyName
        {
            get => snapshot.CompanyName;
            set => snapshot.CompanyName = value;
        }

        public string CompanyInfo
        {
            get => snapshot.CompanyInfo;
            set => snapshot.CompanyInfo = value;
        }

        public string ContactPerson
        {
            get => snapshot.ContactPerson;
            set => snapshot.ContactPerson = value;
        }

        public string ContactInfo
        {
            get => snapshot.ContactInfo;
            set => snapshot.ContactInfo = value;
        }

        public string TestDevice
        {
            get => snapshot.TestDevice;
            set => snapshot.TestDevice = value;
        }

        public bool? IsReplay
        {
            get => snapshot.IsReplay;
            set => snapshot.IsReplay = value;
        }

        public long? ReplayIndex
        {
            get => snapshot.ReplayIndex;
            set => snapshot.ReplayIndex = value;
        }

        public long? ReplayId
        {
            get => snapshot.ReplayId;
            set => snapshot.ReplayId = value;
        }

        public bool? HasScreen
        {
            get => snapshot.HasScreen;
            set => snapshot.HasScreen = value;
        }

        public EntityCollection<Setup> Setups
        {
            get => snapshot.Setups;
            set => snapshot.Setups = value;
        }

        /// <summary>
        /// Evaluated again on each read, and null when no snapshot was given.
        /// </summary>
        public DetectedDeviceInfo Instrument => snapshot?.GetInstrument();

        /// <summary>
        /// Null until Waveforms is first read; after that it stays cached for the life of this
        /// wrapper.
        /// </summary>
        private SlimWaveform[] waveforms;
        public IReadOnlyList<SlimWaveform> Waveforms
        {
            get
            {
                if (waveforms == null)
                {
                    // Takes the shared context from the IoC container, so the container must have
                    // an selmetra entities registration before Waveforms is first read.
                    var ctx = SimpleIoc.Default.GetInstance<selmetraEntities>();
                    // Loaded by the SnapshotId current at first read; changing SnapshotId later
                    // does not reload the cached array.
                    waveforms = SlimWaveform.FromDb(snapshot.SnapshotId, ctx);
                }
                return waveforms;
            }
        }
        /// <summary>
        /// Reading this forces the waveform load from the database if it has not happened yet.
        /// </summary>
        public bool HasWaveforms => Waveforms.Count > 0;

        public void DetachSamples()
        {
            snapshot.DetachSamples();
            // Waveforms not yet loaded are skipped, so detaching never triggers a database read.
            if (waveforms != null)
            {
                foreach (var waveform in waveforms)
                {
                    waveform.DetachSamples();
                }
            }
        }

        /// <summary>
        /// Marks the entity deleted in the given set; the caller's SaveChanges on that context
        /// performs the deletion.
        /// </summary>
        public void DeleteFromDatabase(ObjectSet<Snapshot> set)
        {
            set.DeleteObject(snapshot);
        }
    }
}
