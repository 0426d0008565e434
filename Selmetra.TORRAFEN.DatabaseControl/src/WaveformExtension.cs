/*
 * Helpers for Waveform entities: they set default display fields, store channel and trace IDs as
 * shorts, and keep samples compressed in storage while handing them back decompressed when read.
 */
using Selmetra.TORRAFEN.Common;
using Selmetra.TORRAFEN.Common.SamplesCompression;

namespace Selmetra.TORRAFEN.DatabaseControl
{
    public static class WaveformExtension
    {
        /// <summary>
        /// Sets a 12 by 10 division grid, unit steps and zero offsets. The invalid and overload
        /// markers are set to int.MaxValue and the underload marker to int.MinValue, with the plain
        /// waveform sample format.
        /// </summary>
        public static void Initialize(this Waveform waveform)
        {
            waveform.MiscSetup = 0;
            waveform.TraceResult = 1;
            waveform.XDivisions = 12;
            waveform.YDivisions = 10;
            waveform.XStep = 1;
            waveform.YStep = 1;
            waveform.Xat0 = 0;
            waveform.Yat0 = 0;
            waveform.XZero = 0;
            waveform.YZero = 0;
            waveform.Invalid = int.MaxValue;
            waveform.OverLoad = int.MaxValue;
            waveform.UnderLoad = int.MinValue;
            waveform.SampleFormat = SampleFormat.Waveform.Value;
        }
        /// <summary>
        /// A null channel is stored as null; otherwise the enum value is stored as a short.
        /// </summary>
        public static void SetChannel(this Waveform wave, SourceChannelID? id)
        {
            wave.Channel = (short?)id;
        }

        /// <summary>
        /// Normalizes the ID and then stores it through the nullable overload.
        /// </summary>
        public static void SetChannel(this Waveform wave, SelmetraSourceChannelID id)
        {
            wave.SetChannel(id.Normalize());
        }

        public static void SetTraceId(this Waveform wave, SelmetraWaveformID id)
        {
            wave.TraceId = (short)id;
        }
        public static void SetSamples(this Waveform wave, byte[] samples)
        {
            var samplesCompressor = new SamplesCompressor();
            // is samples already compressed
            var isCompressed = samplesCompressor.IsCompressed(samples, out uint _);
            // Input that is already compressed is stored unchanged, so calling this on stored
            // samples does not compress them twice.
            byte[] compressedSamples = isCompressed ?
                                           samples :
                                           samplesCompressor.Compress(samples);


            wave.Samples = compressedSamples;
        }

        /// <summary>
        /// Always decompresses, which relies on SetSamples having stored the samples in compressed
        /// form.
        /// </summary>
        public static byte[] GetSamples(this Waveform wave)
        {
            var samplesCompressor = new SamplesCompressor();
            return samplesCompressor.Decompress(wave.Samples);
        }
    }
}
