/*
 * Sorts SelmetraWaveformID values into reference, scope, trend and persistence groups and maps
 * each one to the data id string that names its stored waveform. Each group test is a plain
 * comparison against its listed members, so any enum member not named in a test is reported as
 * false by it. GetDataId is the only member that can throw.
 */
using System;

namespace Selmetra.TORRAFEN.DatabaseControl
{
    public static class SelmetraWaveformIDExt
    {
        #region Public Methods

        /// <summary>
        /// A null id is not a reference trace, so this returns false rather than throwing.
        /// </summary>
        public static bool IsReferenceTrace(
            this SelmetraWaveformID? value)
        {
            return value.HasValue && value.Value.IsReferenceTrace();
        }

        public static bool IsReferenceTrace(
            this SelmetraWaveformID value)
        {
            return
                value == SelmetraWaveformID.ReferenceTraceA ||
                value == SelmetraWaveformID.ReferenceTraceB ||
                value == SelmetraWaveformID.ReferenceTraceC ||
                value == SelmetraWaveformID.ReferenceTraceD;
        }

        public static bool IsScopeTrace(this SelmetraWaveformID value)
        {
            return
                value == SelmetraWaveformID.ScopeTraceA ||
                value == SelmetraWaveformID.ScopeTraceB ||
                value == SelmetraWaveformID.ScopeTraceC ||
                value == SelmetraWaveformID.ScopeTraceD;
        }

        /// <summary>
        /// Besides the four channel readings, the two virtual combined readings count as trend
        /// traces here, although GetDataId throws for them.
        /// </summary>
        public static bool IsTrendTrace(this SelmetraWaveformID value)
        {
            return
                value == SelmetraWaveformID.TrendTraceReadingA ||
                value == SelmetraWaveformID.TrendTraceReadingB ||
                value == SelmetraWaveformID.TrendTraceReadingC ||
                value == SelmetraWaveformID.TrendTraceReadingD ||
                value == SelmetraWaveformID.TrendTraceReadingABorCDVirtual ||
                value == SelmetraWaveformID.TrendTraceReadingBAorDCVirtual;
        }

        public static bool IsPersistenceTrace(
            this SelmetraWaveformID value)
        {
            return
                value == SelmetraWaveformID.PersistenceTraceA||
                value == SelmetraWaveformID.PersistenceTraceB||
                value == SelmetraWaveformID.PersistenceTraceC||
                value == SelmetraWaveformID.PersistenceTraceD;
        }

        public static string GetDataId(
            this SelmetraWaveformID waveform)
        {
            switch (waveform)
            {
                // A scope trace and the trend reading of the same channel share one data id, so
                // ScopeTraceA and TrendTraceReadingA both give "WaveformA".
                case SelmetraWaveformID.ScopeTraceA:
                case SelmetraWaveformID.TrendTraceReadingA:
                    return "WaveformA";
                case SelmetraWaveformID.ScopeTraceB:
                case SelmetraWaveformID.TrendTraceReadingB:
                    return "WaveformB";
                case SelmetraWaveformID.ScopeTraceC:
                case SelmetraWaveformID.TrendTraceReadingC:
                    return "WaveformC";
                case SelmetraWaveformID.ScopeTraceD:
                case SelmetraWaveformID.TrendTraceReadingD:
                    return "WaveformD";
                // Persistence and reference traces get the channel id with a suffix, such as
                // "WaveformAPersistence" or "WaveformAReference".
                case SelmetraWaveformID.PersistenceTraceA:
                    return "WaveformAPersistence";
                case SelmetraWaveformID.PersistenceTraceB:
                    return "WaveformBPersistence";
                case SelmetraWaveformID.PersistenceTraceC:
                    return "WaveformCPersistence";
                case SelmetraWaveformID.PersistenceTraceD:
                    return "WaveformDPersistence";
                case SelmetraWaveformID.ReferenceTraceA:
                    return "WaveformAReference";
                case SelmetraWaveformID.ReferenceTraceB:
                    return "WaveformBReference";
                case SelmetraWaveformID.ReferenceTraceC:
                    return "WaveformCReference";
                case SelmetraWaveformID.ReferenceTraceD:
                    return "WaveformDReference";

                // These ids have no data id mapping here and throw NotImplementedException,
                // including None and the two virtual trend readings.
                case SelmetraWaveformID.None:
                case SelmetraWaveformID.SpectrumTraceA:
                case SelmetraWaveformID.SpectrumTraceB:
                case SelmetraWaveformID.SpectrumTraceC:
                case SelmetraWaveformID.SpectrumTraceD:
                case SelmetraWaveformID.TrendTraceReadingABorCDVirtual:
                case SelmetraWaveformID.TrendTraceReadingBAorDCVirtual:
                    throw new NotImplementedException();
                // Any value outside the enum's named members ends here with
                // ArgumentOutOfRangeException.
                default:
                    throw new ArgumentOutOfRangeException(nameof(waveform), waveform, null);
            }
        }

        #endregion
    }
}
