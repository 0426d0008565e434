namespace Selmetra.TORRAFEN.SubsystemControl.Defines
{
    /// <summary>
    /// Explicit 10 restarts numbering, so ScopeRecordMode is 11 and TrendPlotMeterMode is 12.
    /// </summary>
    public enum SelmetraInstrumentModeID
    {
        Undefined,
        ScopeMode,
        MeterMode,
        TrendPlotScopeMode = 10,
        ScopeRecordMode,
        TrendPlotMeterMode,
        // modes of the Prism plug-in's instruments, as they report them: the Prism (serial)
        FAULT_TRAP_MODE = 20,
        RANGE_CHECK_MODE,
        REPLAY_MODE,
        // and the Wi-Fi Prism
        Acquisition = 30,
        VibWaveform,
        VibTrending,
        LoopWaveform,
        LoopTrending,
        VibLoopWaveform,
        VibLoopTrending
    }
}
