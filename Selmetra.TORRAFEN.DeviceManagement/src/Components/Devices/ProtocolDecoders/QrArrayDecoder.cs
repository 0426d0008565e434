/*
 * Parses an ASCII key-value array: a decimal count ended by Pmt, then for each entry a decimal key
 * ended by Pds and a text value ended by Pmt. A shared collector buffers bytes until each
 * delimiter flushes it, and a three-state machine tracks which field is being read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Selmetra.TORRAFEN.Common;

namespace Selmetra.TORRAFEN.DeviceManagement.Components.Devices.ProtocolDecoders {
    public class QrArrayDecoder : ProtocolMessageDecoder {
        private readonly List<byte> collector = new();
        private int[] keys;
        private string[] values;
        /// <summary>
        /// This is the entry index; the base Pos is never advanced in this decoder.
        /// </summary>
        private int pos;
        private EState state;

        /// <summary>
        /// Reports the announced count, not how many pairs have arrived so far.
        /// </summary>
        public int Count => keys.Length;

        public IEnumerable<(int key, string value)> GetKeyValuePairs() => keys.Select((t, i) => (t, values[i]));

        public static QrArrayDecoder FromBytes(byte[] bytes) {
            var decoder = new QrArrayDecoder();

            // Any bytes left after completion make Push throw, so trailing data is rejected.
            foreach (var b in bytes)
                decoder.Push(b);

            if (!decoder.Completed)
                throw new Exception("not completed");

            return decoder;
        }

        protected override void ResetMe() {
            this.collector.Clear();
            this.state = EState.ReceivingCount;
            keys = null;
            values = null;
            this.pos = 0;
        }

        protected override void PushMe(byte received) {
            switch (this.state) {
                case EState.ReceivingCount:
                    if (received == Protocol.Pmt) {
                        var count = FlushCollectorToInt();

                        keys = new int[count];
                        values = new string[count];
                        this.pos = 0;
                        this.state = EState.ReceivingKey;
                        // A count of 0 completes at once with empty arrays.
                        Completed = count == 0;
                    }
                    else
                        this.collector.Add(received);
                    break;
                case EState.ReceivingKey:
                    // Keys cannot contain the Pds byte and values cannot contain Pmt, since those
                    // bytes end the field.
                    if (received == Protocol.Pds) {
                        keys[this.pos] = FlushCollectorToInt();
                        this.state = EState.ReceivingValue;
                    }
                    else
                        this.collector.Add(received);
                    break;
                case EState.ReceivingValue:
                    if (received == Protocol.Pmt) {
                        // For example, 2 Pmt 10 Pds abc Pmt 11 Pds x Pmt yields (10, abc), then
                        // (11, x), and completes on the second value.
                        values[this.pos++] = FlushCollectorToString();
                        this.state = EState.ReceivingKey;
                        Completed = this.pos >= values.Length;
                    }
                    else
                        this.collector.Add(received);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private int FlushCollectorToInt() {
            try {
                var value = int.Parse(Encoding.ASCII.GetString(this.collector.ToArray()));
                this.collector.Clear();
                return value;
            }
            catch (Exception ex) {
                // A parse failure, such as an empty or non-digit field, leaves the collector
                // intact so its bytes can be listed in hex, and the original error is kept as the
                // inner exception.
                var collectedBytes = string.Join(" ", this.collector.Select(b => $"0x{b:X2}"));
                throw new Exception($"failed to decode int from {collectedBytes}", ex);
            }
        }

        private string FlushCollectorToString() {
            var value = Encoding.ASCII.GetString(this.collector.ToArray());
            this.collector.Clear();
            return value;
        }

        private enum EState {
            ReceivingCount,
            ReceivingKey,
            ReceivingValue,
        }
    }
}
