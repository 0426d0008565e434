using System;
using System.Text;

namespace PrismPlugin {
    /// <summary>
    /// Prism proprietary responses
    /// </summary>
    public enum SelmetraPrismResponses {
        /// <summary>
        /// None initialized.
        /// </summary>
        None = 0,

        /// <summary>
        /// Acknowledge
        /// </summary>
        ResponseAck = 1,

        /// <summary>
        /// Not Acknowledge
        /// </summary>
        ResponseNack = 2,

        /// <summary>
        /// Ping response
        /// </summary>
        ResponsePing = 100, // 0x64

        /// <summary>
        /// Instrument SwitchOn response
        /// </summary>
        ResponseSwitchOn = 101, // 0x65

        /// <summary>
        /// Speed up communication with optimized response frames.
        /// </summary>
        ResponseSpeedUp = 102, // 0x66

        /// <summary>
        /// CPL full mode screen response
        /// </summary>
        ResponseCplFullModeScreen = 104, // 0x68

        /// <summary>
        /// Downloads block to PC with answer frame SelmetraResponses.ResponseBlock.
        /// </summary>
        ResponseBlock = 200, // 0xc8

        /// <summary>
        /// Downloads block to PC with answer frame SelmetraResponses.ProgramWaveFormBlock.
        /// </summary>
        ResponseProgramWaveFormBlock = 201, // 0xc9

        /// <summary>
        /// Downloads block to PC with answer frame SelmetraResponses.ProgramSetupBlock.
        /// </summary>
        ResponseProgramSetupBlock = 202, // 0xca

        /// <summary>
        /// Single Measurement Trigger response
        /// </summary>
        ResponseArmTrigger = 1001, // 0x000003e9

        /// <summary>
        /// Query CPL version response.
        /// </summary>
        ResponseCplVersion = 1002, // 0x000003ea

        /// <summary>
        /// Sample Hold response
        /// </summary>
        ResponseHold = 1010, // 0x000003f2

        /// <summary>
        /// Identification response
        /// </summary>
        ResponseIdentification = 1011, // 0x000003f3

        /// <summary>
        /// Instrument State response
        /// </summary>
        ResponseInstrumentStatus = 1014, // 0x000003f6

        /// <summary>
        /// Start Manual Measurement response
        /// </summary>
        ResponseKeyPress = 1016, // 0x000003f8

        /// <summary>
        /// Expects download block.
        /// </summary>
        ResponseProgramSetupPrepare = 1018, // 0x000003fa

        /// <summary>
        /// Expects download block.
        /// </summary>
        ResponseProgramWaveFormPrepare = 1020, // 0x000003fc

        /// <summary>
        /// Query Main State response
        /// </summary>
        ResponseQueryInstrument = 1021, // 0x000003fd

        /// <summary>
        /// Query Measurement response
        /// </summary>
        ResponseQueryMeasurement = 1022, // 0x000003fe

        /// <summary>
        /// Query Print Data response
        /// </summary>
        ResponseQueryPrintData = 1023, // 0x000003ff

        /// <summary>
        /// Query Active Setup response
        /// </summary>
        ResponseQueryActiveSetup = 1024, // 0x00000400

        /// <summary>
        /// Query Stored Setup response
        /// </summary>
        ResponseQueryStoredSetup = 1025, // 0x00000401

        /// <summary>
        /// Query Value response
        /// </summary>
        ResponseQueryValue = 1026, // 0x00000402

        /// <summary>
        /// Query Wave Form Admin response
        /// </summary>
        ResponseQueryWaveformAdmin = 1027, // 0x00000403

        /// <summary>
        /// Query Wave Form Data response
        /// </summary>
        ResponseQueryWaveformData = 1028, // 0x00000404

        /// <summary>
        /// Query Setup browser count response
        /// </summary>
        ResponseQueryActiveReplayScreenCount = 1032, // 0x00000408

        /// <summary>
        /// Set next Replay Index / Recalls a setup
        /// </summary>
        ResponseSetActiveReplayScreen = 1033, // 0x00000409

        /// <summary>
        /// Recall Setup response
        /// </summary>
        ResponseRecallSetup = 1034, // 0x0000040a

