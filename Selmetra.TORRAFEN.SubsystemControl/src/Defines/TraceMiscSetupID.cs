namespace Selmetra.TORRAFEN.SubsystemControl.Defines
{
    /// <summary>
    /// Setup flags of a stored trace (a waveform's MiscSetup column); NORMAL is the value a new
    /// waveform gets (DatabaseControl's WaveformExtension.Initialize).
    /// </summary>
    public enum TraceMiscSetupID
    {
        NORMAL = 0
    }
}
