namespace Selmetra.TORRAFEN.SubsystemControl.Defines
{
    /// <summary>
    /// Sample values that mark a stored sample as overload, underload or invalid (a waveform's
    /// OverLoad, UnderLoad and Invalid columns): the int extremes, as a new waveform gets them
    /// (DatabaseControl's WaveformExtension.Initialize), so no real reading is taken for a marker.
    /// </summary>
    public enum SelmetraValues
    {
        ValueOutOfRange = int.MaxValue,
        ValueUnderRange = int.MinValue,
        ValueInvalid = int.MaxValue
    }
}
