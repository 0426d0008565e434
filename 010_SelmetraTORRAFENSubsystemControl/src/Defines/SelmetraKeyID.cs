namespace Selmetra.TORRAFEN.SubsystemControl.Defines
{
    /// <summary>
    /// Explicit key codes with gaps at 2 and 22, so a value has to be sent exactly as listed. The
    /// USER01 to USER20 keys run without gaps from 38 to 57, so USERn is 37 + n. Entries are
    /// matched by value, not by position.
    /// </summary>
    public enum SelmetraKeyID
    {
        None            = 0,
        CursorDown      = 1,
        Replay          = 3,
        AttenuatorV     = 4,
        Meter           = 5,
        MoveDown        = 6,
        MoveLeft        = 7,
        MoveRight       = 8,
        HoldRun         = 9,
        User            = 10, // Before: Setup
        A               = 11,
        MoveUp          = 12,
        TimebaseS       = 13,
        TimebaseNS      = 14,
        AutoManual      = 15,
        Save            = 16,
        AttenuatorMV    = 17,
        B               = 18,
        C_Trigger       = 19,
        D               = 20,
        Trigger         = 21,
        Recorder        = 23,
        Enter           = 24,
        CursorUp        = 25,
        CursorRight     = 26,
        Zoom            = 27,
        CursorLeft      = 28,
        Scope           = 29,
        F2              = 30,
        F3              = 31,
        F4              = 32,
        Cursor          = 33,
        Clear           = 34,
        F1              = 35,
        Back            = 36,
        WiFi            = 37,
        USER01          = 38,
        USER02          = 39,
        USER03          = 40,
        USER04          = 41,
        USER05          = 42,
        USER06          = 43,
        USER07          = 44,
        USER08          = 45,
        USER09          = 46,
        USER10          = 47,
        USER11          = 48,
        USER12          = 49,
        USER13          = 50,
        USER14          = 51,
        USER15          = 52,
        USER16          = 53,
        USER17          = 54,
        USER18          = 55,
        USER19          = 56,
        USER20          = 57,
        NONE            = None
    }
}
