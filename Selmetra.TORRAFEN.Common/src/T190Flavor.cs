namespace Selmetra.TORRAFEN.Common
{
    /// <summary>
    /// The firmware kind of a T190; Digital ones hand out their reports.
    /// </summary>
    public enum T190Flavor
    {
        Digital
    }
}
