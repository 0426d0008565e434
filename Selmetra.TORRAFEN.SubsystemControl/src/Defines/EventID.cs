/*
 * Numbers the application's commands and events, with a trailing mark on most members saying which
 * kind each is. Values are implicit positions in declaration order, from 0 for CheckDataLogfile to
 * 70 for ReportDownloadedEvent, so any stored or exchanged number depends on this order.
 */
namespace Selmetra.TORRAFEN.SubsystemControl.Defines
{
    public enum EventID
    {
        /// <summary>
        /// Inserting or reordering members shifts the number of every later one: a new member above
        /// this one would make ConnectEvent 2. Appending after the last member keeps existing
        /// numbers.
        /// </summary>
        CheckDataLogfile,                       // command
        /// <summary>
        /// The Event suffix appears on commands and events alike, e.g. ConnectEvent is a command
        /// and DeviceConnectedEvent an event, so read the mark, not the name.
        /// </summary>
        ConnectEvent,                           // command
        DatabaseAvailableEvent,                 // event
        DatabaseConnectionFailedEvent,          // event
        DeviceConnectedEvent,                   // event
        DeviceDisconnectedEvent,                // event
        DisconnectEvent,                        // command
        DownloadActiveSnapshotEvent,            // event
        DownloadRecordingListEvent,             // command
        ShowRecordingListEvent,                 // event
        ShowRangesListEvent,                    // event
        DownloadRecordingEvent,                 // command
        DownloadReadyEvent,                     // event
        DownloadReplaySnapshotEvent,            // event
        DownloadStoredSnapshotEvent,            // event
        GetAvailableMemoryInfoEvent,            // command
        GetChannelInfoEvent,                    // command
        GetInstrumentModeEvent,                 // command
        GetMeasurementInfoEvent,                // command
        GetUsedMemoryInfoEvent,                 // command
        InvalidDeviceDetectedEvent,             // event
        KeyPressedFailedEvent,                  // event
        KeyPressedReadyEvent,                   // event
        MultipleDevicesDetectedEvent,           // event
        NewDataPacketEvent,                     // event
        NoDeviceDetectedByDetectorEvent,        // event
        NoDeviceDetectedEvent,                  // event
        /// <summary>
        /// A command without the Event suffix. Its value by position is 27.
        /// </summary>
        DownloadFTPRecordings,                  // command
        OpenFromFileEvent,                      // command
        OpenFromFileReadyEvent,                 // event
        PrepareDataLoggingEvent,                // command
        PrepareLoggingFailedEvent,              // event
        PrepareWaveformLoggingEvent,            // command
        ProgressEvent,                          // event
        RemoteKeyPressedEvent,                  // event
        /// <summary>
        /// Several commands have a matching Ready event, e.g. SaveToDatabaseEvent with
        /// SaveToDatabaseReadyEvent and SaveToFileEvent with SaveToFileReadyEvent.
        /// </summary>
        SaveToDatabaseEvent,                    // command
        SaveToDatabaseReadyEvent,               // event
        SaveToFileEvent,                        // command
        SaveToFileReadyEvent,                   // event
        ShowUnsavedSnapshots,
        StartDataLoggingEvent,                  // command
        StartRemoteControlEvent,                // command
        StartWaveformLoggingEvent,              // command
        StopDataLoggingEvent,                   // command
        StopRemoteControlEvent,                 // command
        StopWaveformLoggingEvent,               // command
        UpdateAvailableMemoryInfoEvent,         // event
        UpdateChannelInfoEvent,                 // event
        UpdateDataLoggingEvent,                 // event
        UpdateDataLoggingInfoEvent,             // event
        UploadFailedEvent,                      // event
        UploadCanceledEvent,                    // event
        UpdateInstrumentModeEvent,              // event
        UpdateMeasurementInfoEvent,             // event
        UploadReadyEvent,                       // event
        UploadReferenceWaveformEvent,           // command
        UpdateRemoteScreenEvent,                // event
        UploadSetupEvent,                       // command
        UpdateUsedMemoryInfoEvent,              // event
        UpdateWaveformLoggingEvent,             // event
        UpdateWaveformLoggingInfoEvent,         // event
        /// <summary>
        /// This member and the next three carry no mark, like ShowUnsavedSnapshots above, so the
        /// list gives no kind for them.
        /// </summary>
        VeryLongWaveformAlert,
        DatabaseUpdateBeforeExitEvent,
        DeleteUnsavedSnapshotsAndExitEvent,
        DeleteUnsavedSnapshotsAndExitDoneEvent,
        /// <summary>
        /// A command paired with the Done event below, as DownloadReportListEvent pairs with
        /// ReportListDownloadedEvent.
        /// </summary>
        DatabaseVaccumEvent,                    // command
        DatabaseVaccumDoneEvent,                // event
        DownloadReportListEvent,                // command
        ReportListDownloadedEvent,              // event
        DownloadReportEvent,                    // event
        ReportDownloadedEvent                   // event
    }
}
