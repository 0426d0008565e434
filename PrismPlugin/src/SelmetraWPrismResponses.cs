/*
 * Names instrument replies, and most share the number of the SelmetraWPrismCommands member they
 * answer, such as ResponsePing and Ping at 100, so one integer value links a reply to its command.
 */
namespace PrismPlugin
{
    public enum SelmetraWPrismResponses
    {
        None = 0,
        /// <summary>
        /// ResponseAck and ResponseNack, at 1 and 2, lie below every command band and match no
        /// SelmetraWPrismCommands member.
        /// </summary>
        ResponseAck = 1,
        ResponseNack = 2,
        ResponseTrigger = 50,
        ResponseSnapshotTime = 51,
        ResponseSnapshotScreen = 52,
        ResponseSnapshotSetup = 53,
        ResponseSnapshotWave = 54,
        ResponsePostSnapshotSetup = 55,
        ResponsePostSnapshotWave = 56,
        ResponseGetLiveReadings = 57,
        ResponsePostCpl = 58,
        ResponseGetDriveInfo = 59,
        ResponsePing = 100,
        ResponseSwitchOn = 101,
        ResponseSpeedUp = 102,
        /// <summary>
        /// ResponseBlock answers ProceedBlock at 200, and no reply uses 203, the ReadRawData value.
        /// </summary>
        ResponseBlock = 200,
        ResponseProgramWaveFormBlock = 201,
        ResponseProgramSetupBlock = 202,
        /// <summary>
        /// The 1000 band has gaps, so commands such as AutoSetup (1000) or ClearMemory (1003) have
        /// no reply member.
        /// </summary>
        ResponseArmTrigger = 1001,
        ResponseCplVersion = 1002,
        ResponseHold = 1010,
        ResponseIdentification = 1011,
        ResponseInstrumentStatus = 1014,
        ResponseKeyPress = 1016,
        ResponseProgramSetupPrepare = 1018,
        ResponseProgramWaveFormPrepare = 1020,
        ResponseQueryInstrument = 1021,
        ResponseQueryMeasurement = 1022,
        ResponseQueryPrintData = 1023,
        ResponseQueryActiveSetup = 1024,
        ResponseQueryStoredSetup = 1025,
        ResponseQueryValue = 1026,
        ResponseQueryWaveformAdmin = 1027,
        ResponseQueryWaveformData = 1028,
        ResponseQueryActiveReplayScreenCount = 1032,
        ResponseSetActiveReplayScreen = 1033,
        ResponseRecallSetup = 1034,
        ResponseSaveSetup = 1036,
    }
}
