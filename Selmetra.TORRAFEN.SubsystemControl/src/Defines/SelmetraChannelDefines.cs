/*
 * Numbers the input channels and the per-channel waveform traces with explicit integer values.
 */
namespace Selmetra.TORRAFEN.SubsystemControl.Defines
{
    public enum SelmetraSourceChannelID
    {
        None = 0,
        VoltageChannelInputA = 1,
        AmpereChannelInputB = 2,
        VoltageChannelInputC = 3,
        AmpereChannelInputD = 4,
        InputExt = 5,
        /// <summary>
        /// Values 6 to 11 are unused, so this enum cannot be indexed as a dense range.
        /// </summary>
        InputAB = 12,
        InputBA = 21
    }

    public enum SelmetraWaveformID
    {
        None = 0,
        //Channel A
        ScopeTraceA = 10,
        TrendTraceReading1 = 11,
        PersistenceTraceA = 12,
        ReferenceTraceA = 13,
        /// <summary>
        /// In each channel block the ones digit gives the trace kind, so SpectrumTraceA = 14 and
        /// SpectrumTraceD = 64 share digit 4.
        /// </summary>
        SpectrumTraceA = 14,

        //Channel B
        ScopeTraceB = 20,
        TrendTraceReading2 = 21,
        PersistenceTraceB = 22,
        ReferenceTraceB = 23,
        SpectrumTraceB = 24,

        //Channel C
        ScopeTraceC = 50,
        TrendTraceReading3 = 51,
        PersistenceTraceC = 52,
        ReferenceTraceC = 53,
        SpectrumTraceC = 54,

        //Channel D
        ScopeTraceD = 60,
        TrendTraceReading4 = 61,
        PersistenceTraceD = 62,
        ReferenceTraceD = 63,
        SpectrumTraceD = 64
    }

}
