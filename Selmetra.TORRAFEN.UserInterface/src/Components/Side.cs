namespace Selmetra.TORRAFEN.UserInterface.Components
{
    /// <summary>
    /// The side of the chart a waveform's Y axis (and its channel buttons, cursor) belongs to: the
    /// first snapshot's waveforms go left, the second snapshot's right.
    /// </summary>
    public enum Side
    {
        Left,
        Right
    }
}
