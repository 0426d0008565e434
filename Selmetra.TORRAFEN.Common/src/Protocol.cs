using System.Collections.Generic;

namespace Selmetra.TORRAFEN.Common
{
    /// <summary>
    /// Delimiters of the instruments' command protocol, shared by the serial and the HTTP (binary block) decoders.
    /// </summary>
    public static class Protocol
    {
        /// <summary>Separator between a command and its first parameter.</summary>
        public const byte Phs = 32;

        /// <summary>Separator between parameters, and between the blocks of a binary response.</summary>
        public const byte Pds = 44;

        /// <summary>Terminator of a command, a reply line and a binary response.</summary>
        public const byte Pmt = 13;

        /// <summary>Start of a block response.</summary>
        public const byte Bst = 35;

        /// <summary>Header of an arbitrary binary data block: the block start, then '0' for a length given in two bytes.</summary>
        public static readonly IReadOnlyList<byte> ArbitraryBinaryDataHeader = new byte[] { Bst, 0x30 };

        /// <summary>A received byte for the log: printable characters as they are, others in hex.</summary>
        public static string GetDebugString(byte value)
        {
            return value >= 32 && value < 127 ? $"'{(char)value}'" : $"0x{value:X2}";
        }
    }
}
