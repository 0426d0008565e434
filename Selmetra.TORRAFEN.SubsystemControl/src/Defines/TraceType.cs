/*
 * Undefined is -1, so an unset TraceType defaults to Waveform.
 */
namespace Selmetra.TORRAFEN.SubsystemControl.Defines
{
    public enum TraceType
    {
        Undefined = -1,
        Waveform = 0,
        Envelope = 4,
        MinAvgMax = 6,
        MinMaxUnknown = 7        
    }
}
