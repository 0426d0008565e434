/*
 * Response identifiers grouped in ranges that start at 0x01, 0x64, 0xC8 and 0x03E9. The last group
 * has gaps, and its entries from 0x411 on are written without leading zeros but continue the same
 * range.
 */
namespace Selmetra.TORRAFEN.DeviceManagement.Components.Devices {
    public enum SelmetraResponses {
        /// <summary>
        /// None takes the implicit value 0, which is below every named code.
        /// </summary>
        None,
        ResponseAck = 0x01,
        ResponseNack = 0x02,
        ResponsePing = 0x64,
        ResponseSwitchOn = 0x65,
        ResponseBlock = 0xC8,
        ResponseProgramWaveFormBlock = 0xC9,
        ResponseProgramSetupBlock = 0xCA,
        /// <summary>
        /// Codes from here up lie above 0xFF, so they cannot fit in a single byte.
        /// </summary>
        ResponseArmTrigger = 0x03E9,
        ResponseCplVersion = 0x03EA,
        ResponseHold = 0x03F2,
        ResponseIdentification = 0x03F3,
        ResponseInstrumentStatus = 0x03F6,
        ResponseKeyPress = 0x03F8,
        ResponseProgramSetupPrepare = 0x03FA,
        ResponseProgramWaveFormPrepare = 0x03FC,
        ResponseQueryInstrument = 0x03FD,
        ResponseQueryMeasurement = 0x03FE,
        ResponseQueryPrintData = 0x03FF,
        ResponseQueryActiveSetup = 0x0400,
        ResponseQueryStoredSetup = 0x0401,
        ResponseQueryValue = 0x0402,
        ResponseQueryWaveformAdmin = 0x0403,
        ResponseQueryWaveformData = 0x0404,
        ResponseQueryActiveReplayScreenCount = 0x0408,
        ResponseSetActiveReplayScreen = 0x0409,
        ResponseRecallSetup = 0x040A,
        ResponseSaveSetup = 0x040C,
        ResponseQueryAllReportsList = 0x411,
        ResponseQueryOneReportFilesList = 0x412,
        ResponseQueryOneReportFileContent = 0x413,
        ResponseQuerySeries3PrintData = 0x414,
        ResponseQuerySeries3OneReportFileContent = 0x415,
    }
}
