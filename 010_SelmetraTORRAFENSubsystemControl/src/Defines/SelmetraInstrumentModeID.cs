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
        TrendPlotMeterMode
    }
}
