using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Selmetra.TORRAFEN.DatabaseControl;
using Selmetra.TORRAFEN.SubsystemControl.Interfaces.DataStorage;
using Xunit;
using EventID = Selmetra.TORRAFEN.SubsystemControl.Defines.EventID;
using ExtraInfoType = Selmetra.TORRAFEN.SubsystemControl.Defines.ExtraInfoType;
using ExtraInfoTypeHelper = Selmetra.TORRAFEN.SubsystemControl.Defines.ExtraInfoTypeHelper;
using LocationId = Selmetra.TORRAFEN.SubsystemControl.Defines.LocationId;

namespace TORRAFEN.Tests
{
    /// <summary>
    /// The home page's stored snapshots, through the storage the user interface calls (UI_Control.DataStorage):
    /// delete and multi-edit as the dialogs do them, the details page's edits, the list reloaded, and the
    /// database maintenance started by DatabaseVaccumEvent.
    /// </summary>
    public class SnapshotBrowsingTests : IDisposable
    {
        private readonly StorageControlHost host = new StorageControlHost();

        public void Dispose() => host.Dispose();

        private IDataStorage Storage => host.Control.DataStorage;

        /// <summary>What the home page's list loads (SnapshotCollectionModel.ReloadSnapshots) for the day of the snapshots.</summary>
        private SlimSnapshot[] List() => Storage.GetSnapshots(new DateTime(2024, 5, 6), new DateTime(2024, 5, 7).AddTicks(-1));

        [Fact]
        public void ADeletedSnapshotLeavesTheListWithItsReplaysAndTheMaintenanceRemovesItsRows()
        {
            var kept = host.AddSnapshot(false);
            var deleted = host.AddSnapshot(true);
            // a megabyte of noise in the deleted snapshot, for the vacuum to give back
            var noise = new Random(7);
            var big = StorageControlHost.NewWaveform(deleted.TimeStamp.Value,
                Enumerable.Range(0, 250000).Select(_ => (float)noise.NextDouble()).ToArray());
            big.SnapshotId = deleted.SnapshotId;
            host.Storage.AddWaveform(big);
            var file = new FileInfo(LocationId.CommonFolderDatabase + "selmetra.sqlite");
            var size = file.Length;

            // DialogViewModel.DeleteOk
            Storage.DeleteSnapshots(Storage.CreateSnapshotList(new List<long> { deleted.SnapshotId }));

            Assert.Equal(new[] { kept.SnapshotId }, List().Select(s => s.SnapshotId));
            Assert.Equal("Deleted", Storage.GetSnapshot(deleted.SnapshotId).Location);

            // UI_Control.StartDatabaseVacuum; the user interface ends its dialog on the done event
            host.Events.TriggerEvent(EventID.DatabaseVaccumEvent.ToString(), "UserInterfaceSubsystem", null);
            StorageControlHost.WaitFor(() => host.Raised.Contains(EventID.DatabaseVaccumDoneEvent.ToString()), "the vacuum done");

            Assert.Throws<InvalidOperationException>(() => Storage.GetSnapshot(deleted.SnapshotId));
            Assert.Empty(Storage.GetReplaySnapshots((int)deleted.SnapshotId));
            file.Refresh();
            Assert.True(file.Length < size - 900000, $"{file.Length} bytes after the vacuum, {size} before");
            Assert.Equal(StorageControlHost.Samples(200, 1), StorageControlHost.SamplesOf(Assert.Single(List())));
        }

        [Fact]
        public void EditsOfTheDetailsPageAndTheMultiEditAreThereAfterAReload()
        {
            var snapshot = host.AddSnapshot(true);
            var replay = Storage.GetReplaySnapshots((int)snapshot.SnapshotId).Single();

            // DetailsViewModel.StoreExtraInfo, from the details page's boxes
            Storage.StoreExtraInfo(snapshot.SnapshotId, ExtraInfoType.Title, "pump");
            Storage.StoreExtraInfo(snapshot.SnapshotId, ExtraInfoType.Comments, "bearing noise");
            host.Load();
            var stored = Storage.GetSnapshot(snapshot.SnapshotId);
            Assert.Equal(("pump", "bearing noise"), (stored.Title, ExtraInfoTypeHelper.ExtractComment(stored.Comments)));
            Assert.Contains("pump", Storage.GetAllExtraInfo(ExtraInfoType.Title));

            // DialogViewModel.MEditOk: the selected snapshot gets the fields, its replay entries keep theirs
            Storage.ApplyExtraInfo(Storage.CreateSnapshotList(new List<long> { snapshot.SnapshotId }),
                "fan", "hall 2", "Acme", "Main Street 1", "Ann", "555-0100", "motor 7");
            host.Load();
            stored = Storage.GetSnapshot(snapshot.SnapshotId);
            Assert.Equal(("fan", "hall 2", "Acme", "Main Street 1", "Ann", "555-0100", "motor 7"),
                (stored.Title, stored.SubTitle, stored.CompanyName, stored.CompanyInfo, stored.ContactPerson, stored.ContactInfo, stored.TestDevice));
            Assert.Equal("bearing noise", ExtraInfoTypeHelper.ExtractComment(stored.Comments));
            Assert.Equal("motor", Storage.GetSnapshot(replay.SnapshotId).Title);
        }
    }
}
