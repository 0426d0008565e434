namespace Selmetra.TORRAFEN.Common
{
    /// <summary>
    /// Unit codes as stored with a waveform (its XUnit and YUnit columns), the instrument's codes:
    /// 0 none, 1 volt, ..., 7 seconds, 8 hours, 9 days (see SelmetraUnit for all of them).
    /// </summary>
    public enum SelmetraUnitId
    {
        FLUKEUNIT_NONE = 0,
        VOLT = 1,
        U_TIME = 7,
        U_HR = 8,
        U_DAYS = 9,
        // The names the user interface uses for the same codes (10 is hertz, see SelmetraUnit).
        Second = U_TIME,
        Time = U_TIME,
        Hz = 10,
        Frequency = Hz,
        Unknown = FLUKEUNIT_NONE
    }
}
