namespace Selmetra.TORRAFEN.Common
{
    /// <summary>
    /// What is printed: a snapshot's screen, a waveform, the screen dumps, or screens as a report.
    /// </summary>
    public enum PrintType
    {
        SingleSnapshot,
        SingleWaveform,
        ScreenDump,
        ScreenReport
    }
}
