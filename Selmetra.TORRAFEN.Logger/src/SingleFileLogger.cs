/*
 * Logger bound to one context string and a shared SingleFileLog. Each method forwards to
 * SingleFileLog.Write with its own fixed level, passing a null exception for message-only
 * overloads. Nothing is filtered by level.
 */
using System;

namespace Selmetra.TORRAFEN.Logger
{
    internal class SingleFileLogger : ILogger
    {
        /// <summary>
        /// As built by SingleFileFactory, either a type's full name or "property=value"; it is
        /// printed in parentheses after every message.
        /// </summary>
        private readonly string context;
        private readonly SingleFileLog log;

        public SingleFileLogger(string context, SingleFileLog log)
        {
            this.context = context;
            this.log = log;
        }

        public bool IsEnabled(LogEventLevel level)
        {
            return true; // no level control
        }

        public void Verbose(string message)
        {
            this.log.Write(context, LogEventLevel.Verbose, null, message);
        }

        /// <summary>
        /// With the default null message, the entry has an empty message before the context, and
        /// the exception text follows on the next line.
        /// </summary>
        public void Debug(Exception error, string message = null)
        {
            this.log.Write(context, LogEventLevel.Debug, error, message);
        }

        public void Debug(string message)
        {
            this.log.Write(context, LogEventLevel.Debug, null, message);
        }

        public void Information(string message)
        {
            this.log.Write(context, LogEventLevel.Information, null, message);
        }

        public void Warning(Exception error, string message = null)
        {
            this.log.Write(context, LogEventLevel.Warning, error, message);
        }

        public void Warning(string message)
        {
            this.log.Write(context, LogEventLevel.Warning, null, message);
        }

        public void Error(Exception error, string message = null)
        {
            log.Write(context, LogEventLevel.Error, error, message);
        }

        public void Error(string message)
        {
            this.log.Write(context, LogEventLevel.Error, null, message);
        }

        public void Fatal(Exception error, string message = null)
        {
            this.log.Write(context, LogEventLevel.Fatal, error, message);
        }

        public void Fatal(string message)
        {
            this.log.Write(context, LogEventLevel.Fatal, null, message);
        }

        /// <summary>
        /// The only overload whose level comes from the caller; values without a level code, such
        /// as Disabled, make SingleFileLog.Write throw before anything is written.
        /// </summary>
        public void Write(LogEventLevel level, string message)
        {
            this.log.Write(context, level, null, message);
        }
    }
}