        /// <summary>
        /// Save Current Setup response
        /// </summary>
        ResponseSaveSetup = 1036, // 0x0000040c
    }

    /// <summary>
    /// WPrism proprietary communication commands
    /// </summary>
    public enum SelmetraWPrismCommands {
        /// <summary>
        /// Not initialized.
        /// </summary>
        None = 0,

        /// <summary>
        /// Triggers acquisition of data. (Use prefix 0x00 for measure format verbose)
        /// <para />
        /// Supported in WPrism only!
        /// </summary>
        Trigger = 50, // 0x32

        /// <summary>
        /// Reads current snapshot table register.
        /// <para />
        /// Returns current instrument time in seconds after 1970-01-01.
        /// <para />
        /// Supported in WPrism only!
        /// </summary>
        GetSnapshotTime = 51, // 0x33

        /// <summary>
        /// Gets Current Send Screen
        /// <para />
        /// Returns currently captured screen handle.
        /// <para />
        /// Fails in case instrument is busy (screen is captured) or sufficient data is unavailable.
        /// <para />
        /// Supported in WPrism only!
        /// </summary>
        GetSnapshotScreen = 52, // 0x34

        /// <summary>
        /// Gets Current Send CfgData
        /// <para />
        /// Returns currently captured configuration data handle.
        /// <para />
        /// Fails in case instrument is busy (configuration data + graphical data is captured) or sufficient data is unavailable.
        /// <para />
        /// Supported in WPrism only!
        /// </summary>
        GetSnapshotSetup = 53, // 0x35

        /// <summary>
        /// Get Current Send GrfData
        /// <para />
        /// Returns currently captured graphical data handle.
        /// <para />
        /// Fails in case instrument is busy (configuration data + graphical data is captured) or sufficient data is unavailable.
        /// <para />
        /// Supported in WPrism only!
        /// </summary>
        GetSnapshotWave = 54, // 0x36

        /// <summary>
        /// Send Current CfgData
        /// <para />
        /// Override currently captured configuration data with given setup data.
        /// <para />
        /// Supported in WPrism only!
        /// </summary>
        PostSnapshotSetup = 55, // 0x37

        /// <summary>
        /// Continue Rec
        /// <para />
        /// Datalogger File Download: Continue with transfer of POST (WSREC) file with given handle
        /// <para />
        /// Or
        /// <para />
        /// Send Current GrfData
        /// <para />
        /// Override currently captured graphical data with given waveform data.
        /// <para />
        /// Supported in WPrism only!
        /// </summary>
        PostSnapshotWave = 56, // 0x38

        /// <summary>
        /// Reads the current live readings (57, 0x39), which is the same code as
        /// SelmetraWPrismResponses.ResponseGetLiveReadings. Across these enums each response carries
        /// the code of its command, as Ping and ResponsePing do at 100, so both values must change
        /// together. The matching response is marked WPrism only, and SelmetraPrismResponses has no
        /// member with this code.
        /// </summary>
        GetLiveReadings = 57,

        /// <summary>
        /// Ping to check communication.
        /// <para />
        /// Can also be used prepend a consecutive command.
        /// </summary>
        Ping = 100, // 0x64

        /// <summary>
        /// Instrument SwitchOn
        /// <para />
        /// Switch on the instrument and perform all the start up activities (Selftests + LCD Init + Session Initialization), if not already on.
        /// </summary>
        SwitchOn = 101, // 0x65

        /// <summary>
        /// Speed up communication with optimized response frames.
        /// <para />
        /// After this command response frames are returned without format headers and identifiers to speed up frame sizes.
        /// <para />
        /// In case of error nack frames frames are terminated by 0xFF and length is not communicated.
        /// <para />
        /// Should be used with care!
        /// </summary>
        SpeedUp = 102, // 0x66

        /// <summary>
        /// Speed up communication with optimized response format and optimized command.
        /// <para />
        /// After this command response frames are returned without format headers and identifiers to speed up frame sizes.
        /// <para />
        /// In case of error nack frames frames are terminated by 0xFF and length is not communicated.
        /// <para />
        /// This command is used for EcoSMB communication
        /// <para />
        /// Should be used with care!
        /// <para />
        /// Supported in WPrism only!
        /// </summary>
        SpeedUp1 = 103, // 0x67

