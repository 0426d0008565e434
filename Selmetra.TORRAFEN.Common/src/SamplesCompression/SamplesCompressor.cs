/*
 * Compress writes the header that IsCompressed reads back, and Decompress takes the uncompressed
 * length from that header to size its buffer; input without the header passes through Decompress
 * unchanged.
 */
using System;
using System.IO;
using System.IO.Compression;

namespace Selmetra.TORRAFEN.Common.SamplesCompression
{
    /// <summary>
    /// Packs waveform sample bytes for storage: a 4-byte mark, the uncompressed length (uint32,
    /// little-endian), then the bytes deflated. Bytes without the mark count as not compressed and
    /// Decompress hands them back as they are.
    /// </summary>
    public class SamplesCompressor
    {
        private static readonly byte[] Mark = { 0x53, 0x43, 0x4D, 0x50 };
        private const int HeaderLength = 8;

        /// <summary>
        /// Null or shorter than the 8-byte header gives false with length 0; any array starting
        /// with the mark counts as compressed.
        /// </summary>
        public bool IsCompressed(byte[] samples, out uint uncompressedLength)
        {
            uncompressedLength = 0;
            if (samples == null || samples.Length < HeaderLength)
                return false;
            for (var i = 0; i < Mark.Length; i++)
            {
                if (samples[i] != Mark[i])
                    return false;
            }
            // Little-endian: bytes 0x10, 0x27, 0x00, 0x00 give 10000.
            uncompressedLength = (uint)(samples[4] | samples[5] << 8 | samples[6] << 16 | samples[7] << 24);
            return true;
        }

        public byte[] Compress(byte[] samples)
        {
            using (var output = new MemoryStream())
            {
                output.Write(Mark, 0, Mark.Length);
                var length = (uint)samples.Length;
                output.WriteByte((byte)length);
                output.WriteByte((byte)(length >> 8));
                output.WriteByte((byte)(length >> 16));
                output.WriteByte((byte)(length >> 24));
                // leaveOpen keeps output usable after disposing the deflate stream, which writes
                // the final block; ToArray must come after this block ends.
                using (var deflate = new DeflateStream(output, CompressionMode.Compress, true))
                {
                    deflate.Write(samples, 0, samples.Length);
                }
                return output.ToArray();
            }
        }

        public byte[] Decompress(byte[] samples)
        {
            // Unmarked input is returned as the same array, not a copy.
            if (!IsCompressed(samples, out var length))
                return samples;
            var result = new byte[length];
            using (var input = new MemoryStream(samples, HeaderLength, samples.Length - HeaderLength))
            using (var inflate = new DeflateStream(input, CompressionMode.Decompress))
            {
                var offset = 0;
                int count;
                // Read may return fewer bytes than asked, so this loops until the buffer is full
                // or the stream ends.
                while (offset < result.Length && (count = inflate.Read(result, offset, result.Length - offset)) > 0)
                    offset += count;
                // A stream shorter than the header's length throws; bytes beyond that length are
                // never read.
                if (offset != result.Length)
                    throw new InvalidDataException($"compressed samples hold {offset} of {result.Length} bytes");
            }
            return result;
        }
    }
}
