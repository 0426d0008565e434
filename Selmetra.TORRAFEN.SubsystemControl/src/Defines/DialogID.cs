/*
 * Identifies dialogs by number. The first block gets implicit values from 0 to 22 in declaration
 * order, and the names after it are aliases that reuse those values, seven of them Warning's.
 */
namespace Selmetra.TORRAFEN.SubsystemControl.Defines
{
    public enum DialogID
    {
        /// <summary>
        /// Inserting or reordering a member here changes the number of every later member. The
        /// aliases follow their targets by name.
        /// </summary>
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
        TrackingConsent,
        ListView,
        // The names the user interface shows the same dialogs under
        About = HelpAbout,
        DatabaseVacuum = DatabaseVaccuum,
        DemoMode = Demo,
        DeleteConfirmation = DeleteSnapshotInfo,
        DeleteSnapshotDialog = DeleteSnapshotInfo,
        DownloadSnapshot = StoredSnapshotList,
        DownloadRecording = StoredFVRRecordingList,
        DownloadRecordingRanges = RecordingRangeList,
        DownloadReplaySnapshotFilter = DownloadReplayFilter,
        DownloadReportQR = ReportsList,
        SaveSetup = AvailableSetupList,
        Simulate = SimulateData,
        MessageBoxDeviceNotDetectedSwitchSimulator = SimulateData,
        DifferentInstrument = DifferrentInstrument,
        LongWaveform = LongWaveformWarning,
        MultiEdit = MultiEditDialog,
        // Warnings shown in the warning dialog with the text given along
        UpgradeWarningDialog = Warning,
        SnapshotSaveWarning = Warning,
        SaveSetupCantBeUsedOnTargetInstrument = Warning,
        ConfigurationChangedWarning = Warning,
        MessageBoxDeviceNotDetectedData = Warning,
        MessageBoxCopyLongWaveformWarning = Warning,
        User_1 = Warning
    }
}
