/*
 * Assembles a big-endian integer of one to four bytes, one pushed byte at a time, and completes
 * after the configured count.
 */
using System;
using Selmetra.TORRAFEN.Logger;

namespace Selmetra.TORRAFEN.DeviceManagement.Components.Devices.ProtocolDecoders {
    public class NetworkByteOrderStreamDecoder : ProtocolMessageDecoder {
        private readonly ILogger log = Log.ForContext<NetworkByteOrderStreamDecoder>();
        private readonly int bytes;

        public NetworkByteOrderStreamDecoder(int bytes) {
            if (bytes is < 1 or > 4)
                throw new ArgumentOutOfRangeException(nameof(bytes));

            this.bytes = bytes;
        }

        protected override void PushMe(byte received) {
            // For 2 bytes, 0x01 then 0x2C give 0x012C, which is 300. Four bytes with the top bit
            // set give a negative int.
            Number <<= 8;
            Number |= received;

            if (++Pos >= this.bytes)
                Completed = true;
        }

        protected override void ResetMe() {
            Number = 0;
        }

        public int Number { get; private set; }
    }
}
