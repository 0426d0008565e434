namespace Selmetra.TORRAFEN.Common
{
    /// <summary>
    /// The protocol an instrument is spoken to in.
    /// </summary>
    public enum ProtocolType
    {
        Tcpip,
        Http
    }
}
