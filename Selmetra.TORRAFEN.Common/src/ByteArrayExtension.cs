using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Selmetra.TORRAFEN.Common
{
    /// <summary>
    /// Byte arrays written out for the log.
    /// </summary>
    public static class ByteArrayExtension
    {
        /// <summary>
        /// The bytes as hex pairs separated by spaces, e.g. "0D 0A".
        /// </summary>
        public static string ToHexString(this IEnumerable<byte> data)
        {
            return string.Join(" ", data.Select(b => b.ToString("X2")));
        }

        /// <summary>
        /// True when both hold the same bytes in the same order.
        /// </summary>
        public static bool ContentEquals(this byte[] data, byte[] other)
        {
            return data == other || (data != null && other != null && data.SequenceEqual(other));
        }

        /// <summary>
        /// Printable ASCII as it is, carriage return, line feed and tab escaped, any other byte as \xNN.
        /// </summary>
        public static string ToEscapedAsciiString(this IEnumerable<byte> data)
        {
            var text = new StringBuilder();
            foreach (var b in data)
            {
                switch (b)
                {
                    case 13: text.Append("\\r"); break;
                    case 10: text.Append("\\n"); break;
                    case 9: text.Append("\\t"); break;
                    default:
                        if (b >= 32 && b < 127)
                            text.Append((char)b);
                        else
                            text.Append("\\x").Append(b.ToString("X2"));
                        break;
                }
            }
            return text.ToString();
        }
    }
}
