/*
 * Describes the per-waveform metadata that `WaveformSummaryConvertor` copies between a snapshot
 * and a summary and that `WaveformSummaryFile` saves and loads. It holds one `WaveformData` entry
 * per waveform, and every value is nullable so any field can be left unset.
 */
namespace Selmetra.TORRAFEN.StorageControl.Classes.SelmetraView2
{
    using System;

    internal class WaveformSummary
    {
        public WaveformData[] Waveforms { get; set; }

        /// <summary>
        /// The X and Y axes carry matching fields (`At0`, `Divisions`, `Resolution`, `Scale`,
        /// `Step`, `Unit`, `Zero`), while `NumberOfSamples` appears only once for the whole
        /// waveform.
        /// </summary>
        internal class WaveformData
        {
            public short? Channel { get; set; }
            public DateTime? Timestamp { get; set; }
            public short? TraceId { get; set; }
            public short? TraceResult { get; set; }
            public short? TraceType { get; set; }
            public long? SampleFormat { get; set; }
            public int? Invalid { get; set; }
            public int? OverLoad { get; set; }
            public int? UnderLoad { get; set; }
            public double? XAt0 { get; set; }
            public int? XDivisions { get; set; }
            public double? XResolution { get; set; }
            public double? XScale { get; set; }
            public long? NumberOfSamples { get; set; }
            public short? XStep { get; set; }
            public short? XUnit { get; set; }
            public double? XZero { get; set; }
            public double? YAt0 { get; set; }
            public int? YDivisions { get; set; }
            public double? YResolution { get; set; }
            public double? YScale { get; set; }
            public short? YStep { get; set; }
            public short? YUnit { get; set; }
            public double? YZero { get; set; }

            /// <summary>
            /// Declared as a public field, unlike the other members, which are properties.
            /// </summary>
            public short? MiscSetup;
        }
    }
}
