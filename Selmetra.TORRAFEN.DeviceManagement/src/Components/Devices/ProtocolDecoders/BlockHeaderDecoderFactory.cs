/*
 * Picks the block header decoder for a header type and creates a fresh instance on each call. The
 * headers span 3 bytes for Length16Bits, 5 for Length32Bits, 4 for Qs, 5 for Qr and 9 for
 * Series3Qr.
 */
using System;

namespace Selmetra.TORRAFEN.DeviceManagement.Components.Devices.ProtocolDecoders {
    public enum BlockHeaderType {
        Length16Bits,
        Length32Bits,
        Qs,
        Qr,
        Series3Qr,
    }

    public class BlockHeaderDecoderFactory {
        public BlockHeaderDecoder CreateDecoder(BlockHeaderType type) {

            switch (type) {
                case BlockHeaderType.Length16Bits:
                    return new BlockHeaderDecoder(new NetworkByteOrderStreamDecoder(2));
                case BlockHeaderType.Length32Bits:
                    return new BlockHeaderDecoder(new NetworkByteOrderStreamDecoder(4));
                case BlockHeaderType.Qs:
                    return new BlockHeaderQsDecoder();
                case BlockHeaderType.Qr:
                    return new BlockHeaderQrDecoder();
                case BlockHeaderType.Series3Qr:
                    return new BlockHeaderSeries3QrDecoder();
                default:
                    // A value outside the enum, such as a cast integer, throws here.
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }
    }
}
