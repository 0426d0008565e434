namespace Selmetra.TORRAFEN.DeviceManagement.Components.Devices
{
    /// <summary>
    /// The data part of a waveform request (QW): its values; sent as one character.
    /// </summary>
    public enum SelmetraWaveformRequestDataType : byte
    {
        Value = (byte)'1'
    }
}
