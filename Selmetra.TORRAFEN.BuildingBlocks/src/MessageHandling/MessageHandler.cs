using Selmetra.TORRAFEN.BuildingBlocks.Exceptions;
using Selmetra.TORRAFEN.BuildingBlocks.Identification;

namespace Selmetra.TORRAFEN.BuildingBlocks.MessageHandling
{
    /// <summary>
    /// Buttons to be presented in the message dialog.
    /// </summary>
    /// <MetaDataID>{968b7C56-bfcf-46a8-a5a8-1580f27bc9e6}</MetaDataID>
    public enum MessageButtons
    {
        /// <summary>
        /// OK only
        /// </summary>
        OK = 0,
        /// <summary>
        /// OK and Cancel
        /// </summary>
        OKCancel,
        /// <summary>
        /// Abort, Retry, Ignore
        /// </summary>
        AbortRetryIgnore,
        /// <summary>
        /// Yes, No, Cancel
        /// </summary>
        YesNoCancel,
        /// <summary>
        /// Yes and No
        /// </summary>
        YesNo,
        /// <summary>
        /// Retry and Cancel
        /// </summary>
        RetryCancel,
        /// <summary>
        /// No choice asked, only to be acknowledged: shown as OK (a message box needs a button)
        /// </summary>
        None = OK
    }

    /// <summary>
    /// Icons to be present along with the message.
    /// </summary>
    /// <MetaDataID>{594BB553-8F07-4140-8CF0-7D7551072F4A}</MetaDataID>
    public enum MessageIcon
    {
        /// <summary>
        /// No icon
        /// </summary>
        None = 0,
        /// <summary>
        /// Hand, Stop, and Error icon
        /// </summary>
        Error = 0x00000010,
        /// <summary>
        /// Hand and Stop are aliases with the same value as Error. Enum.ToString and switch
        /// statements cannot tell them apart, and the switch cases would be duplicates.
        /// </summary>
        Hand = 0x00000010,
        Stop = 0x00000010,
        /// <summary>
        /// Question icon
        /// </summary>
        Question = 0x00000020,
        /// <summary>
        /// Warning, and Exclamation icon
        /// </summary>
        Exclamation = 0x00000030,
        /// <summary>
        /// Warning is an alias with the same value as Exclamation.
        /// </summary>
        Warning = 0x00000030,
        /// <summary>
        /// Asterisk and Information icon
        /// </summary>
        Information = 0x00000040,
        /// <summary>
        /// Asterisk is an alias with the same value as Information.
        /// </summary>
        Asterisk = 0x00000040
    }
    /// <summary>
    /// Indicates the result of the message
    /// </summary>
    /// <MetaDataID>{588753AE-8FD5-4d82-9E7F-E81BC5E54220}</MetaDataID>
    public enum MessageResult
    {
        /// <summary>
        /// Nothing returned. Message box window was closed by some other way. No button was pressed
        /// </summary>
        None = 0,
        /// <summary>
        /// User pressed the OK button
        /// </summary>
        OK = 1,
        /// <summary>
        /// Messge box was cancelled by the user
        /// </summary>
        Cancel = 2,
        /// <summary>
        /// User pressed the Abort button
        /// </summary>
        Abort = 3,
        /// <summary>
        /// User pressed the Retry button
        /// </summary>
        Retry = 4,
        /// <summary>
        /// User pressed the Ignore button
        /// </summary>
        Ignore = 5,
        /// <summary>
        /// User pressed the Yes button
        /// </summary>
        Yes = 6,
        /// <summary>
        /// User pressed the No button
        /// </summary>
        No = 7
    }
}
