/*
 * Reads one byte at the cursor and advances; throws if none remain.
 */
namespace Selmetra.TORRAFEN.ObriTec.BinaryElements
{
    public class BinaryCharacterDecoder : IBinaryElementDecoder<byte>
    {
        public byte Get(ByteArrayReader array) => array.Buf[array.PrepareData(1)];
    }
}
