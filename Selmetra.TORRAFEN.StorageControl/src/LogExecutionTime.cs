using System;
using System.Diagnostics;
using Selmetra.TORRAFEN.Logger;

namespace Selmetra.TORRAFEN.StorageControl
{
    /// <summary>
    /// Logs how long the work done until Dispose took, e.g. "save zip took 120 ms".
    /// </summary>
    internal sealed class LogExecutionTime : IDisposable
    {
        private readonly string name;
        private readonly ILogger log;
        private readonly Stopwatch stopwatch = Stopwatch.StartNew();

        public LogExecutionTime(string name, ILogger log)
        {
            this.name = name;
            this.log = log;
        }

        public void Dispose()
        {
            log.Debug($"{name} took {stopwatch.ElapsedMilliseconds} ms");
        }
    }
}
