/*
 * Reads a two-byte unsigned value at the cursor through NetworkByteOrder.DecodeUInt16. Fewer than
 * two remaining bytes throws ArgumentException.
 */
using Selmetra.TORRAFEN.Common;
using System;

namespace Selmetra.TORRAFEN.ObriTec.BinaryElements
{
    public class UnsignedIntegerDecoder : IBinaryElementDecoder<UInt16>
    {
        public UInt16 Get(ByteArrayReader array)
        {
            int offset = array.PrepareData(2);
            return NetworkByteOrder.DecodeUInt16(array.Buf, offset);
        }
    }
}
