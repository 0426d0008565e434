namespace Selmetra.TORRAFEN.Common
{
    /// <summary>
    /// How an instrument is connected.
    /// </summary>
    public enum ConnectionType
    {
        USB,
        WiFi
    }
}
