/*
 * Checks that the logger, set up for a fresh temporary file at debug level, has written an
 * information message into that file once it has been closed and flushed.
 */
using System;
using System.IO;
using System.Threading;
using Selmetra.TORRAFEN.Logger;
using Xunit;

namespace TORRAFEN.Tests
{
    public class LoggerTests
    {
        [Fact]
        public void SerilogWritesTheLogFile()
        {
            var file = Path.Combine(Path.GetTempPath(), "torrafen-log-" + Guid.NewGuid() + ".log");
            Log.InitializeSerilog(file, LogEventLevel.Debug, 1_000_000);
            Log.ForContext<LoggerTests>().Information("written by the test");
            // Closing flushes buffered events, so the message is in the file before it is read.
            Log.CloseAndFlush();
            Assert.Contains("written by the test", File.ReadAllText(file));
        }
    }
}
