namespace Selmetra.TORRAFEN.Common
{
    /// <summary>
    /// Which detector found an instrument; DetectorNotInit while none has.
    /// </summary>
    public enum DeviceDetectorId
    {
        DetectorNotInit,
        SelmetraDevice,
        Hybrid,
        Http,
        Prism
    }
}
