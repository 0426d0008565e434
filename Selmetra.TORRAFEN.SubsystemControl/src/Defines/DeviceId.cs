namespace Selmetra.TORRAFEN.SubsystemControl.Defines
{
    /// <summary>
    /// Defiens the well known names for the behaviour tree.
    /// </summary>
    public static class DeviceId
    {
        /// <summary>
        /// Device id string.
        /// </summary>
        public const string SelmetraDevice = "SelmetraDevice";
    }
}
