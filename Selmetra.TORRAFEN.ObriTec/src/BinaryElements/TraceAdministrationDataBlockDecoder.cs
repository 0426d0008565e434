/*
 * Decodes one administration block and returns a copy of its data. The layout is two header bytes,
 * a type byte that must be 128, a two-byte length, the data, and one checksum byte.
 */
using Selmetra.TORRAFEN.Common;
using Selmetra.TORRAFEN.ObriTec.Models;
using System.Collections.Generic;

namespace Selmetra.TORRAFEN.ObriTec.BinaryElements
{
    public class TraceAdministrationDataBlockDecoder : IBinaryElementDecoder<IReadOnlyList<byte>>
    {
        public IReadOnlyList<byte> Get(ByteArrayReader array)
        {
            /* Arbitrary Binary Data Header is normal for: parameter records. */
            Decoders.SharpZeroDecoder.Get(array);
            var parType = Decoders.BinaryCharacterDecoder.Get(array);
            if (parType != 128)
                throw new DecodingErrorException("block header must be 128");
            var blockSize = Decoders.UnsignedIntegerDecoder.Get(array);
            // For example, a length of 4 consumes 2+1+2+4+1 = 10 bytes. A length beyond the
            // remaining bytes throws ArgumentException here, before anything is copied.
            var offset = array.PrepareData(blockSize);
            byte[] data = new byte[blockSize];
            for (int i = 0; i < blockSize; i++)
            {
                data[i] = array.Buf[offset + i];
            }
            var checksum = Decoders.BinaryCharacterDecoder.Get(array);
            // ByteChecksum is given only the data range, not the header, type or length bytes.
            var calculatedChecksum = ByteChecksum.Calculate(array.Buf, offset, blockSize);
            if (checksum != calculatedChecksum)
                throw new DecodingErrorException($"invalid checksum 0x{checksum:X2}, 0x{calculatedChecksum:X2} expected");

            return data;
        }
    }
}
