namespace Selmetra.TORRAFEN.Common.Messages
{
    /// <summary>
    /// The named device has lost its instrument.
    /// </summary>
    public class DeviceDisconnectedMsg
    {
        public readonly object Device;

        public DeviceDisconnectedMsg(object device)
        {
            Device = device;
        }
    }
}
