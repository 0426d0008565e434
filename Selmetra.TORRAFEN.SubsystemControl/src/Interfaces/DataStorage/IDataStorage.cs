/*
 * Storage contract for snapshots. It finds snapshots by time range, id or replay id, lists
 * snapshot times, and reads a snapshot's setup and waveforms. It stores extra texts, setup names,
 * Yat0 values and waveforms, and it deletes snapshots and runs maintenance.
 */
using System;
using System.Collections.Generic;
using Selmetra.TORRAFEN.DatabaseControl;
using Selmetra.TORRAFEN.SubsystemControl.Defines;
using Selmetra.TORRAFEN.SubsystemControl.Classes;

namespace Selmetra.TORRAFEN.SubsystemControl.Interfaces.DataStorage
{
    public interface IDataStorage
    {
        DateTime LastStoredSnapshotTime();
        IReadOnlyCollection<DateTime> GetAllSnapshotTimes();
        DateTime GetLatestSnapshotDayOrDefault();
        List<Snapshot> CreateSnapshotList(List<long> selectedSnapshotIDs);
        void DoMaintanance();
        void DeleteSnapshots(List<Snapshot> listOfSnapshots);
        /// <summary>
        /// The seven text parameters follow ExtraInfoType in order, from Title (0) to TestDevice
        /// (6).
        /// </summary>
        void ApplyExtraInfo(List<Snapshot> listOfSnapshots,
            string title, string subtitle, string companyname,
            string companyinfo, string contactperson,
            string contactinfo, string testdevice);
        SlimSnapshot[] GetSnapshots(DateTime beginTimeStamp, DateTime endTimeStamp);
        SlimSnapshot GetSnapshot(long snapshotId);
        SlimSnapshot[] GetReplaySnapshots(int replayId);
        String[] GetAllExtraInfo(Defines.ExtraInfoType infoType);
        void StoreWaveformYat0(long waveformId, double yAt0);
        void StoreExtraInfo(long snapshotId, ExtraInfoType infoType, string text);
        void StoreSetupDescription(long snapshotId, string name);
        SelmetraSetup GetSelmetraSetup(long snapshotId);
        SelmetraWaveform GetSelmetraWaveform(long snapshotId, DatabaseControl.SelmetraWaveformID sourceWaveformId);
        /// <summary>
        /// save defaults to true, and that default is compiled into each call site that omits it.
        /// </summary>
        void AddWaveform(Waveform waveform, bool save = true);
    }
}
