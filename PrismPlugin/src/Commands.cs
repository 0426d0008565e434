/*
 * Makes each SelmetraPrismCommands value that the device code uses into a long constant. Each
 * constant is cast from its enum member, so it always carries that member's value. Where the two
 * names differ, the constant keeps the device's name and the enum member tells what the command
 * does.
 */
namespace PrismPlugin
{
    /// <summary>
    /// Command ids SelmetraPrismDevice sends under these names: the SelmetraPrismCommands values
    /// that SelmetraPrismProtocol's command table holds.
    /// </summary>
    public static class Commands
    {
        public const long PING = (long)SelmetraPrismCommands.Ping;
        public const long IDENTIFICATION = (long)SelmetraPrismCommands.Identification;
        public const long INSTRUMENT_STATUS = (long)SelmetraPrismCommands.InstrumentStatus;
        public const long KEY_PRESS = (long)SelmetraPrismCommands.KeyPress;
        public const long QUERY_MEASUREMENT = (long)SelmetraPrismCommands.QueryMeasurement;
        public const long QUERY_INSTRUMENT = (long)SelmetraPrismCommands.QueryInstrument;
        /// <summary>
        /// This is the setup in use on the instrument; QUERY_INTERNAL_SETUP below maps to the
        /// stored one.
        /// </summary>
        public const long QUERY_SETUP = (long)SelmetraPrismCommands.QueryActiveSetup;
        public const long QUERY_INTERNAL_SETUP = (long)SelmetraPrismCommands.QueryStoredSetup;
        public const long QUERY_DRIVE_INFO = (long)SelmetraPrismCommands.QueryDriveInfo;
        /// <summary>
        /// Loading a configuration is the enum's setup recall.
        /// </summary>
        public const long REQ_LOAD_CONFIGURATION = (long)SelmetraPrismCommands.RecallSetup;
        public const long REQ_PROG_SETUP_PREP = (long)SelmetraPrismCommands.ProgramSetupPrepare;
        public const long PROG_SETUP_BLOCK = (long)SelmetraPrismCommands.ProgramSetupBlock;
        public const long REQ_PROG_WAVEFORM_PREP = (long)SelmetraPrismCommands.ProgramWaveFormPrepare;
        /// <summary>
        /// Replay frames here are the enum's replay screens.
        /// </summary>
        public const long REQ_ACTIVE_REPLAY_FRAME_COUNT = (long)SelmetraPrismCommands.QueryActiveReplayScreenCount;
        public const long SET_ACTIVE_REPLAY_FRAME = (long)SelmetraPrismCommands.SetActiveReplayScreen;
    }
}
