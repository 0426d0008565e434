/*
 * Validates a two-byte status reply through the base Push and Reset cycle, storing the status
 * before the trailer is checked.
 */
using System;
using Selmetra.TORRAFEN.Common;
using Selmetra.TORRAFEN.Logger;
using ProtocolCommon = Selmetra.TORRAFEN.Common.Protocol;

namespace Selmetra.TORRAFEN.DeviceManagement.Components.Devices.ProtocolDecoders {
    /// <summary>
    /// Two-byte status: the first byte must be an SelmetraResponseStatus value (0x30 to 0x36), and
    /// the second must be the PMT trailer. Any other byte throws ArgumentException.
    /// </summary>
    public class StatusDecoder : ProtocolMessageDecoder {
        private readonly ILogger log = Log.ForContext<AbdHeaderDecoder>();

        public SelmetraResponseStatus Status { get; private set; }
        /// <summary>
        /// The size is fixed: one status byte plus the trailer.
        /// </summary>
        public int Length => 2;

        protected override void PushMe(byte received) {
            switch (Pos) {
                case 0:
                    // Enum.IsDefined receives a byte, which matches the enum's byte underlying
                    // type; a value of another integral type would make it throw instead of
                    // returning false.
                    if (Enum.IsDefined(typeof(SelmetraResponseStatus), received))
                        Status = (SelmetraResponseStatus)received;
                    else
                        throw new ArgumentException($"response status 0x{received:X} invalid");
                    break;

                case 1:
                    // A wrong trailer throws but leaves Status set from byte 0, with Completed
                    // still false.
                    if (received == ProtocolCommon.Pmt) {
                        this.log.Debug($"response status {Status}");
                        Completed = true;
                    }
                    else
                        throw new ArgumentException($"response status invalid trailer 0x{received:X}, 0x{ProtocolCommon.Pmt:X} expected");
                    break;

                default:
                    throw new ArgumentException($"response status overflow");
            }

            ++Pos;
        }

        protected override void ResetMe() {
            // Resets Status to 0, which is not a defined status value.
            Status = default;
        }
    }
}
