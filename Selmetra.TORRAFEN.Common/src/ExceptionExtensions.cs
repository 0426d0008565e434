using System;
using System.Text;

namespace Selmetra.TORRAFEN.Common
{
    public static class ExceptionExtensions
    {
        /// <summary>
        /// The exception itself or the first of its inner exceptions (aggregates included) that is a T; null if none is.
        /// </summary>
        public static T FindExceptionOfType<T>(this Exception exception) where T : Exception
        {
            if (exception == null)
                return null;
            if (exception is T found)
                return found;
            if (exception is AggregateException aggregate)
            {
                foreach (var inner in aggregate.InnerExceptions)
                {
                    var match = inner.FindExceptionOfType<T>();
                    if (match != null)
                        return match;
                }
                return null;
            }
            return exception.InnerException.FindExceptionOfType<T>();
        }

        /// <summary>
        /// The exception a reflection call wrapped (the innermost below any
        /// TargetInvocationException), or the exception itself.
        /// </summary>
        public static Exception StripTargetInvocationException(this Exception exception)
        {
            while (exception is System.Reflection.TargetInvocationException && exception.InnerException != null)
                exception = exception.InnerException;
            return exception;
        }

        /// <summary>
        /// The exception for a log line: type and message of it and of each inner exception, then
        /// its stack trace.
        /// </summary>
        public static string Format(this Exception exception)
        {
            var text = new StringBuilder();
            for (var e = exception; e != null; e = e.InnerException)
            {
                if (text.Length > 0)
                    text.Append(" ---> ");
                text.Append(e.GetType().Name).Append(": ").Append(e.Message);
            }
            if (exception?.StackTrace != null)
                text.Append(Environment.NewLine).Append(exception.StackTrace);
            return text.ToString();
        }
    }
}
