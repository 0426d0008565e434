namespace Selmetra.TORRAFEN.SubsystemControl.Defines
{
    /// <summary>
    /// A second key numbering with different values for the same keys, e.g. Enter is 4 here but 24
    /// in SelmetraKeyID, so codes must be mapped between the two enums, not cast directly.
    /// </summary>
    public enum SelmetraKeyID3
    {
        MoveDown        = 1,
        MoveUp          = 2,
        B               = 3, // Alternative key of "D" in Meter Mode
        Enter           = 4,
        F2              = 5,
        CursorDown      = 6,
        MoveLeft        = 7,
        TimebaseS       = 8,
        CTrigger        = 9,
        CursorUp        = 10,
        F3              = 11,
        MoveRight       = 12,
        TimebaseNs      = 13,
        D               = 14, // Only available in Meter Mode
        CursorRight     = 15,
        F4              = 16,
        Replay          = 17,
        HoldRun         = 18,
        Auto            = 19,
        Trigger         = 20,
        Zoom            = 21,
        Cursor          = 22,
        AttenuatorV     = 23,
        User            = 24, // before: Setup
        SavePrint       = 25,
        CursorLeft      = 26,
        Clear           = 27,
        Meter           = 28,
        A               = 29,
        AttenuatorMv    = 30,
        Recorder        = 31,
        Scope           = 32,
        F1              = 33,
        Wifi            = 34
    }
}
