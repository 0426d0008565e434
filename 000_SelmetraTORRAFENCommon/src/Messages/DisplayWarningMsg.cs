using System;

namespace Selmetra.TORRAFEN.Common.Messages
{
    /// <summary>
    /// Sent on the default messenger to show a warning dialog: MessageKey is the translation key
    /// of the text, Error (if any) is appended to it.
    /// </summary>
    public class DisplayWarningMsg
    {
        public DisplayWarningMsg(string messageKey, Exception error = null)
        {
            MessageKey = messageKey;
            Error = error;
        }

        public string MessageKey { get; }

        public Exception Error { get; }
    }
}
