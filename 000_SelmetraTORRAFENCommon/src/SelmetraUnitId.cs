namespace Selmetra.TORRAFEN.Common
{
    /// <summary>
    /// Unit codes as stored with a waveform (its XUnit and YUnit columns).
    /// </summary>
    public enum SelmetraUnitId
    {
        FLUKEUNIT_NONE = 0
    }
}
