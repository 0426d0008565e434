/*
 * Checks incoming bytes one at a time against the fixed sequence in
 * Protocol.ArbitraryBinaryDataHeader, and completes once every byte has matched.
 */
using System;
using Selmetra.TORRAFEN.Logger;
using Protocol = Selmetra.TORRAFEN.Common.Protocol;

namespace Selmetra.TORRAFEN.DeviceManagement.Components.Devices.ProtocolDecoders {
    public class AbdHeaderDecoder : ProtocolMessageDecoder {
        private readonly ILogger log = Log.ForContext<AbdHeaderDecoder>();

        public int Length => Protocol.ArbitraryBinaryDataHeader.Count;

        protected override void PushMe(byte received) {
            // A mismatch throws without advancing Pos, so the next pushed byte is compared against
            // the same header position.
            if (received != Protocol.ArbitraryBinaryDataHeader[Pos])
                throw new ArgumentException($"abd header received 0x{received:X2} instead of expected 0x{Protocol.ArbitraryBinaryDataHeader[Pos]:X2} on position {Pos}");

            if (++Pos >= Protocol.ArbitraryBinaryDataHeader.Count) {
                this.log.Debug($"abd header received");
                Completed = true;
            }
        }

        /// <summary>
        /// There is no extra state, so the base Reset, which zeroes Pos and Completed, is enough.
        /// </summary>
        protected override void ResetMe() {
        }
    }
}