        /// <summary>
        /// Proceeds download block transfer of type SelmetraResponses.ResponseBlock.
        /// </summary>
        ProceedBlock = 200, // 0xc8

        /// <summary>
        /// Proceeds download block transfer of type SelmetraResponses.ProgramWaveFormBlock.
        /// </summary>
        ProgramWaveFormBlock = 201, // 0xc9

        /// <summary>
        /// Proceeds download block transfer of type SelmetraResponses.ProgramSetupBlock.
        /// </summary>
        ProgramSetupBlock = 202, // 0xca

        /// <summary>
        /// Read the raw data for an inputs.
        /// <para />
        /// Supported in WPrism only!
        /// </summary>
        ReadRawData = 203, // 0xcb

        /// <summary>
        /// Perform the Instrument Auto Setup.
        /// </summary>
        AutoSetup = 1000, // 0x000003e8

        /// <summary>
        /// Trigger single measurement. Depends on Commands.QuerySetup.Meas_trig_mode.
        /// </summary>
        ArmTrigger = 1001, // 0x000003e9

        /// <summary>
        /// Queries CPL version
        /// </summary>
        CplVersion = 1002, // 0x000003ea

        /// <summary>
        /// Initializes information memory
        /// </summary>
        ClearMemory = 1003, // 0x000003eb

        /// <summary>
        /// Instrument Set to default Setup
        /// </summary>
        DefaultSetup = 1004, // 0x000003ec

        /// <summary>
        /// Maintenance Mode Enter
        /// <para />
        /// Enters maintenance mode for CPL specific commands.
        /// </summary>
        EnterMaintMode = 1005, // 0x000003ed

        /// <summary>
        /// Executes alternate entry point.
        /// <para />
        /// Supported in WPrism only!
        /// </summary>
        Executable = 1006, // 0x000003ee

        /// <summary>
        /// Reset the WScope module
        /// <para />
        /// Supported in WPrism only!
        /// </summary>
        GetDown = 1007, // 0x000003ef

        /// <summary>
        /// Instrument Set to Local
        /// <para />
        /// Set instrument to local Mode. Calc Key becomes enabled.
        /// </summary>
        GoToLocal = 1008, // 0x000003f0

        /// <summary>
        /// Instrument Set to Remote
        /// <para />
        /// Set instrument to remote Mode.
        /// <para />
        /// Depends on Commands.QuerySetup.Meas_trig_mode.
        /// </summary>
        GoToRemote = 1009, // 0x000003f1

        /// <summary>
        /// Sample Hold ON/OFF
        /// <para />
        /// Switches input sample hold on and off.
        /// </summary>
        Hold = 1010, // 0x000003f2

        /// <summary>
        /// Returns Instrument Identification string
        /// <para />
        /// Gets the instrument's identification and returns a manufacture, a model number and the instrument version.
        /// <para />
        /// The three parts are separated by a comma letter and can be laid out as:
        /// <para />
        /// SELMETRA,model_no,instrument_version_no
        /// </summary>
        Identification = 1011, // 0x000003f3

        /// <summary>
        /// Query instrument mode.
        /// <para />
        /// Supported in WPrism only!
        /// </summary>
        InstrumentMode = 1012, // 0x000003f4

        /// <summary>
        /// Version Picprog
        /// <para />
        /// Query the PIC CPU version
        /// </summary>
        PicVersionQuery = 1013, // 0x000003f5

        /// <summary>
        /// Reads instrument status.
        /// <para />
        /// The instrument status is sent back with a 16-bit word to store status information.
        /// </summary>
        InstrumentStatus = 1014, // 0x000003f6

        /// <summary>
        /// Version Vinculum
        /// <para />
        /// Query the Vinculum version
        /// </summary>
        VinculumVersionQuery = 1015, // 0x000003f7

