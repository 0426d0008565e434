namespace Selmetra.TORRAFEN.SubsystemControl.Defines
{
    /// <summary>
    /// Message identifiers with implicit values; appending keeps earlier numbers stable, while
    /// inserting renumbers every member after it.
    /// </summary>
    public enum MessageID
    {
        ConvertReferenceWaveform,
        DatabaseConnectionFailed,
        DeviceConnectionLost,
        DeviceDisconnected,
        DeviceInMeterMode,
        DeviceInTrendMode,
        DeviceNotInScopeMode,
        DiscardUnsavedSnapshots,
        DeleteUnsavedSnapshots,
        DownloadFailed,
        InvalidDeviceDetected,
        InvalidSelmetraViewFile,
        KeyPressedFailed,
        LogDataDeleteFailed,
        LogDataDetected,
        LogDataImportFailed,
        MakeSureYourDeviceIsTurnedOn,
        MultipleDevicesDetected,
        NoDeviceDetected,
        NoSetupAvailable,
        NoWaveformAvailable,
        NotImplementedYet,
        ReplaceExistingSnapshot,
        ScreenCopiedToClipboard,
        TryReconnectingYourUSBCable,
        UnableToSaveMultipleSnapshotsAtOnce,
        UploadFailed,
        UploadReady,
        WaveformCopiedToClipboard,
        AnalyzeScreenCopiedToClipboard,
        ErrorCopyToClipBoard,
        WaveformCopiedToClipboardPartially,
        TooLargeDataToDownload,
        NoRecordingAvailable,
        DiskFull,
        InvalidCsvFormat,
        FftDataCopiedToClipboard,
        UnsterSnapshotsToExit,
        ReplayNotAvailable,
        InstrumentComNotAvailable,
        InstrumentComNotAvailableCancel,
        F5X5X_NotAvailableForReplay,
        F54_NotAvailableForReplay,
        DeviceManagement_DecimationWarning,
    }
}
