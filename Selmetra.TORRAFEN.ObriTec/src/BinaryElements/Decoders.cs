/*
 * Holds one shared instance of each element decoder. None of these decoders keeps fields, so all
 * cursor state lives in the ByteArrayReader passed to each call.
 */
namespace Selmetra.TORRAFEN.ObriTec.BinaryElements
{
    public static class Decoders
    {
        public static readonly UnsignedIntegerDecoder UnsignedIntegerDecoder = new UnsignedIntegerDecoder();
        public static readonly TraceAdministrationDataBlockDecoder TraceAdministrationDataBlockDecoder = new TraceAdministrationDataBlockDecoder();
        public static readonly TraceSamplesDataBlockDecoder TraceSamplesDataBlockDecoder = new TraceSamplesDataBlockDecoder();
        public static readonly BinaryCharacterDecoder BinaryCharacterDecoder = new BinaryCharacterDecoder();
        /// <summary>
        /// Both block decoders call this first to check the two header bytes.
        /// </summary>
        public static readonly ArbitraryBinaryDataHeaderDecoder SharpZeroDecoder = new ArbitraryBinaryDataHeaderDecoder();

        public static readonly SnapshotWaveDecoder SnapshotWaveDecoder = new SnapshotWaveDecoder();
    }
}
