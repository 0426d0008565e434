namespace Selmetra.TORRAFEN.BuildingBlocks.Logging
{
    using System;
    using System.Diagnostics;
    using log4net;
    using Selmetra.TORRAFEN.BuildingBlocks.Exceptions;
    using Selmetra.TORRAFEN.BuildingBlocks.Assertion;


    /// <summary>
    /// Creates wrapped loggers named after a type, either by walking the call stack or from a type
    /// given explicitly.
    /// </summary>
    public static class Logger
    {
        // ----------------------------------------------------------------------
        // Public methods
        // ----------------------------------------------------------------------
        #region Public methods

        public static ILogger GetLogger(int stackIndex = 2)
        {
            // Stack Trace for 1 level higher (this method)
            // Get the calling class though stack reading
            StackTrace myStackTrace = new StackTrace();
            /**
             * Frame      :: The frame from which to get the class of the caller of log4net
             * {index[0]} :: this_class
             * {index[1]} :: caller_class of the caller that used this method
             * {index[2]} :: caller_class of the caller that used caller_class of the caller that used this method
             */
            StackFrame frame = myStackTrace.GetFrame(stackIndex);
            // GetFrame returns null when the stack holds fewer frames than stackIndex, for example
            // when the index is too deep.
            Assert.NotNull(frame, "Frame not available");
            // Under the default stackIndex of 2 the logger is named after the type that called the
            // method that called GetLogger, which fits the static field initialisers in the port
            // classes.
            System.Reflection.MethodBase mb = frame.GetMethod();
            Assert.NotNull(mb, "Method base not available");
            // DeclaringType can be null for dynamic or global methods, so no logger could be named
            // for them.
            Assert.NotNull(mb.DeclaringType, "DeclaringType not available");

            // get a logger specific to the declaring type
            ILog log = LogManager.GetLogger(mb.DeclaringType);
            // The user action level is not registered on this path, which only the Type overload
            // does.
            Assert.NotNull(log, "Logger not available");
            // Return the wrapped logger
            return new Log4NetWrapper(log);
        }

        /// <summary>
        /// Unlike the stack based overload, this one also registers the user action level before
        /// returning.
        /// </summary>
        public static ILogger GetLogger(Type declaringType)
        {
            // The type is required because it becomes the logger name.
            Assert.NotNull(declaringType, "DeclaringType not specified");

            ILog log = LogManager.GetLogger(declaringType);
            {
                // The user action level is added to the level map so that configuration files can
                // refer to USERACTION by name.
                LogManager.GetRepository().LevelMap.Add(LoggerExtensions.UserActionLevel);
            }

            // This null check throws ErrorException, whereas the other overload asserts the same
            // condition.
            if (log == null)
            {
                throw new ErrorException("Logger not available");
            }

            // Return the wrapped logger
            return new Log4NetWrapper(log);
        }

        /// <summary>
        /// Forwards to the wrapper so callers do not need a log4net reference.
        /// </summary>
        public static void Configure()
        {
            Log4NetWrapper.Configure();
        }

        /// <summary>
        /// Configure the log4net implementation using a file based on <paramref name="filename"/>
        /// </summary>
        public static void ConfigureFileName(string filename)
        {
            // Asserted here as well as in the wrapper, so the failure is raised at this public
            // entry point.
            Assert.NotNull(filename, "Filename not specified");
            Log4NetWrapper.ConfigureFile(filename);
        }
        #endregion
    }
}
