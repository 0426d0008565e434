namespace Selmetra.TORRAFEN.SubsystemControl.Defines
{
    /// <summary>
    /// Result of a stored trace (a waveform's TraceResult column); VALID is the value a new waveform
    /// gets (DatabaseControl's WaveformExtension.Initialize).
    /// </summary>
    public enum TraceResultID
    {
        VALID = 1
    }
}
