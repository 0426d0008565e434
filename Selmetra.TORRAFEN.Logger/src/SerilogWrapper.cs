/*
 * Adapts a Serilog logger to this library's ILogger by forwarding each call with the same
 * exception and message. The level is converted through SerilogLevelWrapper.Decode only where one
 * is passed in. Serilog treats each message as a message template, so text in braces is read as a
 * property placeholder.
 */
using System;
using Serilog;
using S = Serilog.Events.LogEventLevel;

namespace Selmetra.TORRAFEN.Logger
{
    internal class SerilogWrapper : ILogger
    {
        private readonly Serilog.ILogger serilog;

        public SerilogWrapper(Serilog.ILogger serilog)
        {
            this.serilog = serilog;
        }

        /// <summary>
        /// Decode throws for Disabled, so asking about that level raises
        /// ArgumentOutOfRangeException instead of returning false.
        /// </summary>
        public bool IsEnabled(LogEventLevel level)
        {
            return serilog.IsEnabled(SerilogLevelWrapper.Decode(level));
        }

        public void Verbose(string message)
        {
            serilog.Verbose(message);
        }

        public void Debug(Exception error, string message = null)
        {
            serilog.Debug(error, message);
        }

        public void Debug(string message)
        {
            serilog.Debug(message);
        }

        public void Information(string message)
        {
            serilog.Information(message);
        }

        public void Warning(Exception error, string message = null)
        {
            serilog.Warning(error, message);
        }

        public void Warning(string message)
        {
            serilog.Warning(message);
        }

        public void Error(Exception exception, string message = null)
        {
            serilog.Error(exception, message);
        }

        public void Error(string message)
        {
            serilog.Error(message);
        }

        public void Fatal(Exception exception, string message = null)
        {
            serilog.Fatal(exception, message);
        }

        public void Fatal(string message)
        {
            serilog.Fatal(message);
        }

        /// <summary>
        /// LogQueueTask drains into this method, so an unmappable level there surfaces as an error
        /// logged by its loop.
        /// </summary>
        public void Write(LogEventLevel level, string message)
        {
            serilog.Write(SerilogLevelWrapper.Decode(level), message);
        }
    }
}
