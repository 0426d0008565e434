/*
 * Decodes a nine-byte block header: a last-block flag byte, a 4-byte big-endian report file index,
 * then a 4-byte big-endian length.
 */
using Selmetra.TORRAFEN.Common;

namespace Selmetra.TORRAFEN.DeviceManagement.Components.Devices.ProtocolDecoders {
    public class BlockHeaderSeries3QrDecoder : BlockHeaderDecoder {
        private readonly Logger.ILogger log = Logger.Log.ForContext<BlockHeaderDecoder>();

        public BlockHeaderSeries3QrDecoder() : base(new NetworkByteOrderStreamDecoder(4)) {
        }

        protected override void PushMe(byte received) {
            switch (Pos) {
                case 0:
                    IsLastBlock = (received & 0x80) > 0;
                    break;
                case >= 1 and <= 4:
                    // Bytes 1 to 4 are shifted in big-endian order. For example, 0x00 0x00 0x01
                    // 0x02 gives index 258.
                    ReportFileIndex <<= 8;
                    ReportFileIndex |= received;
                    break;
                // Positions 5 to 8 go to the 4-byte length decoder.
                default:
                    if (this.lengthDecoder.Push(received)) {
                        Completed = true;
                        log.Debug($"block header last={IsLastBlock} length={Length}");
                    }
                    break;
            }

            ++Pos;
        }

        public int ReportFileIndex { get; private set; }
    }
}
