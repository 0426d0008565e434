namespace Selmetra.TORRAFEN.SubsystemControl.Classes
{
    /// <summary>
    /// normal, average and envelope is an indication of what kind of measurement is shown
    /// </summary>
    public enum TraceProcess : byte
    {
        /// <summary>
        /// Byte-sized and starts at 1, so 0 is not a defined process.
        /// </summary>
        Normal = 1,
        Average = 2,
        Envelope = 3
    }
}
