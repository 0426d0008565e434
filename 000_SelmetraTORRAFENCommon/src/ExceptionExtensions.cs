using System;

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
    }
}
