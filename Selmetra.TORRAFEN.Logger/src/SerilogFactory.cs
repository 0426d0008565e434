/*
 * Default factory in Log, also installed by InitializeSerilog. Each logger wraps one derived from
 * the global Serilog.Log at the moment of the call, and CloseAndFlush flushes that global logger.
 */
using Serilog;

namespace Selmetra.TORRAFEN.Logger
{
    internal class SerilogFactory : ILoggerFactory
    {
        public ILogger ForContext<T>()
        {
            return new SerilogWrapper(Serilog.Log.ForContext<T>());
        }

        public ILogger ForContext(string propertyName, string value)
        {
            return new SerilogWrapper(Serilog.Log.ForContext(propertyName, value));
        }

        public void CloseAndFlush()
        {
            Serilog.Log.CloseAndFlush();
        }
    }
}
