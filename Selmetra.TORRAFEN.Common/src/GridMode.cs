namespace Selmetra.TORRAFEN.Common
{
    /// <summary>
    /// What is drawn over the waveform chart: nothing, the grid, the axes, or both.
    /// </summary>
    public enum GridMode
    {
        None,
        Grid,
        Axis,
        Both
    }
}
