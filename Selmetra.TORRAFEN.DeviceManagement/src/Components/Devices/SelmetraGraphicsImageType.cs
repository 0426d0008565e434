namespace Selmetra.TORRAFEN.DeviceManagement.Components.Devices
{
    /// <summary>
    /// Image format asked of a T190 (before Series3) in the print-data (QP) request.
    /// </summary>
    public enum SelmetraGraphicsImageType : byte
    {
        VectorMap = (byte)'B'
    }
}
