namespace Selmetra.TORRAFEN.DeviceManagement.Components.Devices
{
    /// <summary>
    /// Image option asked of a T190 (before Series3) in the print-data (QP) request.
    /// </summary>
    public enum SelmetraGraphicsImageOption : byte
    {
        Standard = (byte)'0'
    }
}
