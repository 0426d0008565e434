/*
 * Checks that the next two bytes equal the first two bytes of Protocol.ArbitraryBinaryDataHeader
 * and throws DecodingErrorException if not. The cursor moves past both bytes before the
 * comparison, so a mismatch still consumes them.
 */
using Selmetra.TORRAFEN.Common;
using Selmetra.TORRAFEN.ObriTec.Models;

namespace Selmetra.TORRAFEN.ObriTec.BinaryElements
{
    public class ArbitraryBinaryDataHeaderDecoder : IBinaryElementDecoder<bool>
    {
        public bool Get(ByteArrayReader array)
        {
            var offset = array.PrepareData(2);
            if (array.Buf[offset] != Protocol.ArbitraryBinaryDataHeader[0]
                || array.Buf[offset + 1] != Protocol.ArbitraryBinaryDataHeader[1])
            {
                throw new DecodingErrorException("Arbitrary Binary Data Header expected");
            }

            return true;
        }
    }
}
