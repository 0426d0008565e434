namespace Selmetra.TORRAFEN.SubsystemControl.Defines
{
    /// <summary>
    /// Dialog identifiers; values are implicit, so inserting a member renumbers the ones after it.
    /// </summary>
    public enum DialogID
    {
        Activation,
        DeleteSnapshotInfo,
        Demo,
        StoredSnapshotList,
        SaveReference,
        AvailableSetupList,
        SendReference,
        SimulateData,
        Warning,
        HelpAbout,
        UpgradeVersion,
        DifferrentInstrument,
        StoredFVRRecordingList,
        RecordingRangeList,
        LongWaveformWarning,
        UpdateDatabaseBeforeExit,
        DatabaseVaccuum,
        ReportsList,
        MultiEditDialog,
        DownloadReplayFilter,
        Troubleshooting,
        TrackingConsent
    }
}
