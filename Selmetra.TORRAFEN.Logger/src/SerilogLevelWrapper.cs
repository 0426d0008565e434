/*
 * Maps between this library's log levels and Serilog's, one to one for Verbose through Fatal; any
 * other value, such as Disabled, throws ArgumentOutOfRangeException.
 */
using System;
using S = Serilog.Events.LogEventLevel;

namespace Selmetra.TORRAFEN.Logger
{
    internal static class SerilogLevelWrapper
    {
        public static S Decode(LogEventLevel level)
        {
            switch (level)
            {
                case LogEventLevel.Verbose: return S.Verbose;
                case LogEventLevel.Debug: return S.Debug;
                case LogEventLevel.Information: return S.Information;
                case LogEventLevel.Warning: return S.Warning;
                case LogEventLevel.Error: return S.Error;
                case LogEventLevel.Fatal: return S.Fatal;
                // Disabled lands here, which is why Log.InitializeSerilog checks for it before
                // building its configuration.
                default: throw new ArgumentOutOfRangeException(nameof(level), level, null);
            }
        }

        public static LogEventLevel Encode(S level)
        {
            switch (level)
            {
                case S.Verbose: return LogEventLevel.Verbose;
                case S.Debug: return LogEventLevel.Debug;
                case S.Information: return LogEventLevel.Information;
                case S.Warning: return LogEventLevel.Warning;
                case S.Error: return LogEventLevel.Error;
                case S.Fatal: return LogEventLevel.Fatal;
                // Serilog values outside the six named levels, such as a cast integer, throw here.
                default: throw new ArgumentOutOfRangeException(nameof(level), level, null);
            }
        }
    }
}
