namespace Selmetra.TORRAFEN.BuildingBlocks.Logging
{
    using System;
    using System.IO;
    using log4net;
    using log4net.Config;
    using Selmetra.TORRAFEN.BuildingBlocks.Assertion;


    /// <summary>
    /// Wraps a log4net logger as an <see cref="ILogger"/>.
    /// </summary>
    public class Log4NetWrapper : ILogger
    {
        // ----------------------------------------------------------------------
        // Private attributes
        // ----------------------------------------------------------------------
        #region Private attributes

        /// <summary>
        /// log4net ILog
        /// </summary>
        private readonly ILog logger;

        #endregion


        // ----------------------------------------------------------------------
        // Constructors and factory's
        // ----------------------------------------------------------------------
        #region Constructors and factory's

        /// <summary>
        /// Creates a wrapper around the given log4net logger.
        /// </summary>
        /// <param name="logger">log4net ILog to wrap.</param>
        public Log4NetWrapper(ILog logger)
        {
            // A null logger is rejected here so every later call can use the field without
            // checking it.
            Assert.NotNull(logger, "Logger not specified");
            this.logger = logger;
        }
        #endregion


        // ----------------------------------------------------------------------
        // Properties (Published only)
        // ----------------------------------------------------------------------
        #region Properties (Published only)
        #endregion


        // ----------------------------------------------------------------------
        // Public methods
        // ----------------------------------------------------------------------
        #region Public methods

        #region ILogger

        #region ILogger IsXXXXEnabled
        /// <summary>
        /// Indicates whether fatal is enabled
        /// </summary>
        public bool IsFatalEnabled
        {
            // Each IsXxxEnabled property forwards to the wrapped logger, so callers can skip
            // building messages that would be dropped.
            get { return this.logger.IsFatalEnabled; }
        }
        /// <summary>
        /// Indicates whether error is enabled
        /// </summary>
        public bool IsErrorEnabled
        {
            get { return this.logger.IsErrorEnabled; }
        }
        /// <summary>
        /// Indicates whether warning is enabled
        /// </summary>
        public bool IsWarningEnabled
        {
            // The ILogger name is Warning while log4net calls the same level Warn.
            get { return this.logger.IsWarnEnabled; }
        }
        /// <summary>
        /// Indicates whether info is enabled
        /// </summary>
        public bool IsInfoEnabled
        {
            get { return this.logger.IsInfoEnabled; }
        }
        /// <summary>
        /// Indicates whether debug is enabled
        /// </summary>
        public bool IsDebugEnabled
        {
            get { return this.logger.IsDebugEnabled; }
        }
        #endregion

        /// <summary>
        ///  Used for configuration of logging
        /// </summary>
        public static void Configure()
        {
            // Reads the log4net configuration from the application configuration file.
            XmlConfigurator.Configure();
        }

        /// <summary>
        ///  Used for configuration of logging
        /// </summary>
        public static void ConfigureFile(string fileName)
        {
            // Asserted before use so that a null file name fails here rather than inside FileInfo.
            Assert.NotNull(fileName, "Filename not specified");
            // Reconfigures log4net from the given XML file, and the setting applies to every
            // logger in the repository.
            XmlConfigurator.Configure(new FileInfo(fileName));
        }

        /// <summary>
        /// Records a <b>Fatal</b> type log entry.
        /// </summary>
        /// <param name="message">The message object to log. <see cref="ILogger"/></param>
        public void Fatal(object message)
        {
            // Messages are passed as objects and log4net renders them only when the level is
            // enabled.
            this.logger.Fatal(message);
        }
        /// <summary>
        /// Records a <b>Fatal</b> type log entry including a stack trace for
        /// the <paramref name="ex">Exception</paramref> specified.
        /// </summary>
        /// <param name="message">The message object to log.</param>
        /// <param name="ex"><see cref="Exception"/> to log, including its stack trace.</param>
        public void Fatal(object message, Exception ex)
        {
            this.logger.Fatal(message, ex);
        }

        /// <summary>
        /// Records a <b>Error</b> type log entry.
        /// </summary>
        /// <param name="message">The message object to log.</param>
        public void Error(object message)
        {
            this.logger.Error(message);
        }
        /// <summary>
        /// Records a <b>Error</b> type log entry including a stack trace for
        /// the <paramref name="ex">Exception</paramref> specified.
        /// </summary>
        /// <param name="message">The message object to log.</param>
        /// <param name="ex"><see cref="Exception"/> to log, including its stack trace.</param>
        public void Error(object message, Exception ex)
        {
            this.logger.Error(message, ex);
        }

        /// <summary>
        /// Records a <b>Warn</b> type log entry.
        /// </summary>
        /// <param name="message">The message object to log.</param>
        public void Warning(object message)
        {
            this.logger.Warn(message);
        }
        /// <summary>
        /// Records a <b>Warn</b> type log entry including a stack trace for
        /// the <paramref name="ex">Exception</paramref> specified.
        /// </summary>
        /// <param name="message">The message object to log.</param>
        /// <param name="ex"><see cref="Exception"/> to log, including its stack trace.</param>
        public void Warning(object message, Exception ex)
        {
            this.logger.Warn(message, ex);
        }

        /// <summary>
        /// Records a <b>Info</b> type log entry.
        /// </summary>
        /// <param name="message">The message object to log.</param>
        public void Info(object message)
        {
            this.logger.Info(message);
        }
        /// <summary>
        /// Records a <b>Info</b> type log entry including a stack trace for
        /// the <paramref name="ex">Exception</paramref> specified.
        /// </summary>
        /// <param name="message">The message object to log.</param>
        /// <param name="ex"><see cref="Exception"/> to log, including its stack trace.</param>
        public void Info(object message, Exception ex)
        {
            this.logger.Info(message, ex);
        }

        /// <summary>
        /// Records a <b>Debug</b> type log entry.
        /// </summary>
        /// <param name="message">The message object to log.</param>
        public void Debug(object message)
        {
            this.logger.Debug(message);
        }
        /// <summary>
        /// Records a <b>Debug</b> type log entry including a stack trace for
        /// the <paramref name="ex">Exception</paramref> specified.
        /// </summary>
        /// <param name="message">The message object to log.</param>
        /// <param name="ex"><see cref="Exception"/> to log, including its stack trace.</param>
        public void Debug(object message, Exception ex)
        {
            this.logger.Debug(message, ex);
        }

        /// <summary>
        /// Records a <b>UserAction</b> type log entry.
        /// </summary>
        /// <param name="message">The message object to log.</param>
        /// <remarks>Represents user actions like clicking on a button.</remarks>
        public void UserAction(object message)
        {
            // The message is cast to string, so any other object type throws InvalidCastException
            // here, and a null passes through unchanged.
            this.logger.UserAction((string)message);
        }
        #endregion

        #endregion
    }
}