        /// <summary>
        /// Starts manual measurement.
        /// <para />
        /// KeyPress to Routes the commands to 290+ primary keyboard interrupt handler.
        /// <para />
        /// Former: Keypress: Expecting ASCII passed keypress event
        /// </summary>
        KeyPress = 1016, // 0x000003f8

        /// <summary>
        /// CPL Command
        /// <para />
        /// Send CPL Command to Download Block 261
        /// </summary>
        ProgramCommunication = 1017, // 0x000003f9

        /// <summary>
        /// Dialog active
        /// <para />
        /// Writes a Setup Block into installed Setup Memory.
        /// <para />
        /// Block gets addressed directly to a Dialog instance.
        /// </summary>
        ProgramSetupPrepare = 1018, // 0x000003fa

        /// <summary>
        /// Writes a value
        /// <para />
        /// Writes a value to a measurement parameter, that is used when creating a setup dump block.
        /// <para />
        /// This can be ranges, modes, buttons etc ...
        /// </summary>
        ProgramValue = 1019, // 0x000003fb

        /// <summary>
        /// Writes a WaveForm Block into installed WaveForm Memory.
        /// <para />
        /// Block gets addressed directly to a WScope instance.
        /// </summary>
        ProgramWaveFormPrepare = 1020, // 0x000003fc

        /// <summary>
        /// Query Main State
        /// </summary>
        QueryInstrument = 1021, // 0x000003fd

        /// <summary>
        /// Read Measurement Count
        /// </summary>
        QueryMeasurement = 1022, // 0x000003fe

        /// <summary>
        /// Query Print Data
        /// </summary>
        QueryPrintData = 1023, // 0x000003ff

        /// <summary>
        /// Query Active Setup + Readings
        /// </summary>
        QueryActiveSetup = 1024, // 0x00000400

        /// <summary>
        /// Query Memory Browser Setup + Readings
        /// </summary>
        QueryStoredSetup = 1025, // 0x00000401

        /// <summary>
        /// Get Value
        /// </summary>
        QueryValue = 1026, // 0x00000402

        /// <summary>
        /// Query Wave Form Admin Block containing Meta Information
        /// </summary>
        QueryWaveformAdmin = 1027, // 0x00000403

        /// <summary>
        /// Query Wave Form Download Block containing Measurement Values.
        /// </summary>
        QueryWaveformData = 1028, // 0x00000404

        /// <summary>
        /// Read the actual system date.
        /// <para />
        /// Supported in WPrism only!
        /// </summary>
        ReadDate = 1029, // 0x00000405

        /// <summary>
        /// Global Maintenance Mode Reset
        /// </summary>
        ResetInstrument = 1030, // 0x00000406

        /// <summary>
        /// Reset numeric normalization
        /// <para />
        /// Supported in WPrism only!
        /// </summary>
        ResetNumeric = 1031, // 0x00000407

        /// <summary>
        /// Query setup browser count
        /// </summary>
        QueryActiveReplayScreenCount = 1032, // 0x00000408

        /// <summary>
        /// Sets replay index / Recalls a setup from the setup memory.
        /// </summary>
        SetActiveReplayScreen = 1033, // 0x00000409

        /// <summary>
        /// Recall Setup
        /// </summary>
        RecallSetup = 1034, // 0x0000040a

        /// <summary>
        /// Read the actual system time.
        /// <para />
        /// Supported in WPrism only!
        /// </summary>
        ReadTime = 1035, // 0x0000040b

        /// <summary>
        /// Save Current Setup
        /// </summary>
        SaveSetup = 1036, // 0x0000040C

        /// <summary>
        /// Queries the WPrism status
        /// <para />
        /// Supported in WPrism only!
        /// </summary>
        StatusQuery = 1037, // 0x0000040D

        /// <summary>
        /// Request wprism to run an acquisition
        /// <para />
        /// Supported in WPrism only!
        /// </summary>
        TriggerAcquisition = 1038, // 0x0000040E

        /// <summary>
        /// Write the actual system date.
        /// <para />
        /// Supported in WPrism only!
        /// </summary>
        WriteDate = 1039, // 0x0000040F

        /// <summary>
        /// Write the actual system time.
        /// <para />
        /// Supported in WPrism only!
        /// </summary>
        WriteTime = 1040, // 0x00000410
    }

