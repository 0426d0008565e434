using System;

namespace Selmetra.TORRAFEN.StorageControl.Classes.SelmetraView1
{
    /// <summary>
    /// Base of the readers of the older version's binary files: little-endian values read at byte
    /// offsets of one buffer holding the whole file.
    /// </summary>
    public class FV1File
    {
        /// <summary>
        /// A copy of length bytes from offset; throws when they don't all lie within the buffer.
        /// </summary>
        protected static byte[] ExtractBytes(byte[] buffer, int offset, int length)
        {
            var result = new byte[length];
            Array.Copy(buffer, offset, result, 0, length);
            return result;
        }
    }
}
