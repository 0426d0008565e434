using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Selmetra.TORRAFEN.ObriTec.BinaryElements
{
    /// <summary>
    /// Forward-only cursor over a byte array, where each read consumes bytes.
    /// </summary>
    public class ByteArrayReader
    {
        private readonly byte[] buf;
        private int position;

        public ByteArrayReader(byte[] buf)
        {
            this.buf = buf;
        }

        public IReadOnlyList<byte> Buf => buf;
        /// <summary>
        /// Returns 0 at the end of the buffer, never null, so a 0 here can mean either a real byte
        /// or no data.
        /// </summary>
        public byte? Peek => Remaining > 0 ? buf[position] : (byte)0;

        /// <summary>
        /// Prepare 'count' bytes for reading if there are "count" bytes available.
        /// </summary>
        /// <param name="count">data bytes number</param>
        /// <returns>position of data</returns>
        public int PrepareData(int count)
        {
            // The bounds check runs before the move, so a failed read leaves the position
            // unchanged.
            return SetPosition(position + count);
        }

        /// <summary>
        /// remaining data size in bytes
        /// </summary>
        public int Remaining => buf.Length - position;

        /// <summary>
        /// Set new position in the buffer
        /// </summary>
        /// <param name="pos">new position</param>
        /// <returns>old position</returns>
        public int SetPosition(int pos)
        {
            // A position equal to the length is allowed and means the buffer is fully consumed.
            if (pos < 0 || pos > buf.Length)
                throw new ArgumentException($"can't set position to {pos} in buffer with size {buf.Length}");

            // Returns the previous position, which read methods use as the offset of the data just
            // reserved.
            return Interlocked.Exchange(ref position, pos);
        }

        // ReSharper disable once UnusedMember.Global
        public string ExportToHex()
        {
            return string.Join(" ", buf.Select(b => $"{b:X2}"));
        }
    }
}
