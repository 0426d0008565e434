/*
 * Decodes a block header: a first byte whose top bit flags the last block, followed by length
 * bytes handed to a big-endian number decoder.
 */
using Selmetra.TORRAFEN.Common;
using Selmetra.TORRAFEN.Logger;

namespace Selmetra.TORRAFEN.DeviceManagement.Components.Devices.ProtocolDecoders {
    public class BlockHeaderDecoder : ProtocolMessageDecoder {
        private readonly ILogger log = Log.ForContext<BlockHeaderDecoder>();
        protected readonly NetworkByteOrderStreamDecoder lengthDecoder;

        public BlockHeaderDecoder(NetworkByteOrderStreamDecoder lengthDecoder) {
            this.lengthDecoder = lengthDecoder;
        }

        protected override void ResetMe() {
            IsLastBlock = default;
            // The nested decoder must be reset too, or its next Push would throw because it is
            // still Completed.
            this.lengthDecoder.Reset();
        }

        protected override void PushMe(byte received) {
            // Only bit 0x80 counts. For example, with a 2-byte length, the bytes 0x80 0x01 0x00
            // give last block and length 256.
            if (Pos == 0)
                IsLastBlock = (received & 0x80) > 0;
            else
                if (this.lengthDecoder.Push(received)) {
                    Completed = true;
                    log.Debug($"block header last={IsLastBlock} length={Length}");
                }

            ++Pos;
        }

        public bool IsLastBlock { get; protected set; }
        public int Length => this.lengthDecoder.Number;
    }
}
