namespace Selmetra.TORRAFEN.DeviceManagement.Components.Devices
{
    /// <summary>
    /// Single bytes that delimit parts of a T190 command.
    /// </summary>
    public enum FrameDelimiter : byte
    {
        /// <summary>
        /// Ends a command (Protocol.Pmt).
        /// </summary>
        CarriageReturn = 13,

        /// <summary>
        /// Follows the "#0" header of a binary block sent to the instrument, before its length.
        /// </summary>
        StartOfArbitraryBinary = 0x81
    }
}
