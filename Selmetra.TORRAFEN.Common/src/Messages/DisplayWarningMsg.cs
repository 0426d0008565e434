using System;

namespace Selmetra.TORRAFEN.Common.Messages
{
    /// <summary>
    /// Asks the user interface to show the warning its translation key names, with the error's
    /// message when there is one.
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
