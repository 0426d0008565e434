/*
 * Numbers readings with explicit, sparse values, e.g. 11 for the first measurement reading and 61
 * to 76 for scope cursor readings. MeasurementReadingType.Id holds one.
 */
namespace Selmetra.TORRAFEN.SubsystemControl.Defines
{
    public enum SelmetraReadingID
    {
        None                        = 0,
        AbsoluteTime                = 1,
        MeasurementReading1OrMeterAbsoluteReading  = 11,
        MeterDeltaReading           = 19,
        ScopeMeasurementReading2    = 21,
        ScopeMeasurementReading3    = 31,
        ScopeMeasurementReading4    = 41,
        ScopeCursorAbsAmplitude1    = 61,
        ScopeCursorDeltaAmplitude   = 62,
        ScopeCursorAbsAmplitude2    = 71,
        ScopeCursorDeltaTime        = 72,
        ScopeCursorAbsAmplitudeMax  = 73,
        ScopeCursorAbsAmplitudeAvg  = 74,
        ScopeCursorAbsAmplitudeMin  = 75,
        ScopeCursorFrequency        = 76,
        // The names the data log uses: the time of a reading and its primary value
        READING_TIME                = AbsoluteTime,
        READING_PRIMARY_VALUE       = MeasurementReading1OrMeterAbsoluteReading
    }
}
