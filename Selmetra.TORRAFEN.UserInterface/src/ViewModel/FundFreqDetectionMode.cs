namespace Selmetra.TORRAFEN.UserInterface.ViewModel
{
    /// <summary>
    /// How the FFT chart finds the fundamental frequency: from the signal's period, from the
    /// spectrum's peak, or as set by hand.
    /// </summary>
    public enum FundFreqDetectionMode
    {
        PeriodDetection,
        Spectrum,
        Custom
    }
}
