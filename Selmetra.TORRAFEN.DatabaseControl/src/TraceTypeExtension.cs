/*
 * Gives the number of values stored per sample for each trace type.
 */
using System;
using Selmetra.TORRAFEN.Common;

namespace Selmetra.TORRAFEN.DatabaseControl
{
    public static class TraceTypeExtension
    {
        /// <summary>
        /// Envelope and MinMax both store 2 values, MinMaxAvg stores 3 and Waveform stores 1;
        /// Undefined throws explicitly, as does any value not listed here.
        /// </summary>
        public static int NumberOfValuesPerSample(this TraceType type)
        {
            switch (type)
            {
                case TraceType.Undefined:
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
                case TraceType.Waveform:
                    return 1;
                case TraceType.Envelope:
                    return 2;
                case TraceType.MinMaxAvg:
                    return 3;
                case TraceType.MinMax:
                    return 2;
                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }
    }
}
