namespace Selmetra.TORRAFEN.DeviceManagement.Components.Devices
{
    /// <summary>
    /// The data part of a waveform request (QW), sent as one character: its values (V).
    /// </summary>
    public enum SelmetraWaveformRequestDataType : byte
    {
        Value = (byte)'V'
    }
}
