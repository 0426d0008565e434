/*
 * Owns one text writer and appends one formatted entry per Write, locking on the writer so entries
 * from concurrent loggers do not interleave.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace Selmetra.TORRAFEN.Logger
{
    internal class SingleFileLog
    {
        private readonly StreamWriter file;

        public SingleFileLog(string path)
        {
            Console.WriteLine($"log {path} created");
            // CreateText overwrites an existing file, so earlier contents at this path are lost
            // when the log is created.
            file = File.CreateText(path);
        }

        public void Write(string context, LogEventLevel level, Exception exception, string message)
        {
            lock (file)
            {
                var levelCode = level switch
                {
                    LogEventLevel.Verbose => "VRB",
                    LogEventLevel.Debug => "DBG",
                    LogEventLevel.Information => "INF",
                    LogEventLevel.Warning => "WRN",
                    LogEventLevel.Error => "ERR",
                    LogEventLevel.Fatal => "FATAL",
                    _ => throw new ArgumentOutOfRangeException(nameof(level), level, null)
                };
                // For example, a warning "disk low" from context My.Type gives the local time in
                // current-culture format, then "WRN disk low (My.Type)".
                var log = $"{DateTime.Now} {levelCode} {message} ({context})";
                if (exception != null)
                {
                    log += $"\n          Exception:{exception}";
                }

                file.WriteLine(log);
            }
        }
    }
}
