/*
 * Static entry point that hands out loggers from one swappable factory. InitializeSerilog rebuilds
 * the global Serilog logger and installs a Serilog factory. DisableLogging installs a factory
 * whose loggers discard everything. A swap affects only loggers obtained by later ForContext
 * calls.
 */
using System;
using System.IO;
using Serilog;
using Serilog.Enrichers;

namespace Selmetra.TORRAFEN.Logger
{
    public static class Log
    {
        private static ILoggerFactory factory = new SerilogFactory();

        public static ILogger ForContext<T>()
        {
            return factory.ForContext<T>();
        }

        public static ILogger ForContext(string propertyName, string value)
        {
            return factory.ForContext(propertyName, value);
        }

        public static void CloseAndFlush()
        {
            factory.CloseAndFlush();
            // The global Serilog logger may still hold buffered entries even when the current
            // factory is a different one.
            Serilog.Log.CloseAndFlush();
        }

        public static void DisableLogging()
        {
            factory = new NullFactory();
        }

        public static void InitializeSerilog(string fileName, LogEventLevel level, int sizeLimit)
        {
            // Decode has no Disabled case and would throw, so this level switches to the null
            // factory before any configuration is built.
            if (level == LogEventLevel.Disabled)
            {
                DisableLogging();
                return;
            }

            var template = "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj} " +
                           "[Thread {ThreadId}-{ThreadName}] ({SourceContext} {Method}) {NewLine} {Exception}";

            // The level is both the global minimum and the file sink's floor. The sink runs behind
            // an async wrapper, flushes every second and starts a new file once sizeLimit bytes
            // are written.
            Serilog.Log.Logger = new LoggerConfiguration()
                .MinimumLevel.Is(SerilogLevelWrapper.Decode(level))
                .Enrich.WithThreadId()
                .Enrich.WithThreadName()
                .Enrich.FromLogContext()
                .WriteTo.Async(a => a.File(fileName, SerilogLevelWrapper.Decode(level), template, fileSizeLimitBytes: sizeLimit,
                    flushToDiskInterval: TimeSpan.FromSeconds(1), rollOnFileSizeLimit: true))
                .CreateLogger();

            factory = new SerilogFactory();
        }
        
        public static void SaveLastLogFile()
        {
        }
    }
}
