/*
 * Decodes a four-byte block header: a last-block flag byte, a one-byte Id, then a 2-byte
 * big-endian length.
 */
using Selmetra.TORRAFEN.Common;

namespace Selmetra.TORRAFEN.DeviceManagement.Components.Devices.ProtocolDecoders {
    public class BlockHeaderQsDecoder : BlockHeaderDecoder {
        private readonly Logger.ILogger log = Logger.Log.ForContext<BlockHeaderQsDecoder>();

        public BlockHeaderQsDecoder() : base(new NetworkByteOrderStreamDecoder(2)) {

        }

        protected override void PushMe(byte received) {
            switch (Pos) {
                case 0:
                    IsLastBlock = (received & 0x80) > 0;
                    break;
                case 1:
                    Id = received;
                    break;
                // Positions 2 and 3 feed the length. For example, 0x80 0x05 0x01 0x00 gives last
                // block, Id 5 and length 256.
                default:
                    if (this.lengthDecoder.Push(received)) {
                        Completed = true;
                        // Id is logged in hex, so Id 10 appears as 0xA.
                        log.Debug($"block header last={IsLastBlock} length={Length} id=0x{Id:X}");
                    }
                    break;
            }

            ++Pos;
        }

        public byte Id { get; private set; }
    }
}
