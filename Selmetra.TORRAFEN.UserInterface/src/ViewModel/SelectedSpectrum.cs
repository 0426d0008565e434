namespace Selmetra.TORRAFEN.UserInterface.ViewModel
{
    /// <summary>
    /// What the FFT chart shows: the real spectrum or the harmonics (the X axis then counts
    /// harmonics of the fundamental frequency).
    /// </summary>
    public enum SelectedSpectrum
    {
        Real,
        Harmonics
    }
}
