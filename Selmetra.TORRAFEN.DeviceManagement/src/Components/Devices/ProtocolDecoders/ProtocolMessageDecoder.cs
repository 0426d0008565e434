/*
 * Base for byte-at-a-time decoders: Push forwards each byte to PushMe until a subclass sets
 * Completed, after which Push throws until Reset clears Pos, Completed and subclass state via
 * ResetMe.
 */
using System;

namespace Selmetra.TORRAFEN.DeviceManagement.Components.Devices.ProtocolDecoders {
    public abstract class ProtocolMessageDecoder {
        protected int Pos;
        protected abstract void ResetMe();
        protected abstract void PushMe(byte received);

        public bool Completed { get; protected set; }

        public void Reset() {
            this.Pos = 0;
            Completed = false;
            ResetMe();
        }

        public bool Push(byte received) {
            if (Completed)
                throw new ArgumentException("already completed");

            PushMe(received);

            return Completed;
        }
    }
}
