/*
 * Maps a source channel ID to its display label and to the waveform ID of each kind of trace for
 * that channel. Every method lists its accepted channels explicitly and throws
 * ArgumentOutOfRangeException for any other value. Only the label and trend mappings accept the
 * combined inputs, and only the label mapping accepts InputExt.
 */
using System;
using Selmetra.TORRAFEN.Common;

namespace Selmetra.TORRAFEN.DatabaseControl
{
    public static class SourceChannelIdExtension
    {
        /// <summary>
        /// Covers seven channels; the combined inputs label as "AB" and "BA" whether the pair is
        /// A/B or C/D, so the label alone cannot tell the two pairs apart.
        /// </summary>
        public static string GetLabel(this SourceChannelID id)
        {
            switch (id)
            {
                case SourceChannelID.InputA:
                    return "A";
                case SourceChannelID.InputB:
                    return "B";
                case SourceChannelID.InputC:
                    return "C";
                case SourceChannelID.InputD:
                    return "D";
                case SourceChannelID.InputExt:
                    return "Ext";
                case SourceChannelID.InputABorCD:
                    return "AB";
                case SourceChannelID.InputBAorDC:
                    return "BA";
                default:
                    throw new ArgumentOutOfRangeException(nameof(id), id, null);
            }
        }

        /// <summary>
        /// Only the four physical inputs A to D have scope traces; InputExt and both combined
        /// inputs throw.
        /// </summary>
        public static SelmetraWaveformID GetScopeTrace(this SourceChannelID channel)
        {
            switch (channel)
            {
                case SourceChannelID.InputA:
                    return SelmetraWaveformID.ScopeTraceA;
                case SourceChannelID.InputB:
                    return SelmetraWaveformID.ScopeTraceB;
                case SourceChannelID.InputC:
                    return SelmetraWaveformID.ScopeTraceC;
                case SourceChannelID.InputD:
                    return SelmetraWaveformID.ScopeTraceD;
                default:
                    throw new ArgumentOutOfRangeException(nameof(channel), channel, null);
            }
        }

        /// <summary>
        /// Same channel set as GetScopeTrace: inputs A to D map to persistence traces, and every
        /// other value throws.
        /// </summary>
        public static SelmetraWaveformID GetPersistenceTrance(this SourceChannelID channel)
        {
            switch (channel)
            {
                case SourceChannelID.InputA:
                    return SelmetraWaveformID.PersistenceTraceA;
                case SourceChannelID.InputB:
                    return SelmetraWaveformID.PersistenceTraceB;
                case SourceChannelID.InputC:
                    return SelmetraWaveformID.PersistenceTraceC;
                case SourceChannelID.InputD:
                    return SelmetraWaveformID.PersistenceTraceD;
                default:
                    throw new ArgumentOutOfRangeException(nameof(channel), channel, null);
            }
        }

        /// <summary>
        /// Same channel set as GetScopeTrace: inputs A to D map to reference traces, and every
        /// other value throws.
        /// </summary>
        public static SelmetraWaveformID GetReferenceTrance(this SourceChannelID channel)
        {
            switch (channel)
            {
                case SourceChannelID.InputA:
                    return SelmetraWaveformID.ReferenceTraceA;
                case SourceChannelID.InputB:
                    return SelmetraWaveformID.ReferenceTraceB;
                case SourceChannelID.InputC:
                    return SelmetraWaveformID.ReferenceTraceC;
                case SourceChannelID.InputD:
                    return SelmetraWaveformID.ReferenceTraceD;
                default:
                    throw new ArgumentOutOfRangeException(nameof(channel), channel, null);
            }
        }

        /// <summary>
        /// Also accepts the combined inputs, mapping them to the virtual trend readings; InputExt
        /// and any other value throw.
        /// </summary>
        public static SelmetraWaveformID GetTrendTrace(this SourceChannelID channel)
        {
            switch (channel)
            {
                case SourceChannelID.InputA:
                    return SelmetraWaveformID.TrendTraceReadingA;
                case SourceChannelID.InputB:
                    return SelmetraWaveformID.TrendTraceReadingB;
                case SourceChannelID.InputC:
                    return SelmetraWaveformID.TrendTraceReadingC;
                case SourceChannelID.InputD:
                    return SelmetraWaveformID.TrendTraceReadingD;
                case SourceChannelID.InputABorCD:
                    return SelmetraWaveformID.TrendTraceReadingABorCDVirtual;
                case SourceChannelID.InputBAorDC:
                    return SelmetraWaveformID.TrendTraceReadingBAorDCVirtual;
                default:
                    throw new ArgumentOutOfRangeException(nameof(channel), channel, null);
            }
        }
    }
}
