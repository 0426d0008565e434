/*
 * Logger whose every method returns without doing anything, handed out once logging is disabled.
 */
using System;

namespace Selmetra.TORRAFEN.Logger
{
    internal class NullLogger : ILogger
    {
        private readonly string context;

        public NullLogger(string context)
        {
            this.context = context;
        }

        /// <summary>
        /// Reports every level as enabled even though nothing is written, so callers that check
        /// before building a costly message still build it.
        /// </summary>
        public bool IsEnabled(LogEventLevel level)
        {
            return true;
        }

        public void Verbose(string message)
        {
            
        }

        public void Debug(Exception error, string message = null)
        {
        }

        public void Debug(string message)
        {
        }

        public void Information(string message)
        {
        }

        public void Warning(Exception error, string message = null)
        {
        }

        public void Warning(string message)
        {
        }

        public void Error(Exception exception, string message = null)
        {
        }

        public void Error(string message)
        {
        }

        public void Fatal(Exception exception, string message = null)
        {
        }

        public void Fatal(string message)
        {
        }

        /// <summary>
        /// Accepts any level value, including ones the other loggers here reject, since nothing is
        /// converted or formatted.
        /// </summary>
        public void Write(LogEventLevel level, string message)
        {
        }
    }
}
