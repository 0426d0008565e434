using System;
using System.Text;

namespace Selmetra.TORRAFEN.SubsystemControl.Classes
{
    /// <summary>
    /// Reads instrument data in Selmetra's data format (see SelmetraDataConverter) from a byte
    /// array, from a start offset onwards; every read moves past the bytes it takes and throws when
    /// fewer are left.
    /// </summary>
    public class SelmetraDataByteArrayReader
    {
        private readonly byte[] data;

        public SelmetraDataByteArrayReader(byte[] data, int offset)
        {
            this.data = data;
            Offset = offset;
        }

        /// <summary>
        /// The position of the next byte to read.
        /// </summary>
        public int Offset { get; private set; }

        public int RemainingBytes => data.Length - Offset;

        public byte[] ReadBytes(int count)
        {
            var bytes = new byte[count];
            Array.Copy(data, Take(count), bytes, 0, count);
            return bytes;
        }

        public byte ReadByte()
        {
            return data[Take(1)];
        }

        /// <summary>
        /// Two bytes, big-endian.
        /// </summary>
        public ushort ReadUshort()
        {
            return SelmetraDataConverter.BinToUShort(data, Take(2));
        }

        public short ReadShort()
        {
            return SelmetraDataConverter.BinToShort(data, Take(2));
        }

        /// <summary>
        /// A value of the given width (1 or 2 bytes), as SelmetraDataConverter.BinToInt reads it.
        /// </summary>
        public int ReadInt(bool signed, int bytesPerValue)
        {
            return SelmetraDataConverter.BinToInt(data, Take(bytesPerValue), signed, bytesPerValue);
        }

        /// <summary>
        /// Three bytes: mantissa (2 bytes) and power of ten (1 byte).
        /// </summary>
        public float ReadFloat()
        {
            return SelmetraDataConverter.BinToFloat(data, Take(3));
        }

        public string ReadUtf8String(int length)
        {
            return Encoding.UTF8.GetString(data, Take(length), length);
        }

        private int Take(int count)
        {
            if (count < 0 || count > RemainingBytes)
            {
                throw new IndexOutOfRangeException($"{count} bytes asked at offset {Offset}, {RemainingBytes} left");
            }
            int start = Offset;
            Offset += count;
            return start;
        }
    }
}
