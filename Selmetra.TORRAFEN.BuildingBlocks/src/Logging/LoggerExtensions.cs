namespace Selmetra.TORRAFEN.BuildingBlocks.Logging
{
    using log4net;
    using log4net.Core;


    /// <summary>
    /// Extension methods that add a user action level on top of the standard log4net levels.
    /// </summary>
    public static class LoggerExtensions
    {
        /// <summary>
        /// Log level used for user actions.
        /// </summary>
        public static readonly Level UserActionLevel = new Level(50000, "USERACTION");

        /// <summary>
        /// Records a user action log entry.
        /// </summary>
        /// <param name="objLog">log manager.</param>
        /// <param name="msg">Message</param>
        public static void UserAction(this ILog objLog, string msg)
        {
            // Passing typeof(ILog) as the boundary type lets log4net report the caller of this
            // extension as the location, not the extension itself.
            objLog.Logger.Log(typeof(ILog), UserActionLevel, msg, null);
        }
    }
}
