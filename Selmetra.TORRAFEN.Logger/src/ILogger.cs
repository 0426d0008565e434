using System;

namespace Selmetra.TORRAFEN.Logger
{
    /// <summary>
    /// Logging abstraction implemented by SerilogWrapper, NullLogger and SingleFileLogger.
    /// </summary>
    public interface ILogger
    {
        bool IsEnabled(LogEventLevel level);
        void Verbose(string message);
        void Debug(Exception error, string message = null);
        void Debug(string message);
        void Information(string message);
        void Warning(Exception error, string message = null);
        void Warning(string message);
        void Error(Exception exception, string message = null);
        void Error(string message);
        void Fatal(Exception exception, string message = null);
        void Fatal(string message);
        /// <summary>
        /// The level is chosen at runtime; implementations throw for values outside LogEventLevel.
        /// </summary>
        void Write(LogEventLevel level, string message);
    }
    
    /// <summary>
    /// Kept in the same order as Serilog's levels, though the mapping is by name.
    /// </summary>
    public enum LogEventLevel
    {
        Verbose,
        //
        // Summary:
        //     Designates finer-grained informational events than the Debug.
        Debug,
        //
        // Summary:
        //     Designates informational messages that highlight the progress of the application
        //     at coarse-grained level.
        Information,
        //
        // Summary:
        //     Designates potentially harmful situations.
        Warning,
        //
        // Summary:
        //     Designates error events that might still allow the application to continue running.
        Error,
        //
        // Summary:
        //     Designates very severe error events that will presumably lead the application
        //     to abort.
        Fatal,
        //
        // Summary:
        //     Nothing is logged (the choice the troubleshooting dialog offers first).
        Disabled
    }

    public enum LoggerMode
    {
        Null,
        Serilog
    }
}
