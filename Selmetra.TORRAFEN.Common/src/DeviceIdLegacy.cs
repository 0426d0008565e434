namespace Selmetra.TORRAFEN.Common
{
    /// <summary>
    /// Which device a detector found, and the key under which the device management holds that
    /// device; NULL while no device is active.
    /// </summary>
    public enum DeviceIdLegacy
    {
        NULL,
        T190,
        T190Http,
        SelmetraPrism,
        ID_SELMETRA_PRISM_PLUGIN
    }
}
