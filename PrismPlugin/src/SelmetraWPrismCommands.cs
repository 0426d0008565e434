namespace PrismPlugin
{
    /// <summary>
    /// Values are explicit, and where a reply exists it uses the same number in
    /// SelmetraWPrismResponses (Trigger and ResponseTrigger are both 50), so renumbering one side
    /// breaks the pairing. Values fall in bands 50–59, 100–103, 200–203 and 1000–1040, and the
    /// default value is None.
    /// </summary>
    public enum SelmetraWPrismCommands
    {
        None = 0,
        Trigger = 50,
        GetSnapshotTime = 51,
        GetSnapshotScreen = 52,
        GetSnapshotSetup = 53,
        GetSnapshotWave = 54,
        PostSnapshotSetup = 55,
        PostSnapshotWave = 56,
        GetLiveReadings = 57,
        PostCpl = 58,
        GetDriveInfo = 59,
        Ping = 100,
        SwitchOn = 101,
        SpeedUp = 102,
        /// <summary>
        /// No SelmetraWPrismResponses member uses 103.
        /// </summary>
        SpeedUp1 = 103,
        ProceedBlock = 200,
        ProgramWaveFormBlock = 201,
        ProgramSetupBlock = 202,
        ReadRawData = 203,
        AutoSetup = 1000,
        ArmTrigger = 1001,
        CplVersion = 1002,
        ClearMemory = 1003,
        DefaultSetup = 1004,
        EnterMaintMode = 1005,
        Executable = 1006,
        GetDown = 1007,
        GoToLocal = 1008,
        GoToRemote = 1009,
        Hold = 1010,
        Identification = 1011,
        InstrumentMode = 1012,
        PicVersionQuery = 1013,
        InstrumentStatus = 1014,
        VinculumVersionQuery = 1015,
        KeyPress = 1016,
        ProgramCommunication = 1017,
        ProgramSetupPrepare = 1018,
        ProgramValue = 1019,
        ProgramWaveFormPrepare = 1020,
        QueryInstrument = 1021,
        QueryMeasurement = 1022,
        QueryPrintData = 1023,
        QueryActiveSetup = 1024,
        QueryStoredSetup = 1025,
        QueryValue = 1026,
        QueryWaveformAdmin = 1027,
        QueryWaveformData = 1028,
        ReadDate = 1029,
        ResetInstrument = 1030,
        ResetNumeric = 1031,
        QueryActiveReplayScreenCount = 1032,
        SetActiveReplayScreen = 1033,
        RecallSetup = 1034,
        ReadTime = 1035,
        SaveSetup = 1036,
        StatusQuery = 1037,
        TriggerAcquisition = 1038,
        WriteDate = 1039,
        WriteTime = 1040,
    }
}
