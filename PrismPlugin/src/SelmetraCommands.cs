/*
 * Defines three enums for talking to the instrument: command ids, reading ids and response
 * formats. Command ids come in two groups. One group has descriptive names with their own numbers;
 * the other has short command texts that reuse those numbers, so each short text equals its
 * descriptive name. The reading ids likewise let several names share one number across scope,
 * meter and trend readings.
 */
namespace PrismPlugin
{
    /// <summary>
    /// Because alias members share values, Enum.ToString on a value such as 1010 may return either
    /// Hold or HO, and Enum.Parse accepts both names for that value.
    /// </summary>
    public enum SelmetraPrismCommands
    {
        None = 0,
        Ping = 100,
        SwitchOn = 101,
        SpeedUp = 102,
        SpeedUp1 = 103,
        SetPortSpeed = 104,
        CplFullModeScreen = 105,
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
        QueryDriveInfo = 1041,

        // The command texts SelmetraPrismProtocol keys its command table by, under the ids the
        // device sends (the table and the device must agree on the id of every command).
        HO = Hold,
        MD = CplFullModeScreen,
        MS = ProgramWaveFormBlock,
        KY = KeyPress,
        AT = ArmTrigger,
        CV = CplVersion,
        ID = Identification,
        IS = InstrumentStatus,
        QM = QueryMeasurement,
        QI = QueryInstrument,
        RP = QueryActiveReplayScreenCount,
        PP = SetActiveReplayScreen,
        QV = QueryValue,
        QW = QueryWaveformAdmin,
        /// <summary>
        /// QW and QW20 are separate values, 1027 and 1028, so the admin query and the data query
        /// stay distinct.
        /// </summary>
        QW20 = QueryWaveformData,
        QP = QueryPrintData,
        QS = QueryActiveSetup,
        QSv = QueryStoredSetup,
        MAD = ProceedBlock,
        SO = SwitchOn,
        sh1200 = SpeedUp1,
        sh19200 = SpeedUp,
        PC = SetPortSpeed,
        RS = RecallSetup,
        SS = SaveSetup,
        PS = ProgramSetupPrepare,
        FF = ProgramSetupBlock,
        PW = ProgramWaveFormPrepare,
        /// <summary>
        /// NULL is the text for Ping (100), not the zero value; None is the member equal to 0.
        /// </summary>
        NULL = Ping,
        QD = QueryDriveInfo,
    }

    /// <summary>
    /// Numbers repeat across modes. 11 is ScopeMeasurementReading1, MeterAbsReading and
    /// TrendMeasurementReading1, and 21 is both ScopeMeasurementReading3 and
    /// TrendMeasurementReading2, so a raw id alone does not tell which of these names it stands
    /// for.
    /// </summary>
    public enum SelmetraPrismReadingIDs
    {
        None = 0,
        AbsoluteTime = 1,
        ScopeMeasurementReading1 = 11,
        ScopeMeasurementReading2 = 12,
        ScopeMeasurementReading3 = 21,
        ScopeMeasurementReading4 = 22,
        ScopeCursorAbsAmplitude1 = 61,
        ScopeCursorAbsAmplitude2 = 71,
        ScopeCursorAbsAmplitudeMax = 73,
        ScopeCursorAbsAmplitudeAvg = 74,
        ScopeCursorAbsAmplitudeMin = 75,
        ScopeCursorDeltaAmplitude = 62,
        ScopeCursorDeltaTime = 72,
        MeterAbsReading = 11,
        MeterDeltaReading = 19,
        TrendMeasurementReading1 = 11,
        TrendMeasurementReading2 = 21,
        TrendMeasurementReading3 = 31,
        TrendMeasurementReading4 = 41,
    }

    /// <summary>
    /// NoData is 0, so a default-initialized value of this type means a command with no response.
    /// </summary>
    public enum SelmetraPrismResponseFormat
    {
        NoData = 0,        //Command with no response
        Ascii = 1,        //"string1,val2","string3"
        Ascii1 = 2,       //"string1,val2,"string3" //10999
        BlockVarLength = 3, //#0 -> Variable Length block
        BlockFixedLength = 4, //#1000
        BlockFixedLength1 = 5, //#320,240 -> needed for Saving snapshot   -----hack!!!!
        BlockDirty = 6,        //Bi`ý6ÌS±×¾'¥^»O^?\\õ
        QdData = 7,            //data between the status terminator and the next terminator
    }
}
