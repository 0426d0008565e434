namespace Selmetra.TORRAFEN.SubsystemControl.Defines
{
    /// <summary>
    /// Well known names for all available data subsets
    /// </summary>
    public static class DataId
    {
        /// <summary>
        /// Defiens the setup.
        /// </summary>
        public const string Setup = "Setup";

        /// <summary>
        /// Defiens the screen.
        /// </summary>
        public const string Screen = "Screen";

        /// <summary>
        /// Defiens the waveform a.
        /// </summary>
        public const string WaveformA = "WaveformA";

        /// <summary>
        /// Defiens the waveform a persisence.
        /// </summary>
        public const string WaveformAPersistence = "WaveformAPersistence";

        /// <summary>
        /// Defiens the waveform a reference.
        /// </summary>
        public const string WaveformAReference = "WaveformAReference";

        /// <summary>
        /// Defiens the waveform b.
        /// </summary>
        public const string WaveformB = "WaveformB";

        /// <summary>
        /// Defines the waveform b persisence.
        /// </summary>
        public const string WaveformBPersistence = "WaveformBPersistence";

        /// <summary>
        /// Defines the waveform b reference.
        /// </summary>
        public const string WaveformBReference = "WaveformBReference";

        /// <summary>
        /// Defines the waveform c.
        /// </summary>
        public const string WaveformC = "WaveformC";

        /// <summary>
        /// Defines the waveform c persitence.
        /// </summary>
        public const string WaveformCPersistence = "WaveformCPersistence";

        /// <summary>
        /// Defines the waveform c reference.
        /// </summary>
        public const string WaveformCReference = "WaveformCReference";

        /// <summary>
        /// Defiens the waveform d.
        /// </summary>
        public const string WaveformD = "WaveformD";

        /// <summary>
        /// Defines the waveform  persistance.
        /// </summary>
        public const string WaveformDPersistence = "WaveformDPersistence";

        /// <summary>
        /// Defines the waveform d reference.
        /// </summary>
        public const string WaveformDReference = "WaveformDReference";

        /// <summary>
        /// Defiens the snapshot info.
        /// </summary>
        public const string SnapShotInfo = "SnapShotInfo";

        /// <summary>
        /// Defiens the mearuement info.
        /// </summary>
        public const string MeasurementInfo = "MeasurementInfo";

        /// <summary>
        /// Defines a trend trace reading
        /// </summary>
        public const string TrendTraceReading1 = "TrendTraceReading1";

        /// <summary>
        /// Defines a trend trace reading
        /// </summary>
        public const string TrendTraceReading2 = "TrendTraceReading2";

        /// <summary>
        /// Defines a trend trace reading
        /// </summary>
        public const string TrendTraceReading3 = "TrendTraceReading3";

        /// <summary>
        /// Defines a trend trace reading
        /// </summary>
        public const string TrendTraceReading4 = "TrendTraceReading4";
    }
}
