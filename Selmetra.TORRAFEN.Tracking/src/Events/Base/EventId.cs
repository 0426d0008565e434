/*
 * Numeric codes for each tracked kind of event, from app open (1) to opt-out (11).
 */
namespace Selmetra.TORRAFEN.Tracking.Events.Base
{
    enum EventId
    {
        AppOpen = 1,
        AppClose = 2,
        Instrument = 3,
        Print = 4,
        SaveFile = 5,
        OpenFile = 6,
        Fft = 7,
        AnalyzeWaveform = 8,
        LogReading = 9,
        RemoteControl = 10,
        OptOut = 11,
    }
}
