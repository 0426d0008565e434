namespace Selmetra.TORRAFEN.Common
{
    /// <summary>
    /// Generation of a T190 instrument.
    /// </summary>
    public enum T190Series
    {
        Series2,
        Series3
    }
}
