/*
 * Decodes a five-byte block header: a last-block flag byte, two report file index bytes kept
 * separately as high and low, then a 2-byte big-endian length.
 */
using Selmetra.TORRAFEN.Common;

namespace Selmetra.TORRAFEN.DeviceManagement.Components.Devices.ProtocolDecoders {
    public class BlockHeaderQrDecoder : BlockHeaderDecoder {
        private readonly Logger.ILogger log = Logger.Log.ForContext<BlockHeaderDecoder>();

        public BlockHeaderQrDecoder() : base(new NetworkByteOrderStreamDecoder(2)) {
        }

        protected override void PushMe(byte received) {
            switch (Pos) {
                case 0:
                    IsLastBlock = (received & 0x80) > 0;
                    break;
                case 1:
                    ReportFileIndexHi = received;
                    break;
                case 2:
                    ReportFileIndexLo = received;
                    break;
                // Positions 3 and 4 feed the length. For example, 0x00 0x02 0x07 0x00 0x10 gives
                // index bytes 0x02 and 0x07, length 16, and not last.
                default:
                    if (this.lengthDecoder.Push(received)) {
                        Completed = true;
                        log.Debug($"block header last={IsLastBlock} length={Length}");
                    }
                    break;
            }

            ++Pos;
        }

        public byte ReportFileIndexHi { get; private set; }
        public byte ReportFileIndexLo { get; private set; }
    }
}
