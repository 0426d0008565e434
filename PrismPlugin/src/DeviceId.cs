using Selmetra.TORRAFEN.Common;

namespace PrismPlugin
{
    /// <summary>
    /// These ids are the keys passed to AddDevice, Attach and GetDevice and stored in
    /// ActiveDeviceId (the ids the devices give their base class). Changing one changes every lookup.
    /// </summary>
    public static class DeviceId
    {
        public const DeviceIdLegacy SelmetraPrismDevice = DeviceIdLegacy.SelmetraPrism;
        public const DeviceIdLegacy SelmetraPrismDeviceW = DeviceIdLegacy.ID_SELMETRA_PRISM_PLUGIN;
    }
}