    /// <summary>
    /// WPrism proprietary response formats
    /// </summary>
    public enum SelmetraWPrismResponseFormat {
        /// <summary>
        /// No data.
        /// </summary>
        NoData = 0,

        /// <summary>
        /// W-Prism JSON response structure.
        /// </summary>
        JsonAscii = 1,

        /// <summary>
        /// W-Prism BINARY response structure.
        /// </summary>
        BinaryData = 2,

        /// <summary>
        /// Prism Ascii response structure.
        /// </summary>
        Ascii = 3,

        /// <summary>
        /// Prism Ascii response structure.
        /// </summary>
        Ascii1 = 4,

        /// <summary>
        /// Prism variable length block response structure.
        /// </summary>
        BlockVarLength = 5,

        /// <summary>
        /// Prism fixed length block response structure.
        /// </summary>
        BlockFixedLength = 6,

        /// <summary>
        /// Prism fixed length block response structure.
        /// </summary>
        BlockFixedLength1 = 7,

        /// <summary>
        /// Prism dirty block response structure.
        /// </summary>
        BlockDirty = 8,
    }

    /// <summary>
    /// Prism proprietary responses
    /// </summary>
    public enum SelmetraWPrismResponses {
        /// <summary>
        /// None initialized.
        /// </summary>
        None = 0,

        /// <summary>
        /// Acknowledge
        /// </summary>
        ResponseAck = 1,

        /// <summary>
        /// Not Acknowledge
        /// </summary>
        ResponseNack = 2,

        /// <summary>
        /// Trigger response to report ticket number.
        /// <para />
        /// Supported in WPrism only!
        /// </summary>
        ResponseTrigger = 50, // 0x32

        /// <summary>
        /// Returns instrument time snapshot.
        /// <para />
        /// Supported in WPrism only!
        /// </summary>
        ResponseSnapshotTime = 51, // 0x33

        /// <summary>
        /// Returns instrument screen snapshot.
        /// <para />
        /// Supported in WPrism only!
        /// </summary>
        ResponseSnapshotScreen = 52, // 0x34

        /// <summary>
        /// Returns setup data snapshot.
        /// <para />
        /// Supported in WPrism only!
        /// </summary>
        ResponseSnapshotSetup = 53, // 0x35

        /// <summary>
        /// Returns wave data snapshot.
        /// <para />
        /// Supported in WPrism only!
        /// </summary>
        ResponseSnapshotWave = 54, // 0x36

        /// <summary>
        /// Returns post data snapshot.
        /// <para />
        /// Supported in WPrism only!
        /// </summary>
        ResponsePostSnapshotSetup = 55, // 0x37

        /// <summary>
        /// Returns post data snapshot.
        /// <para />
        /// Supported in WPrism only!
        /// </summary>
        ResponsePostSnapshotWave = 56, // 0x38

        /// <summary>
        /// Returns current live readings.
        /// <para />
        /// Supported in WPrism only!
        /// </summary>
        ResponseGetLiveReadings = 57, // 0x39

        /// <summary>
        /// Ping response
        /// </summary>
        ResponsePing = 100, // 0x64

        /// <summary>
        /// Instrument SwitchOn response
        /// </summary>
        ResponseSwitchOn = 101, // 0x65

        /// <summary>
        /// Speed up communication with optimized response frames.
        /// <para />
        /// After this command response frames are returned without format headers and identifiers to speed up frame sizes.
        /// <para />
        /// Should be used with care!
        /// </summary>
        ResponseSpeedUp = 102, // 0x66

        /// <summary>
        /// Downloads block to PC with answer frame SelmetraResponses.ResponseBlock.
        /// </summary>
        ResponseBlock = 200, // 0xc8

        /// <summary>
        /// Downloads block to PC with answer frame SelmetraResponses.ProgramWaveFormBlock.
        /// </summary>
        ResponseProgramWaveFormBlock = 201, // 0xc9

        /// <summary>
        /// Downloads block to PC with answer frame SelmetraResponses.ProgramSetupBlock.
        /// </summary>
        ResponseProgramSetupBlock = 202, // 0xca

