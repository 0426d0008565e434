/*
 * Decodes one samples block with the same layout as the administration block, except the type byte
 * must be 144. It returns a copy of the data bytes.
 */
using Selmetra.TORRAFEN.Common;
using Selmetra.TORRAFEN.ObriTec.Models;
using System.Collections.Generic;

namespace Selmetra.TORRAFEN.ObriTec.BinaryElements
{
    public class TraceSamplesDataBlockDecoder : IBinaryElementDecoder<IReadOnlyList<byte>>
    {
        public IReadOnlyList<byte> Get(ByteArrayReader array)
        {
            /* Arbitrary Binary Data Header is normal for: parameter records. */
            Decoders.SharpZeroDecoder.Get(array);
            var parType = Decoders.BinaryCharacterDecoder.Get(array);
            if (parType != 144)
                throw new DecodingErrorException("block header must be 144");
            var blockSize = Decoders.UnsignedIntegerDecoder.Get(array);
            // Length 0 yields an empty array. A length beyond the remaining bytes throws
            // ArgumentException before copying.
            var offset = array.PrepareData(blockSize);
            byte[] data = new byte[blockSize];
            for (int i = 0; i < blockSize; i++)
            {
                data[i] = array.Buf[offset + i];
            }
            // The checksum byte follows the data, so it is read before the sum over the data range
            // is compared with it.
            var checksum = Decoders.BinaryCharacterDecoder.Get(array);
            var calculatedChecksum = ByteChecksum.Calculate(array.Buf, offset, blockSize);
            if (checksum != calculatedChecksum)
                throw new DecodingErrorException($"invalid checksum 0x{checksum:X2}, 0x{calculatedChecksum:X2} expected");

            return data;
        }
    }
}
