/*
 * Parses a trace type name into its TraceType value.
 */
using System;
using Selmetra.TORRAFEN.Common;

namespace Selmetra.TORRAFEN.DatabaseControl
{
    public static class TraceTypeFactory
    {
        /// <summary>
        /// Matches exact, case-sensitive enum names first and then accepts the alias "MinAvgMax";
        /// any other input, null included, throws ArgumentException.
        /// </summary>
        public static TraceType FromString(string str)
        {
            foreach (TraceType trace in Enum.GetValues(typeof(TraceType)))
            {
                if (trace.ToString() == str)
                {
                    return trace;
                }
            }
            if(str == "MinAvgMax")
            {
                return TraceType.MinMaxAvg;
            }
            throw new ArgumentException();
        }
    }
}
