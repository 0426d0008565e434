namespace Selmetra.TORRAFEN.DatabaseControl
{
    /// <summary>
    /// Identifiers for stored traces; the numeric values are kept as they stand, so existing
    /// records and callers keep matching.
    /// </summary>
    public enum SelmetraWaveformID
    {
        None = 0,
        ScopeTraceA = 10,
        ScopeTraceB = 20,
        ScopeTraceC = 50,
        ScopeTraceD = 60,
        PersistenceTraceA = 12,
        PersistenceTraceB = 22,
        PersistenceTraceC = 52,
        PersistenceTraceD = 62,
        ReferenceTraceA = 13,
        ReferenceTraceB = 23,
        ReferenceTraceC = 53,
        ReferenceTraceD = 63,
        SpectrumTraceA = 14,
        SpectrumTraceB = 24,
        SpectrumTraceC = 54,
        SpectrumTraceD = 64,
        TrendTraceReadingA = 11,
        TrendTraceReadingB = 21,
        TrendTraceReadingC = 51,
        TrendTraceReadingD = 61,
        TrendTraceReadingABorCDVirtual = 16080,
        TrendTraceReadingBAorDCVirtual = 16081,
        // The names the CSV and the older file formats use for the same traces
        INPUTA = ScopeTraceA, INPUTB = ScopeTraceB, INPUTC = ScopeTraceC, INPUTD = ScopeTraceD,
        TREND_PLOT_A = TrendTraceReadingA, TREND_PLOT_B = TrendTraceReadingB, TREND_PLOT_C = TrendTraceReadingC, TREND_PLOT_D = TrendTraceReadingD,
        TREND_PLOT_AB = TrendTraceReadingABorCDVirtual, TREND_PLOT_BA = TrendTraceReadingBAorDCVirtual,
        PERSISTANCE_PLOT_A = PersistenceTraceA, PERSISTANCE_PLOT_B = PersistenceTraceB, PERSISTANCE_PLOT_C = PersistenceTraceC, PERSISTANCE_PLOT_D = PersistenceTraceD,
        REFERENCE_A = ReferenceTraceA, REFERENCE_B = ReferenceTraceB, REFERENCE_C = ReferenceTraceC, REFERENCE_D = ReferenceTraceD,
        TraceA = ScopeTraceA, TraceB = ScopeTraceB, TraceC = ScopeTraceC, TraceD = ScopeTraceD,
        TraceAEnvelope = PersistenceTraceA, TraceBEnvelope = PersistenceTraceB, TraceCEnvelope = PersistenceTraceC, TraceDEnvelope = PersistenceTraceD,
        // The names the save-reference dialog uses: the channel's final (scope) trace and the
        // instrument's reference memories 1 to 4
        Unknown = None,
        WaveformAFinal = ScopeTraceA, WaveformBFinal = ScopeTraceB, WaveformCFinal = ScopeTraceC, WaveformDFinal = ScopeTraceD,
        Reference1 = ReferenceTraceA, Reference2 = ReferenceTraceB, Reference3 = ReferenceTraceC, Reference4 = ReferenceTraceD,
        // Traces of other instrument kinds (calibrator, DMM, network) that the analyse view's data
        // block names; no decoder here makes them, so their numbers are only kept apart from the others
        CalibratorCurrentA = 20000, CalibratorCurrentB, CalibratorOutput, CalibratorSense, CalibratorVoltageA, CalibratorVoltageB,
        CalibratorVoltageHighSense, CalibratorVoltageLowSense, CalibratorReference,
        DmmCalibration, DmmCopy, DmmData, DmmFrequency, DmmFrequencyRef, DmmInputCalibration, DmmInput, DmmReference,
        EthernetCopy, EthernetData, EthernetReference, EthernetCalibration, NetworkSideA, NetworkSideB,
    }

    /// <summary>
    /// Channel numbering here starts at one with None as zero, unlike SourceChannelID, which starts
    /// at zero.
    /// </summary>
    public enum SelmetraSourceChannelID
    {
        None = 0,
        InputA = 1,
        InputB = 2,
        InputC = 3,
        InputD = 4,
        InputExt = 5,
        InputABorCD = 12,
        InputBAorDC = 21
    }


    public enum SourceChannelID
    {
        InputA = 0,
        InputB = 1,
        InputC = 2,
        InputD = 3,
        InputExt = 4,
        InputABorCD = 5,
        InputBAorDC = 6,
        // The names the CSV and the older file formats use for the same channels
        A = InputA, B = InputB, C = InputC, D = InputD, AB = InputABorCD, BA = InputBAorDC,
        Ch1 = InputA, Ch2 = InputB, Ch3 = InputC, Ch4 = InputD,
        // Channels the chart colours list with channel A's; no decoder here makes them, so their
        // numbers are only kept apart from the others
        InternalOne = 100, InternalTwo = 101, Invalid = -1,
    }


    /// <summary>
    /// Values are not contiguous; the number of packed floats per sample for each kind comes from
    /// NumberOfValuesPerSample.
    /// </summary>
    public enum TraceType
    {
        Undefined = -1,
        Waveform = 0,
        Envelope = 4,
        MinMaxAvg = 6,
        MinMax = 7,
        // Kinds the chart lists as not drawn; no decoder here makes them, so their numbers are only
        // kept apart from the others
        Multiacquire = 100,
        Spectre = 101,
        Fft = 102,
        LoggingSnapshot = 103
    }
}
