namespace PrismPlugin
{
    /// <summary>
    /// These strings are the keys passed to AddDevice, Attach and GetDevice and stored in
    /// ActiveDeviceID. Changing one changes every lookup.
    /// </summary>
    public static class DeviceId
    {
        public const string SelmetraPrismDevice = "SelmetraPrismDevice";
        public const string SelmetraPrismDeviceW = "SelmetraPrismDeviceW";
    }
}