        /// <summary>
        /// Single Measurement Trigger response
        /// </summary>
        ResponseArmTrigger = 1001, // 0x000003e9

        /// <summary>
        /// Query CPL version response.
        /// </summary>
        ResponseCplVersion = 1002, // 0x000003ea

        /// <summary>
        /// Sample Hold response
        /// </summary>
        ResponseHold = 1010, // 0x000003f2

        /// <summary>
        /// Identification response
        /// </summary>
        ResponseIdentification = 1011, // 0x000003f3

        /// <summary>
        /// Instrument State response
        /// </summary>
        ResponseInstrumentStatus = 1014, // 0x000003f6

        /// <summary>
        /// Start Manual Measurement response
        /// </summary>
        ResponseKeyPress = 1016, // 0x000003f8

        /// <summary>
        /// Expects download block.
        /// </summary>
        ResponseProgramSetupPrepare = 1018, // 0x000003fa

        /// <summary>
        /// Expects download block.
        /// </summary>
        ResponseProgramWaveFormPrepare = 1020, // 0x000003fc

        /// <summary>
        /// Query Main State response
        /// </summary>
        ResponseQueryInstrument = 1021, // 0x000003fd

        /// <summary>
        /// Query Measurement response
        /// </summary>
        ResponseQueryMeasurement = 1022, // 0x000003fe

        /// <summary>
        /// Query Print Data response
        /// </summary>
        ResponseQueryPrintData = 1023, // 0x000003ff

        /// <summary>
        /// Query Active Setup response
        /// </summary>
        ResponseQueryActiveSetup = 1024, // 0x00000400

        /// <summary>
        /// Query Stored Setup response
        /// </summary>
        ResponseQueryStoredSetup = 1025, // 0x00000401

        /// <summary>
        /// Query Value response
        /// </summary>
        ResponseQueryValue = 1026, // 0x00000402

        /// <summary>
        /// Query Wave Form Admin response
        /// </summary>
        ResponseQueryWaveformAdmin = 1027, // 0x00000403

        /// <summary>
        /// Query Wave Form Data response
        /// </summary>
        ResponseQueryWaveformData = 1028, // 0x00000404

        /// <summary>
        /// Query Setup browser count response
        /// </summary>
        ResponseQueryActiveReplayScreenCount = 1032, // 0x00000408

        /// <summary>
        /// Set next Replay Index / Recalls a setup
        /// </summary>
        ResponseSetActiveReplayScreen = 1033, // 0x00000409

        /// <summary>
        /// Recall Setup response
        /// </summary>
        ResponseRecallSetup = 1034, // 0x0000040a

        /// <summary>
        /// Save Current Setup response
        /// </summary>
        ResponseSaveSetup = 1036, // 0x0000040c
    }

    /// <summary>
    /// Possible Inputs according to CPL Definition File.
    /// </summary>
    public enum TMPInput {
        /// <summary>
        /// Input A.
        /// </summary>
        INPUT_A = 0,

        /// <summary>
        /// Input B.
        /// </summary>
        INPUT_B = 1,

        /// <summary>
        /// Input Reference 1.
        /// </summary>
        INPUT_REF1 = 2,

        /// <summary>
        /// Input Reference 2.
        /// </summary>
        INPUT_REF2 = 3,

        /// <summary>
        /// Input External.
        /// </summary>
        INPUT_EXT = 4,

        /// <summary>
        /// No input.
        /// </summary>
        NO_INPUT = 5,
    }

    /// <summary>
    /// Possible presentations according to CPL Definition File.
    /// </summary>
    public enum TMPPresentation {
        /// <summary>
        /// Absolute.
        /// </summary>
        P_ABSOLUTE = 0,

        /// <summary>
        /// Relative.
        /// </summary>
        P_RELATIVE = 1,

        /// <summary>
        /// Total.
        /// </summary>
        P_TOTAL = 0,

        /// <summary>
        /// Fundamental.
        /// </summary>
        P_FUNDAMENTAL = 1,

        /// <summary>
        /// Logarithmic.
        /// </summary>
        P_LOGARITHMIC = 2,

