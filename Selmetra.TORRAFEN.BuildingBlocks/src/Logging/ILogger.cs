using System;

namespace Selmetra.TORRAFEN.BuildingBlocks.Logging
{
    /// <summary>
    /// All logging should be done via this interfaces methods
    /// </summary>
    public interface ILogger
    {
        #region properties
        //Returns true if the current severity level is FATAL. Otherwise returns false.
        bool IsFatalEnabled { get; }
        //Returns true if the current severity level is ERROR. Otherwise returns false.
        bool IsErrorEnabled { get; }
        //Returns true if the current severity level is WARNING. Otherwise returns false.
        bool IsWarningEnabled { get; }
        //Returns true if the current severity level is INFO. Otherwise returns false.
        bool IsInfoEnabled { get; }
        //Returns true if the current severity level is DEBUG. Otherwise returns false.
        bool IsDebugEnabled { get; }
        #endregion

        #region public methods

        /// <summary>
        /// Log a message object with the FATAL level that defines critical errors that should lead to application abort.
        /// </summary>
        /// <param name="message">the messege to log</param>
        void Fatal(object message);
        /// <summary>
        /// Log at FATAL level together with the exception that caused it.
        /// </summary>
        void Fatal(object message, Exception ex);
        
        /// <summary>
        /// Log a message object with the ERROR level that defines function-level error.
        /// </summary>
        /// <param name="message">the messege to log</param>
        void Error(object message);
        /// <summary>
        /// Log at ERROR level together with the exception that caused it.
        /// </summary>
        void Error(object message, Exception ex);
        
        /// <summary>
        /// Log a message object with the WARE level that defines warning.
        /// </summary>
        /// <param name="message">the messege to log</param>
        void Warning(object message);
        /// <summary>
        /// Log at WARNING level together with the exception that caused it.
        /// </summary>
        void Warning(object message, Exception ex);
        
        /// <summary>
        /// Log a message with the INFO level that defines informational messages, such as system messages.
        /// </summary>
        /// <param name="message">the messege to log</param>
        void Info(object message);
        /// <summary>
        /// Log at INFO level together with the exception that caused it.
        /// </summary>
        void Info(object message, Exception ex);
        
        /// <summary>
        /// Log a message with the DEBUG level that defines debugging events.
        /// </summary>
        /// <param name="message">the messege to log</param>
        void Debug(object message);
        /// <summary>
        /// Log at DEBUG level together with the exception that caused it.
        /// </summary>
        void Debug(object message, Exception ex);

        /// <summary>
        /// Log an action taken by the user, separate from the severity levels.
        /// </summary>
        void UserAction(object message);
        #endregion
    }
}
