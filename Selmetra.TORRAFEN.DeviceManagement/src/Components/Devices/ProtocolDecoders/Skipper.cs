/*
 * Discards bytes, logging each one at debug level, until the stopper byte arrives; the stopper
 * itself is consumed and completes the decoder.
 */
using Selmetra.TORRAFEN.Logger;

namespace Selmetra.TORRAFEN.DeviceManagement.Components.Devices.ProtocolDecoders {
    public class Skipper : ProtocolMessageDecoder {
        private readonly byte stopper;
        private readonly ILogger log = Log.ForContext<Skipper>();

        public Skipper(byte stopper) {
            this.stopper = stopper;
        }

        /// <summary>
        /// There is no state besides Completed, so the base Reset is enough.
        /// </summary>
        protected override void ResetMe() {
            
        }

        protected override void PushMe(byte received) {
            if (received == this.stopper)
                Completed = true;
            else
                this.log.Debug($"skipping 0x{received:X}");
        }
    }
}
