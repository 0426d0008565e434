/*
 * Base for the library's exceptions, which write themselves to the log as they are constructed,
 * not when thrown or caught. Creating one logs the message at a level set by its severity, logs
 * the source text and stores it in Exception.Source, and may mark the identified object as not
 * flawless. The constructor that takes an inner exception also logs every exception in the inner
 * chain. So each layer that wraps a failure in a new exception logs again.
 */
using Selmetra.TORRAFEN.BuildingBlocks.Assertion;
using Selmetra.TORRAFEN.BuildingBlocks.Identification;
using Selmetra.TORRAFEN.Logger;
using System;

namespace Selmetra.TORRAFEN.BuildingBlocks.Exceptions
{
    public abstract class BaseException : Exception
    {
        private readonly ILogger log = Log.ForContext<BaseException>();

        protected BaseException(string message, string source, IDentifialble identifier, ExceptionSeverity severity) :
            base(message)
        {
            Assert.NotNullOrEmpty(message);
            Assert.NotNullOrEmpty(source);

            this.LogException(message, source, identifier, severity);
        }

        /// <summary>
        /// innerException must be non-null here; the other constructor covers the case with no
        /// cause.
        /// </summary>
        protected BaseException(string message, string source, Exception innerException, IDentifialble identifier, ExceptionSeverity severity) :
            base(message, innerException)
        {
            Assert.NotNullOrEmpty(message);
            Assert.NotNullOrEmpty(source);
            Assert.NotNull(innerException);

            this.LogException(message, source, identifier, severity);

            var log1 = this.log;

            // Walks the whole InnerException chain, so an exception wrapped three deep yields
            // three Information lines after the main entry.
            for (var ex = innerException;ex != null;ex = ex.InnerException)
            {
                log1.Information($"Inner exception: {ex}");
            }
        }

        /// <summary>
        /// With a null identifier the message names "UNKNOWN" and no Flawless flag changes. Only
        /// Fatal and Error set the identifier's Flawless to false; a Warning leaves it as it is. A
        /// severity outside the three cases writes no level line, but the source line is still
        /// logged.
        /// </summary>
        private void LogException(string message, string source, IDentifialble identifier, ExceptionSeverity severity)
        {
            var id = "UNKNOWN";

            if (identifier != null)
            {
                id = identifier.Identification;

                if ((severity == ExceptionSeverity.Fatal) || (severity == ExceptionSeverity.Error))
                {
                    identifier.Flawless = false;
                }
            }

            message = $"Exception: '{message}' thrown by '{id}'";

            switch (severity)
            {
                case ExceptionSeverity.Fatal:
                    this.log.Fatal(message);
                    break;

                case ExceptionSeverity.Error:
                    this.log.Error(message);
                    break;

                case ExceptionSeverity.Warning:
                    this.log.Warning(message);
                    break;
            }

            this.log.Information(source);

            // Overwrites Exception.Source, which by default names the assembly that threw, with
            // the source text passed in.
            Source = source;
        }
    }
}
