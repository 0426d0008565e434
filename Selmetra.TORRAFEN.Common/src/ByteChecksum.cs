using System.Collections.Generic;

namespace Selmetra.TORRAFEN.Common
{
    /// <summary>
    /// Checksum of a data block: the sum of its bytes modulo 256.
    /// </summary>
    public static class ByteChecksum
    {
        public static byte Calculate(IEnumerable<byte> data)
        {
            byte sum = 0;
            foreach (var b in data)
                sum += b;
            return sum;
        }

        public static byte Calculate(IReadOnlyList<byte> buffer, int offset, int count)
        {
            byte sum = 0;
            for (int i = offset; i < offset + count; i++)
                sum += buffer[i];
            return sum;
        }
    }
}
