namespace Selmetra.TORRAFEN.Common
{
    /// <summary>
    /// How a division size is put on the 1-2-5 steps: the closest step, or the step above (more below).
    /// </summary>
    public enum YScaleBookmarkMode
    {
        Closest,
        Increment,
        // The modes the user interface asks for: Model and Clipboard the closest step, Squeeze the
        // step above (the trace shrinks), Inflate the step below (it grows), RoundUp the smallest
        // step not below the size (the data fits)
        Model = Closest,
        Clipboard = Closest,
        Squeeze = Increment,
        Inflate = 2,
        RoundUp = 3
    }
}
