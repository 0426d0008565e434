/*
 * Tests the binary decoders on hand-built byte sequences. Block frames data as '#', '0', a type
 * byte, a zero byte, the length and a checksum. The snapshot decoder is expected to pair
 * consecutive blocks into waves, and corrupt input must raise DecodingErrorException.
 */
using System.Collections.Generic;
using System.Linq;
using Selmetra.TORRAFEN.ObriTec.BinaryElements;
using Selmetra.TORRAFEN.ObriTec.Models;
using Xunit;

namespace TORRAFEN.Tests
{
    public class ObriTecTests
    {
        private static IEnumerable<byte> Block(byte type, params byte[] data)
        {
            // The checksum is the sum of the data bytes cut to eight bits, so for 1, 2, 3 it is 6;
            // only one length byte follows the zero, so data of up to 255 bytes fit.
            var sum = (byte)data.Sum(b => b);
            return new byte[] { (byte)'#', (byte)'0', type, 0, (byte)data.Length }.Concat(data).Concat(new[] { sum });
        }

        [Fact]
        public void SnapshotWavesAreDecodedFromTheirBlocks()
        {
            // Blocks of type 128 and 144 alternate, separated by commas and ended by CR; each
            // 128-block is expected to give a wave's administration and the 144-block after it
            // that wave's samples.
            var bytes = Block(128, 1, 2, 3).Concat(new[] { (byte)',' }).Concat(Block(144, 10, 20))
                .Concat(new[] { (byte)',' }).Concat(Block(128, 4)).Concat(new[] { (byte)',' }).Concat(Block(144, 30))
                .Concat(new byte[] { 13 }).ToArray();

            var waves = Decoders.SnapshotWaveDecoder.Get(new ByteArrayReader(bytes));

            Assert.Equal(2, waves.Count);
            Assert.Equal(new byte[] { 1, 2, 3 }, waves[0].TraceAdministration);
            Assert.Equal(new byte[] { 10, 20 }, waves[0].TraceSamples);
            Assert.Equal(new byte[] { 30 }, waves[1].TraceSamples);
        }

        [Fact]
        public void CorruptBlocksAreRefused()
        {
            var badChecksum = Block(128, 1, 2).ToArray();
            badChecksum[badChecksum.Length - 1]++;
            Assert.Throws<DecodingErrorException>(() => Decoders.TraceAdministrationDataBlockDecoder.Get(new ByteArrayReader(badChecksum)));
            // The samples decoder must refuse a block of type 128, and the '#0' decoder a '#'
            // followed by '1'.
            Assert.Throws<DecodingErrorException>(() => Decoders.TraceSamplesDataBlockDecoder.Get(new ByteArrayReader(Block(128, 1).ToArray())));
            Assert.Throws<DecodingErrorException>(() => Decoders.SharpZeroDecoder.Get(new ByteArrayReader(new byte[] { (byte)'#', (byte)'1' })));
        }
    }
}
