/*
 * Copies per-waveform metadata between a WaveformSummary and the database snapshot types, in both
 * directions. LoadFromSnapshot reads a SlimSnapshot's waveforms into a new WaveformData array, and
 * SaveToSnapshot rebuilds a Snapshot's waveform collection from that array. Each direction copies
 * the same set of scalar fields, such as channel, trace identity, load flags and the X/Y scaling
 * values. Neither method sets sample bytes, so only the descriptive values make the round trip.
 */
using Selmetra.TORRAFEN.DatabaseControl;
using Selmetra.TORRAFEN.StorageControl.Classes.SelmetraView2;

namespace Selmetra.TORRAFEN.StorageControl.Classes
{
    internal static class WaveformSummaryConvertor
    {
        /// <summary>
        /// Replaces summary.Waveforms with a new array in the snapshot's enumeration order, so a
        /// snapshot with no waveforms yields an empty array. XZero is the one field read through
        /// GetRawXZero() rather than a property, while SaveToSnapshot writes it back through the
        /// XZero property.
        /// </summary>
        public static void LoadFromSnapshot(this WaveformSummary summary, SlimSnapshot snapshot)
        {
            var list = new System.Collections.Generic.List<WaveformSummary.WaveformData>();
            foreach (SlimWaveform wf in snapshot.Waveforms)
            {
                list.Add(new WaveformSummary.WaveformData
                {
                    Channel = wf.Channel,
                    Timestamp = wf.TimeStamp,
                    TraceId = wf.TraceId,
                    TraceResult = wf.TraceResult,
                    TraceType = wf.TraceType,
                    MiscSetup = wf.MiscSetup,
                    SampleFormat = wf.SampleFormat,
                    Invalid = wf.Invalid,
                    OverLoad = wf.OverLoad,
                    UnderLoad = wf.UnderLoad,
                    XAt0 = wf.Xat0,
                    XDivisions = wf.XDivisions,
                    XResolution = wf.XResolution,
                    XScale = wf.XScale,
                    NumberOfSamples = wf.NumberOfSamples,
                    XStep = wf.XStep,
                    XUnit = wf.XUnit,
                    XZero = wf.GetRawXZero(),
                    YAt0 = wf.Yat0,
                    YDivisions = wf.YDivisions,
                    YResolution = wf.YResolution,
                    YScale = wf.YScale,
                    YStep = wf.YStep,
                    YUnit = wf.YUnit,
                    YZero = wf.YZero
                });
            }
            // The array is assigned only after the loop finishes, so an exception partway through
            // leaves the previous Waveforms untouched.
            summary.Waveforms = list.ToArray();
        }

        /// <summary>
        /// The target collection is cleared before copying, so the snapshot ends up with exactly
        /// one Waveform per summary entry. If summary.Waveforms is null, the foreach throws after
        /// the clear, leaving the snapshot with no waveforms.
        /// </summary>
        public static void SaveToSnapshot(this WaveformSummary summary, Snapshot snapshot)
        {
            snapshot.Waveforms.Clear();
            foreach (var wf in summary.Waveforms)
            {
                var waveform = new Waveform
                {
                    Channel = wf.Channel,
                    TimeStamp = wf.Timestamp,
                    TraceId = wf.TraceId,
                    TraceResult = wf.TraceResult,
                    TraceType = wf.TraceType,
                    MiscSetup = wf.MiscSetup,
                    SampleFormat = wf.SampleFormat,
                    Invalid = wf.Invalid,
                    OverLoad = wf.OverLoad,
                    UnderLoad = wf.UnderLoad,
                    Xat0 = wf.XAt0,
                    XDivisions = wf.XDivisions,
                    XResolution = wf.XResolution,
                    XScale = wf.XScale,
                    NumberOfSamples = wf.NumberOfSamples,
                    XStep = wf.XStep,
                    XUnit = wf.XUnit,
                    XZero = wf.XZero,
                    Yat0 = wf.YAt0,
                    YDivisions = wf.YDivisions,
                    YResolution = wf.YResolution,
                    YScale = wf.YScale,
                    YStep = wf.YStep,
                    YUnit = wf.YUnit,
                    YZero = wf.YZero
                };
                snapshot.Waveforms.Add(waveform);
            }
        }
    }
}