        /// <summary>
        /// Linear.
        /// </summary>
        P_LINEAR = 4,

        /// <summary>
        /// Fahrenheit degrees.
        /// </summary>
        P_FAHRENHEIT = 6,

        /// <summary>
        /// Celsius degrees.
        /// </summary>
        P_CELSIUS = 8,

        /// <summary>
        /// Trace result bias level.
        /// </summary>
        P_BIAS_LEVEL = 9,

        /// <summary>
        /// Trace result high level.
        /// </summary>
        P_HIGH_LEVEL = 10,

        /// <summary>
        /// Trace result low level.
        /// </summary>
        P_LOW_LEVEL = 11,

        /// <summary>
        /// Trace result peak-to-peak level.
        /// </summary>
        P_PKPK_LEVEL = 12,

        /// <summary>
        /// Trace result don't care.
        /// </summary>
        P_DONT_CARE = 15,
    }

    /// <summary>
    /// Possible units according to CPL Definition File.
    /// </summary>
    public enum TMPUnits {
        /// <summary>
        /// None
        /// </summary>
        U_NONE,

        /// <summary>
        /// Volt (←V, V, VAC, VDC, EMF.)
        /// </summary>
        U_VOLT,

        /// <summary>
        /// Ampere (←Ampere)
        /// </summary>
        U_AMPERE,

        /// <summary>
        /// Ohm (Ω, R) (←Ω)
        /// </summary>
        U_OHM,

        /// <summary>
        /// Watt (W)
        /// </summary>
        U_WATT,

        /// <summary>
        /// Farad (F)
        /// </summary>
        U_FARAD,

        /// <summary>
        /// Kelvin (K)
        /// </summary>
        U_KELVIN,

        /// <summary>
        /// Second (s)
        /// </summary>
        U_SECOND,

        /// <summary>
        /// Hour (h)
        /// </summary>
        U_HOUR,

        /// <summary>
        /// Day (d, D)
        /// </summary>
        U_DAY,

        /// <summary>
        /// Hertz (Hz)
        /// </summary>
        U_HERTZ,

        /// <summary>
        /// Degree (←°)
        /// </summary>
        U_DEGREE,

        /// <summary>
        /// Degree Celsius (°C)
        /// </summary>
        U_DEGREE_CELSIUS,

        /// <summary>
        /// Degree Fahrenheit (°F)
        /// </summary>
        U_DEGREE_FAHRENHEIT,

        /// <summary>
        /// Percentage (%)
        /// </summary>
        U_PERCENTAGE,

        /// <summary>
        /// Watt at 50Ω Load
        /// </summary>
        U_DBM50,

        /// <summary>
        /// Watt at 600Ω Load
        /// </summary>
        U_DBM600,

        /// <summary>
        /// dB regarding 1V
        /// </summary>
        U_DBV,

        /// <summary>
        /// dB regarding 1A
        /// </summary>
        U_DBA,

        /// <summary>
        /// dB regarding 1W
        /// </summary>
        U_DBW,

        /// <summary>
        /// Power factor (PF)
        /// </summary>
        U_PF,

        /// <summary>
        /// Reactive power (var, VAr, Var)
        /// </summary>
        U_VAR,

        /// <summary>
        /// Apparent power (VA)
        /// </summary>
        U_VA,

        /// <summary>
        /// Round per minute (rpm, RPM) (←rpm)
        /// </summary>
        U_RPM,

        /// <summary>
        /// K-Factor (K)
        /// </summary>
        U_K_FACTOR,

        /// <summary>
        /// Total Harmonic Distortion (THD)
        /// </summary>
        U_THD,

        /// <summary>
        /// Angle (°)
        /// </summary>
        U_ANGLE,

        /// <summary>
        /// Relative regarding RMS value (%R RMS)
        /// </summary>
        U_REL_RMS,

        /// <summary>
        /// Relative regarding fundamental value (%R FUND)
        /// </summary>
        U_REL_FUND,

        /// <summary>
        /// Dummy entry (←MaxUnits)
        /// </summary>
        U_MAX_UNIT,

        /// <summary>
        /// Unit don't care
        /// </summary>
        U_DONT_CARE,
    }
}
