namespace Selmetra.TORRAFEN.DeviceManagement.Components.Devices
{
    /// <summary>
    /// State a detector reports when it is started; the outcome of the scan follows by event.
    /// </summary>
    public enum DeviceId3Status
    {
        Detecting
    }
}
