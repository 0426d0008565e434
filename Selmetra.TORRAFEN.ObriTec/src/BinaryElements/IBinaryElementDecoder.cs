/*
 * Each decoder reads one element from the reader's cursor.
 */
namespace Selmetra.TORRAFEN.ObriTec.BinaryElements
{
    internal interface IBinaryElementDecoder<out T>
    {
        T Get(ByteArrayReader array);
    }
}
