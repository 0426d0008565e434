namespace Selmetra.TORRAFEN.Common
{
    /// <summary>
    /// How a division size is put on the 1-2-5 steps: the closest step, or the step above.
    /// </summary>
    public enum YScaleBookmarkMode
    {
        Closest,
        Increment
    }
}
