using System.Collections.Generic;

namespace Selmetra.TORRAFEN.Common
{
    /// <summary>
    /// Two-byte integers in network byte order (most significant byte first).
    /// </summary>
    public static class NetworkByteOrder
    {
        public static ushort DecodeUInt16(IReadOnlyList<byte> buffer, int offset)
        {
            return (ushort)((buffer[offset] << 8) | buffer[offset + 1]);
        }

        public static byte[] EncodeInt16(short value)
        {
            return new[] { (byte)(value >> 8), (byte)value };
        }
    }
}
