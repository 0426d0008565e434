namespace Selmetra.TORRAFEN.SubsystemControl.Defines
{
    /// <summary>
    /// The chart a stored trace is drawn as (a waveform's TraceType column): MAIN is the plain
    /// waveform, one value per sample (DatabaseControl's TraceType.Waveform).
    /// </summary>
    public enum TraceChartID
    {
        MAIN = 0
    }
}
