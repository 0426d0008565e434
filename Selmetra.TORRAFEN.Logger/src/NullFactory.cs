/*
 * Factory installed by Log.DisableLogging; each logger it returns discards everything, and
 * CloseAndFlush has nothing to flush.
 */
using Serilog;

namespace Selmetra.TORRAFEN.Logger
{
    internal class NullFactory : ILoggerFactory
    {
        public ILogger ForContext<T>()
        {
            return new NullLogger(typeof(T).FullName);
        }

        public ILogger ForContext(string propertyName, string value)
        {
            return new NullLogger(propertyName + "=" + value);
        }

        public void CloseAndFlush()
        {
        }
    }
}
