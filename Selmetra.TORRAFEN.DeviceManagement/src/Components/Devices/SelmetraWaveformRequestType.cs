namespace Selmetra.TORRAFEN.DeviceManagement.Components.Devices
{
    /// <summary>
    /// What a waveform request (QW) or waveform programming (PW) is about, sent as one character:
    /// the waveform's administration (S) or its values (V).
    /// </summary>
    public enum SelmetraWaveformRequestType : byte
    {
        Admin = (byte)'S',
        Value = (byte)'V'
    }
}
