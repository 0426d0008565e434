namespace Selmetra.TORRAFEN.DeviceManagement.Components.Devices
{
    /// <summary>
    /// What a waveform request (QW) or waveform programming (PW) is about: the waveform's
    /// administration or its values; sent as one character.
    /// </summary>
    public enum SelmetraWaveformRequestType : byte
    {
        Admin = (byte)'0',
        Value = (byte)'1'
    }
}
