/*
 * Cursor-style readers over a byte buffer. Each call reads one value, or fills a preallocated
 * array, starting at offset and then advances offset by the bytes consumed, so successive calls
 * walk a record field by field. Multi-byte values go through BitConverter and therefore use the
 * machine's byte order.
 */
using System.Runtime.CompilerServices;

namespace Selmetra.TORRAFEN.SubsystemControl.Utils
{
    public static class BinaryUtils
    {

        public static void ReadArray(byte[] input, ref int offset, ref sbyte[] ret)
        {
            // The length of ret sets how many bytes are read, so the caller must allocate it to
            // the wanted count. A buffer that is too short throws after offset has already moved
            // partway.
            int size = ret.Length;
            for (int i = 0; i < size; i++)
            {
                // Each byte is reinterpreted as signed, so in an unchecked context 200 becomes
                // -56.
                ret[i] = (sbyte)input[offset];
                offset++;
            }
        }

        public static void ReadArray(byte[] input, ref int offset, ref byte[] ret)
        {
            int size = ret.Length;
            for (int i = 0; i < size; i++)
            {
                ret[i] = input[offset];
                offset++;
            }
        }

        public static void ReadArray(byte[] input, ref int offset, ref char[] ret)
        {
            int size = ret.Length;
            for (int i = 0; i < size; i++)
            {
                // Each byte maps straight to a code unit from 0 to 255 with no text decoding, so
                // 0xE9 becomes U+00E9.
                ret[i] = (char)input[offset];
                offset++;
            }
        }

        public static void Read(byte[] input, ref int offset, out sbyte ret)
        {
            ret = (sbyte)input[offset];
            offset += 1;
        }

        public static void Read(byte[] input, ref int offset, out byte ret)
        {
            ret = input[offset];
            offset += 1;
        }

        public static void Read(byte[] input, ref int offset, out short ret)
        {
            // Two bytes are read; on a little-endian machine 0x34 0x12 gives 0x1234.
            ret = (short)System.BitConverter.ToInt16(input, offset);
            offset += 2;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Read(byte[] input, ref int offset, out ushort ret)
        {
            ret = System.BitConverter.ToUInt16(input, offset);
            offset += 2;
        }

        public static void Read(byte[] input, ref int offset, out int ret)
        {
            // If fewer than four bytes remain, BitConverter throws before the advance below, so
            // offset is left unchanged.
            ret = System.BitConverter.ToInt32(input, offset);
            offset += 4;
        }

        public static void Read(byte[] input, ref int offset, out uint ret)
        {
            ret = System.BitConverter.ToUInt32(input, offset);
            offset += 4;
        }

        public static void Read(byte[] input, ref int offset, out long ret)
        {
            ret = System.BitConverter.ToInt64(input, offset);
            offset += 8;
        }

        public static void Read(byte[] input, ref int offset, out ulong ret)
        {
            ret = System.BitConverter.ToUInt64(input, offset);
            offset += 8;
        }

        public static void Read(byte[] input, ref int offset, out double ret)
        {
            ret = System.BitConverter.ToDouble(input, offset);
            offset += 8;
        }
    }
}
